/*
 * Fires a second chamber along with a gun's normal shot. Whenever the linked gun fires and Chamber
 * holds a round, it fires that round from MuzzlePoint, adds recoil and a suppressed shot sound,
 * then empties the chamber.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BoltActionRifleFireSecondChamber : MonoBehaviour
    {
        public FVRFireArm Gun;
        public FVRFireArmChamber Chamber;
        public Transform MuzzlePoint;

        private bool isSecondaryFiring = false;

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
            // The flag is raised for the length of the second shot, so a ShotFired call during it
            // returns without firing again.
            if (isSecondaryFiring)
                return;

            if (firearm == Gun && Chamber.IsFull)
            {
                isSecondaryFiring = true;

                Chamber.Fire();
                Gun.Fire(Chamber, MuzzlePoint, true, 1f, -1f);
                Gun.FireMuzzleSmoke();

                bool barrelStabilised = Gun.IsTwoHandStabilized();
                bool gripStabilised = Gun.IsForegripStabilized();
                bool shoulderStabilised = Gun.IsShoulderStabilized();
                Gun.Recoil(barrelStabilised, gripStabilised, shoulderStabilised, null, 1f);

                var soundEnvironment = GM.CurrentPlayerBody.GetCurrentSoundEnvironment();

                Gun.PlayAudioEvent(FirearmAudioEventType.Shots_Suppressed);
              
                // Clearing the round leaves the chamber empty, so it fires only once until a round
                // is set again.
                Chamber.SetRound(null);

                isSecondaryFiring = false; // Reset the flag after the second-chamber shot is processed
            }
        }
    }
}
