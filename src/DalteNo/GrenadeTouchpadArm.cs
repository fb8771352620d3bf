/*
 * Pops every pin ring and releases the lever of the held grenade when its hand presses the AX
 * button in streamlined mode or presses the touchpad toward down, checked again every frame.
 */
namespace DalteNo
{
    using FistVR;
    using UnityEngine;
    public class GrenadeTouchpadArm : MonoBehaviour
    {
        public PinnedGrenade Grenade;

        private FVRViveHand Hand;

        private void Update()
        {
            this.Hand = this.Grenade.m_hand;

            // Return if no hand holds the grenade
            if (this.Hand == null)
            {
                return;
            }

            Vector2 touchpadAxes = this.Hand.Input.TouchpadAxes;

            // Check arming conditions
            bool buttonPressed = this.Hand.IsInStreamlinedMode && this.Hand.Input.AXButtonPressed;
            // e.g. axes (0.1, -0.5) have magnitude about 0.51 and lie about 11° from down, so the
            // press counts; (0.5, 0) lies 90° off and does not.
            bool touchpadPressed = this.Hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) <= 45f;

            if (buttonPressed || touchpadPressed)
            {
                foreach (PinnedGrenadeRing pinnedGrenadeRing in this.Grenade.m_rings)
                {
                    pinnedGrenadeRing.PopOutRoutine();
                }
                this.Grenade.ReleaseLever();
            }
        }
    }
}
