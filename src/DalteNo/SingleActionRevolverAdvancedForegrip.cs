/*
 * Adds loading actions to a SingleActionRevolver while its toggled state is on and it is held by
 * the alt grip. A trigger press or a fast hand motion along the gun's negative Z calls
 * EjectPrevCylinder, and the AX button or a right touchpad press advances the cylinder.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class SingleActionRevolverAdvancedForegrip : FVRAlternateGrip
    {
        public SingleActionRevolver Gun;
        public float HandZVelEjectionReq = -2f;
        private void Update()
        {
            if(Gun.m_isStateToggled == true)
            {
                if(Gun.IsAltHeld == true)
                {
                    // && binds tighter than ||, so the trigger alone suffices; otherwise the gun
                    // must be within 120 degrees of straight up and the hand's local Z velocity
                    // below HandZVelEjectionReq, e.g. -2.5 against the default -2.
                    if(Gun.m_hand.Input.TriggerDown || (Vector3.Angle(Gun.transform.forward, Vector3.up)) <= 120f && Gun.transform.InverseTransformDirection(Gun.m_hand.Input.VelLinearWorld).z <  HandZVelEjectionReq)
                    {
                        Gun.EjectPrevCylinder();
                    }
                    if(Gun.m_hand.IsInStreamlinedMode)
                    {
                        if(Gun.m_hand.Input.AXButtonDown)
                        {
                            Gun.AdvanceCylinder();
                        }
                    }
                    else
                    {
                        if(Gun.m_hand.Input.TouchpadDown)
                        {
                            if(Vector2.Angle(Gun.m_hand.Input.TouchpadAxes, Vector2.right) < 45f)
                            {
                                Gun.AdvanceCylinder();
                            }
                        }
                    }
                }
            }
        }
    }
}
