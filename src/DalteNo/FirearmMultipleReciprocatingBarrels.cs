using UnityEngine;
using FistVR;
using OpenScripts2;

namespace DalteNo
{
    /// <summary>
    /// Each shot from Gun moves the driven barrel and the muzzle position on by one, wrapping at
    /// NumBarrels.
    /// </summary>
    public class FirearmMultipleReciprocatingBarrels : MonoBehaviour
    {
        //add this to a gun that has multiple barrels that slide laterally to sequence through in-between shots

        //Define
        public FVRFireArm Gun;
        public ManipulateTransforms MT;
        public Transform[] Muzzles;
        public Transform[] Barrels;

        //Barrel count
        private int NumBarrels;

        //Indexes
        private int BarrelIndex = 0;
        /// <summary>
        /// MuzzleIndex stays one step ahead of BarrelIndex, and both wrap at NumBarrels.
        /// </summary>
        private int MuzzleIndex = 1; //Just feels right

        //Run through barrels
        private void CycleBarrel ()
        {
            //Barrels
            BarrelIndex += 1;
            if (BarrelIndex == NumBarrels)
            {
                BarrelIndex = 0;
            }

            //Muzzles
            MuzzleIndex += 1;
            if (MuzzleIndex == NumBarrels)
            {
                MuzzleIndex = 0;
            }

            // Only the first definition of the first transform group is retargeted.
            MT.TransformGroups[0].ManipulationDefinitions[0].ManipulatedTransform = Barrels[BarrelIndex];
            Gun.MuzzlePos.localPosition = Muzzles[MuzzleIndex].localPosition;
        }

        public void Awake()
        {
            // This is a scene-wide event, so OnDestroy must unsubscribe to stop calls to a
            // destroyed component.
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired; //ShotFired
            // NumBarrels comes from Muzzles, so Barrels must be at least as long.
            NumBarrels = Muzzles.Length;
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired; //ShotFired
        }

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == Gun) //Check if it's us
            {
                CycleBarrel();
            }
        }
    }
}
