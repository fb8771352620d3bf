/*
 * Each frame, checks whether the hand on the shotgun's handle is pressing down on the touchpad, or
 * the AX button in streamlined mode. While it is, the button moves to its pressed height and the
 * magazine is made non-extractable. Otherwise, or with no hand, ResetButton restores both.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TubeFedShotgunMagazineCutoff : MonoBehaviour {
        public TubeFedShotgun Shotgun;

        public Transform Button;
        /// <summary>
        /// x is the released local Y of the button, y the pressed one.
        /// </summary>
        public Vector2 ButtonLocalY;

        private FVRViveHand Hand;

        // Update is called once per frame
        void Update () {
            Hand = Shotgun.Handle.m_hand;
            if(Hand == null) {
                ResetButton();
                return;
            }
            else {
                Vector2 touchpadAxes = Hand.Input.TouchpadAxes;
                // A touchpad press counts as down only if it is more than 0.2 from centre and
                // within 45 degrees of straight down.
                if((Hand.IsInStreamlinedMode && Hand.Input.AXButtonPressed) || (Hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) <= 45f)) {
                    Button.localPosition = new Vector3(0, ButtonLocalY.y, 0);
                    Shotgun.Magazine.IsExtractable = false;
                    return;
                }
                else {
                    ResetButton();
                    return;
                }
            }
        }

        public void ResetButton() {
            Button.localPosition = new Vector3(0, ButtonLocalY.x, 0);
            Shotgun.Magazine.IsExtractable = true;
        }
    }
}
