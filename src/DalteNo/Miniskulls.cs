/*
 * A physical object whose face changes by shifting texture offsets on two of its head materials.
 * Each B/Y or touchpad press while it is held steps to the next entry in Poses, and it wraps to
 * the first after the last.
 */
using FistVR;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{
    public class Miniskulls : FVRPhysicalObject
    {
        public MeshRenderer Head;
        Material EyesMat;
        Material MouthMat;
        public MiniskullsPose[] Poses;
        int currentPose = 0;

        public override void Awake()
        {
            base.Awake();
            // Materials 1 and 2 of the head renderer drive the mouth and the eyes, so the renderer
            // needs at least three materials.
            MouthMat = Head.materials[1];
            EyesMat = Head.materials[2];
        }
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            if (hand.IsInStreamlinedMode && hand.Input.BYButtonDown || !hand.IsInStreamlinedMode && hand.Input.TouchpadDown)
            {
                CyclePose();
            }
        }
        public void CyclePose()
        {
            currentPose++;
            // The index starts at 0, so the first press shows Poses[1].
            if (currentPose > Poses.Length - 1)
            {
                currentPose = 0;
            }
            EyesMat.mainTextureOffset = Poses[currentPose].EyesMatOffset;
            MouthMat.mainTextureOffset = Poses[currentPose].MouthMatOffset;
        }

        [Serializable]
        public class MiniskullsPose
        {
            public string ExpressionName;
            public Vector2 MouthMatOffset;
            public Vector2 EyesMatOffset;
        }
    }
}
