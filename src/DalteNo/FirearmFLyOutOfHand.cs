/*
 * Knocks a held firearm out of the hand when it fires one-handed. Each frame it compares the
 * chamber's spent flag with last frame's, so a shot sets off the throw once. It then releases the
 * hand and applies an impulse at the muzzle that pushes up, back and slightly at random.
 */
using System;
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class FirearmFlyOutOfHand : MonoBehaviour
    {
        public FVRFireArm Gun;
        public FVRFireArmChamber Chamber;

        public float TriggerFloat = .85f;
        protected bool IsSpent = false;
        protected bool WasSpent = false;

        public float Force = 30.0f;
        public float Torque = 20.0f;

        private void Update()
        {
            IsSpent = Chamber.IsSpent;

            // Acts only on the frame the chamber turns spent, while the trigger is at or beyond
            // TriggerFloat.
            if (IsSpent && !WasSpent && Gun.m_hand != null && Gun.m_hand.Input.TriggerFloat >= TriggerFloat)
            {
                if (Gun.IsTwoHandStabilized() == false && Gun.IsForegripStabilized() == false)
                {
                    if (Gun.m_hand != null)
                    {
                        //drop gun
                        Gun.m_hand.EndInteractionIfHeld(Gun);
                        Gun.ForceBreakInteraction();
                    }

                    //pushed up and backward, plus some torque
                    Gun.RootRigidbody.AddForceAtPosition((-transform.forward + transform.up + UnityEngine.Random.onUnitSphere*.25f) * Force, Gun.MuzzlePos.position, ForceMode.Impulse) ;
                    Gun.RootRigidbody.AddRelativeTorque(Vector3.right * Torque, ForceMode.Impulse);
                }
            }
            WasSpent = Chamber.IsSpent;
        }
    }
}
