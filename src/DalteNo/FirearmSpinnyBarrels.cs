using FistVR;
using System;
using UnityEngine;

namespace DalteNo
{
    /// <summary>
    /// Spins SpinningBarrels at SpinRate while the trigger is past TriggerDeadzone, then slows them
    /// linearly after release or once the gun is no longer held.
    /// </summary>
    public class FirearmSpinnyBarrels : MonoBehaviour // really though i just want it to start and stop spinning at the right rate, not like jam o matic
    {
        public FVRFireArm Gun; //set firearm that you're using
        public GameObject SpinningBarrels; //the rotating barrel object
        public float SpinRate; //how many degrees per second 
        public Axis DirectionOfSpin; // which axis the barrel material rotates around
        [Serializable]
        public enum Axis
        {
            X,
            Y,
            Z
        }
        public AudioSource SpinnySounds; //Sound player
        public float DecelerationRate = .5f; //what percent of the original spin rate do we decelerate at when we let go of the trigger
        public float TriggerDeadzone = .01f; //how far can the trigger get pushed down before it counts as "pushed"
        private float currentSpinSpeed = 0f; // are they up to speed?
        private bool TriggerPulled = false;
        public float SpinnySoundsVolume = 0.4f;

        private void Awake()
        {
            if (SpinnySounds != null)
            {
                SpinnySounds.volume = 0f;
            }
        }
        private void Update()
        {
            if (SpinnySounds != null)
            {
                // Volume scales with the share of SpinRate reached. A SpinRate of zero divides by
                // zero.
                SpinnySounds.volume = ((currentSpinSpeed/SpinRate)*SpinnySoundsVolume);
            }

            if (Gun != null && Gun.m_hand != null)
            {
                float triggerPressed = Gun.m_hand.Input.TriggerFloat;

                //check if we're in the "yeah we're firing mode"
                if (triggerPressed >= TriggerDeadzone)
                {
                    if (TriggerPulled == false)
                    {
                        TriggerPulled = true; //set it so that this script knows whether or not to start slowing the barrels down 
                    }
                    // Speed jumps straight to SpinRate on a pull; only the slowdown is gradual.
                    currentSpinSpeed = SpinRate;
                }

                //handle barrel slowdown when trigger has been let go
                else if (TriggerPulled == true)
                {
                    TriggerPulled = false;
                }
            }
            else
            {
                TriggerPulled = false; // a dropped gun slows down as after a release
            }

            //if the trigger is not pulled, keep spinning while decelerating
            if (TriggerPulled == false)
            {
                if (currentSpinSpeed > 0)
                {
                    // DecelerationRate is the share of SpinRate taken off each second. Example:
                    // at 0.5 a full spin stops in 2s.
                    currentSpinSpeed -= (DecelerationRate * SpinRate * Time.deltaTime);
                    if (currentSpinSpeed < 0)
                    {
                        currentSpinSpeed = 0;
                    }
                }
            }

            //if the barrels are set to spin and we actually have a transform to spin, then spiiiiiiin
            if (currentSpinSpeed > 0 && SpinningBarrels != null)
            {
                Vector3 rotation = Vector3.zero;
                // Rotate takes Euler degrees about the chosen local axis.
                int axisIndex = (int)DirectionOfSpin; //<- just to make sure we're restricting it to only X Y Z amongst other things
                if (axisIndex >= 0 && axisIndex <= 2)
                {
                    rotation[axisIndex] = currentSpinSpeed * Time.deltaTime;
                    SpinningBarrels.transform.Rotate(rotation);
                }
                else
                {
                    Debug.LogWarning("Invalid DirectionOfSpin value!"); //<- warning for if the Direction of Spin variable ever breaks lol
                }
            }
        }
    }
}
