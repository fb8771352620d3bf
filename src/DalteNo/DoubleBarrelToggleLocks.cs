/*
 * Alternates a closed-bolt gun between two barrel clusters after each of its shots. A scene-wide
 * shot event, hooked in Awake and unhooked in OnDestroy, drives SwapBarrelCluster, which flips
 * IsOn, moves the muzzle point and makes MT1 or MT2 observe the bolt while the other observes
 * DummyTransform.
 */
using System.Linq;
using UnityEngine;
using FistVR;
using OpenScripts2;

namespace DalteNo
{
    public class DoubleBarrelToggleLocks : MonoBehaviour
    {
        public ClosedBoltWeapon Gun;

        public ManipulateTransforms MT1;

        public ManipulateTransforms MT2;
        public GameObject DummyTransform;
        /// <summary>
        /// Starts true, so the first shot flips it to false and selects Muzzle2 and MT2.
        /// </summary>
        private bool IsOn = true;

        public Transform Muzzle1;

        public Transform Muzzle2;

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
            // The event fires for every gun in the scene; only shots from Gun swap clusters.
            if (firearm == Gun)
            {
                SwapBarrelCluster();
            }
        }

        /// <summary>
        /// Only the localPosition of each muzzle marker is copied onto MuzzlePos, not its rotation.
        /// </summary>
        public void SwapBarrelCluster()
        {
            IsOn = !IsOn;

            if (IsOn)
            {
                //first barrel cluster is locked in
                Gun.MuzzlePos.localPosition = Muzzle1.localPosition;

                MT1.TransformGroups[0].ObservedTransform = Gun.Bolt.gameObject.transform;

                MT2.TransformGroups[0].ObservedTransform = DummyTransform.transform;

            }
            else
            {
                //second barrel cluster is locked in
                Gun.MuzzlePos.localPosition = Muzzle2.localPosition;

                MT1.TransformGroups[0].ObservedTransform = DummyTransform.transform;

                MT2.TransformGroups[0].ObservedTransform = Gun.Bolt.gameObject.transform;

            }


            //this is important because it lets the gun know it's shooting from a different muzzle position
            Gun.UpdateCurrentMuzzle();
        }
    }
}
