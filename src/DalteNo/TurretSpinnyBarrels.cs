/*
 * Each physics step rotates SpinnyThing about the chosen axis by SpinRate degrees. It then sets
 * the rate for the next step from the turret state: FiringSpinRate in either firing state,
 * SpinRateSameAsAbove otherwise. When the state changes, the looping audio is started if the new
 * state is a firing one and stopped if not. Going from a firing state straight to Misfire also
 * plays the stop sound at the barrels. previousState carries the last state between steps and is
 * seeded in Start.
 */
using System;
using FistVR;
using UnityEngine;


namespace DalteNo
{
    public class TurretSpinnyBarrels : MonoBehaviour
    {
        public GameObject SpinnyThing;
        public float SpinRate;
        /// <summary>
        /// SpinRate is overwritten every step, so its own value only drives the first step and this
        /// is the idle rate after that.
        /// </summary>
        public float SpinRateSameAsAbove;
        public Axis DirectionOfSpin;
        public AutoMeater Turret;
        public float FiringSpinRate;
        public AudioSource SpinningSounds;
        public AudioEvent StopSpinningSounds;

        private AutoMeater.AutoMeaterState previousState;
        public void Start()
        {
            this.previousState = this.Turret.m_state;
        }
        public void FixedUpdate()
        {
            Vector3 eulers = Vector3.zero;
            // The enum value indexes the vector, so X, Y and Z pick components 0, 1 and 2.
            eulers[(int)this.DirectionOfSpin] = this.SpinRate;
            // The rotation uses the rate set on the previous step, so a rate change shows one step
            // late.
            this.SpinnyThing.transform.Rotate(eulers);
            bool isFiring = this.Turret.m_state == AutoMeater.AutoMeaterState.Firing || this.Turret.m_state == AutoMeater.AutoMeaterState.FiringTargetAcquired;
            if (isFiring)
            {
                this.SpinRate = this.FiringSpinRate;
                // Switching between Firing and FiringTargetAcquired is also a change, so Play is
                // called again then.
                if (previousState != this.Turret.m_state)
                {
                    this.SpinningSounds.Play();
                }
            }
            else
            {
                this.SpinRate = this.SpinRateSameAsAbove;
                if (previousState != this.Turret.m_state)
                {
                    this.SpinningSounds.Stop();
                }
            }
            if (this.Turret.m_state == AutoMeater.AutoMeaterState.Misfire)
            {
                if (previousState == AutoMeater.AutoMeaterState.Firing || previousState == AutoMeater.AutoMeaterState.FiringTargetAcquired)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, StopSpinningSounds, this.SpinnyThing.transform.position);
                }
            }
            previousState = this.Turret.m_state;
        }
        [Serializable]
        public enum Axis
        {
            X,
            Y,
            Z
        }
    }
}
