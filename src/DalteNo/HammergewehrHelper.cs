/*
 * Moves a double-barreled closed-bolt gun's muzzle, chamber and round-ejection points between two
 * layouts, switching whenever the gun's IsFirstFire flag changes. Start caches the gun's own
 * positions and ejection velocities as one layout. The other layout comes from marker transforms
 * and inspector velocities on this component. Update watches the flag and calls SwapBarrelCluster
 * only when it changes. That method writes the chosen layout into the gun, swaps which of the two
 * ManipulateTransforms groups follows the bolt, and then has the gun update its current muzzle.
 */
using MuzzleScripts;
using OpenScripts2;
using System;
using UnityEngine;

namespace DalteNo
{
    public class HammergewehrHelper : MonoBehaviour
    {
        public DoubleBarreledClosedBoltWeapon Gun;
        public ManipulateTransforms MT1;
        public ManipulateTransforms MT2;
        /// <summary>
        /// Transform given to whichever ManipulateTransforms group is not tracking the bolt at the
        /// moment.
        /// </summary>
        public GameObject DummyTransform;
        /// <summary>
        /// Markers for the second layout. Only their localPosition is read, so those coordinates
        /// are applied as they are under the parents of the gun's own points.
        /// </summary>
        public Transform Muzzle1;
        public Transform Muzzle2;
        /// <summary>
        /// The gun's own layout, filled in Start and written back whenever IsFirstFire is true.
        /// </summary>
        Vector3 OrigMuzz1Pos;
        Vector3 OrigMuzz2Pos;

        // Set up points to move

        public Transform ChamberPoint1;
        public Transform ChamberPoint2;
        Vector3 OrigChamberPoint1;
        Vector3 OrigChamberPoint2;

        // Setup Ejection Points (as in, where the rounds exit the gun)

        public Transform RoundPos_Ejecting1;
        public Transform RoundPos_Ejection1;
        public Transform RoundPos_MagazinePos1;
        public Transform RoundPos_Ejecting2;
        public Transform RoundPos_Ejection2;
        public Transform RoundPos_MagazinePos2;
        Vector3 OrigRoundPos_Ejecting1;
        Vector3 OrigRoundPos_Ejection1;
        Vector3 OrigRoundPos_MagazinePos1;
        Vector3 OrigRoundPos_Ejecting2;
        Vector3 OrigRoundPos_Ejection2;
        Vector3 OrigRoundPos_MagazinePos2;

        // Ejection Velocities (spin for ejecting brass)

        public Vector3 EjectionSpeed = new Vector3(4.0f, 2.5f, -1.2f);
        public Vector3 EjectionSpin = new Vector3(20f, 180f, 30f);
        /// <summary>
        /// Start replaces these initializers with the gun's values before Update can first call a
        /// restore.
        /// </summary>
        Vector3 OrigEjectionSpeed = new Vector3(4.0f, 2.5f, -1.2f);
        Vector3 OrigEjectionSpin = new Vector3(20f, 180f, 30f);
        Vector3 OrigEjectionSpeed2 = new Vector3(4.0f, 2.5f, -1.2f);
        Vector3 OrigEjectionSpin2 = new Vector3(20f, 180f, 30f);

        // Boolean to keep track of whether 1st round has been fired
        private bool WasFirstFire = false;

        private void Start()
        {
            // copying the original values

            OrigMuzz1Pos = Gun.MuzzlePos.localPosition;
            OrigMuzz2Pos = Gun.SecondMuzzle.localPosition;
            OrigChamberPoint1 = Gun.Chamber.transform.localPosition;
            OrigChamberPoint2 = Gun.Chamber2.transform.localPosition;

            OrigRoundPos_Ejecting1 = Gun.RoundPos_Ejecting.localPosition;
            OrigRoundPos_Ejection1 = Gun.RoundPos_Ejection.localPosition;
            OrigRoundPos_MagazinePos1 = Gun.RoundPos_MagazinePos.localPosition;
            OrigRoundPos_Ejecting2 = Gun.RoundPos_Ejecting2.localPosition;
            OrigRoundPos_Ejection2 = Gun.RoundPos_Ejection2.localPosition;
            OrigRoundPos_MagazinePos2 = Gun.RoundPos_MagazinePos2.localPosition;

            OrigEjectionSpeed = Gun.EjectionSpeed;
            OrigEjectionSpin = Gun.EjectionSpin;
            OrigEjectionSpeed2 = Gun.EjectionSpeed2;
            OrigEjectionSpin2 = Gun.EjectionSpin2;

            Gun.Bolt.ImpartFiringImpulse();

        }

