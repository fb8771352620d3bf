/*
 * Plays an Animator state each time the linked firearm fires. It subscribes to the scene-wide shot
 * event in Awake and unsubscribes in OnDestroy.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class AnimationPlayOnFire : MonoBehaviour
    {
        public FVRFireArm FireArm;
        public Animator Animator;
        public string FiringAnimationNode = "GunFire";
        public void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += ShotFired;
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= ShotFired;
        }

        private void ShotFired(FVRFireArm firearm)
        {
            // The event is raised for shots from any gun, so only FireArm's shots start the
            // animation.
            if (firearm == FireArm) {
                Animator.Play(FiringAnimationNode);
            }
        }

        
    }
}
