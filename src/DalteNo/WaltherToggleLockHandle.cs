/*
 * While the bolt is held, the first transform group of MT observes the bolt, and otherwise this
 * object's transform.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class WaltherToggleLockHandle : MonoBehaviour
    {
        public TubeFedShotgunBolt Bolt;
        public ManipulateTransforms MT;
        void Update()
        {
            FVRViveHand hand = Bolt.m_hand;
            if (hand == null)
            {
                MT.TransformGroups[0].ObservedTransform = this.transform;
                return;
            }
            MT.TransformGroups[0].ObservedTransform = Bolt.transform;
        }
    }
}
