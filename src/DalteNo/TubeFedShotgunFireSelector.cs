/*
 * Toggles the shotgun between semi and full auto, where full auto turns UsesSlamFireTrigger on,
 * from input on the hand holding it, and rotates the switch to match.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TubeFedShotgunFireSelector : MonoBehaviour
    {
        public TubeFedShotgun Shotgun;

        public Transform Switch;

        public Vector3 RotSemi;
        public Vector3 RotAuto;

        /// <summary>
        /// Starts in semi; the switch and UsesSlamFireTrigger are only written when a swap happens.
        /// </summary>
        private bool isFullAuto = false;

        private void Update()
        {
            FVRViveHand hand = Shotgun.m_hand;

            if (hand == null)
            {

            }
            else
            {
                Vector2 touchpadAxes = hand.Input.TouchpadAxes;

                // Touchpad case: axes (-0.5, 0.3) have a magnitude of about 0.58 and lie about 31
                // degrees from left, so they swap.
                if ((hand.IsInStreamlinedMode && hand.Input.BYButtonDown)
                    || ((hand.Input.TouchpadDown) && touchpadAxes.magnitude > 0.2f && (Vector2.Angle(touchpadAxes, Vector2.left) <= 45f)))
                {
                    SwapMode();
                }
            }
        }

        public void SwapMode()
        {
            Shotgun.PlayAudioEvent(FirearmAudioEventType.FireSelector);
            isFullAuto = !isFullAuto;
            Shotgun.UsesSlamFireTrigger = isFullAuto;

            if (isFullAuto)
            {
                Switch.localEulerAngles = RotAuto;
            }
            else
            {
                Switch.localEulerAngles = RotSemi;
            }
        }

    }
}