        private void Update()
        {
            // WasFirstFire starts false, so if the gun reports true on the first frame, the cached
            // layout is written once. While the flag stays the same, nothing is rewritten.
            if (WasFirstFire != Gun.IsFirstFire)
            {
                SwapBarrelCluster();
            }

            WasFirstFire = Gun.IsFirstFire;
        }
        
        /// <summary>
        /// This is public, but it must run after Start, because the restore branch writes back the
        /// values cached there.
        /// </summary>
        public void SwapBarrelCluster()
        {
            if (Gun.IsFirstFire)
            {
                Gun.MuzzlePos.localPosition = OrigMuzz1Pos;
                Gun.SecondMuzzle.localPosition = OrigMuzz2Pos;
                Gun.Chamber.transform.localPosition = OrigChamberPoint1;
                Gun.Chamber2.transform.localPosition = OrigChamberPoint2;
                
                Gun.RoundPos_Ejecting.localPosition = OrigRoundPos_Ejecting1;
                Gun.RoundPos_Ejection.localPosition = OrigRoundPos_Ejection1;
                Gun.RoundPos_MagazinePos.localPosition = OrigRoundPos_MagazinePos1;
                Gun.RoundPos_Ejecting2.localPosition = OrigRoundPos_Ejecting2;
                Gun.RoundPos_Ejection2.localPosition = OrigRoundPos_Ejection2;
                Gun.RoundPos_MagazinePos2.localPosition = OrigRoundPos_MagazinePos2;

                Gun.EjectionSpeed = OrigEjectionSpeed;
                Gun.EjectionSpin = OrigEjectionSpin;
                Gun.EjectionSpeed2 = OrigEjectionSpeed2;
                Gun.EjectionSpin2 = OrigEjectionSpin2;
                // With IsFirstFire true, MT1 tracks the bolt and MT2 watches DummyTransform. The
                // else branch reverses this, so only one group follows the bolt at a time.
                MT1.TransformGroups[0].ObservedTransform = Gun.Bolt.gameObject.transform;
                MT2.TransformGroups[0].ObservedTransform = DummyTransform.transform;
            }

            else
            {
                Gun.MuzzlePos.localPosition = Muzzle1.localPosition;
                Gun.SecondMuzzle.localPosition = Muzzle2.localPosition;
                Gun.Chamber.transform.localPosition = ChamberPoint1.localPosition;
                Gun.Chamber2.transform.localPosition = ChamberPoint2.localPosition;
                
                Gun.RoundPos_Ejecting.localPosition = RoundPos_Ejecting1.localPosition;
                Gun.RoundPos_Ejection.localPosition = RoundPos_Ejection1.localPosition;
                Gun.RoundPos_MagazinePos.localPosition = RoundPos_MagazinePos1.localPosition;
                Gun.RoundPos_Ejecting2.localPosition = RoundPos_Ejecting2.localPosition;
                Gun.RoundPos_Ejection2.localPosition = RoundPos_Ejection2.localPosition;
                Gun.RoundPos_MagazinePos2.localPosition = RoundPos_MagazinePos2.localPosition;

                Gun.EjectionSpeed = EjectionSpeed;
                Gun.EjectionSpin = EjectionSpin;
                Gun.EjectionSpeed2 = EjectionSpeed;
                Gun.EjectionSpin2 = EjectionSpin;

                MT2.TransformGroups[0].ObservedTransform = Gun.Bolt.gameObject.transform;
                MT1.TransformGroups[0].ObservedTransform = DummyTransform.transform;
            }

            // Runs last in both branches, after every muzzle point has been moved.
            Gun.UpdateCurrentMuzzle();
        }
    }
}
