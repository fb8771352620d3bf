/*
 * Foregrip that advances an SRMMagazine to its next tube when the holding hand twists quickly
 * about the grip's local z axis in the negative direction, playing RotateSound on each advance.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class SRMForegrip : FVRAlternateGrip
    {
        public FVRFireArm Gun;
        private bool hasTriggered = false;
        public AudioEvent RotateSound;

        public float RotationMagnitude = 10.0f;
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            if (Gun == null)
            {
                return;
            }

            if(Gun.Magazine as SRMMagazine != null)
            {
                SRMMagazine mag = Gun.Magazine as SRMMagazine;
                // Hand angular velocity expressed in the grip's own axes, so only twist about its
                // local z counts.
                float angularSpeed = this.transform.InverseTransformDirection(hand.Input.VelAngularWorld).z;
                // Hysteresis: after a trigger below -RotationMagnitude, the twist must ease back
                // above -1 rad/s before another advance can fire.
                if (angularSpeed < -RotationMagnitude && !hasTriggered)
                {
                    hasTriggered = true;
                    mag.AdvanceTube();

                    SM.PlayGenericSound(RotateSound, this.transform.position);

                }
                else if (angularSpeed > -1.0f)
                {
                    hasTriggered = false;
                }
            }

        }
    }
}
