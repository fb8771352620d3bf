/*
 * Each frame, poses a fore-end release part from the hand holding the shotgun itself. It either
 * rotates the part about local X or slides it along local Y. The pressed pose is used while that
 * hand presses the AX button in streamlined mode, or pushes up on the touchpad. Otherwise the
 * unpressed pose is used.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TubeFedShotgunVisualForeRelease : MonoBehaviour {
        public TubeFedShotgun Shotgun;
        public Transform ForeRelease;
        /// <summary>
        /// x is the unpressed X angle and y the pressed one, in degrees.
        /// </summary>
        public Vector2 Angles;
        public Vector2 PosUnpressedPressed;
        /// <summary>
        /// When true, the part is moved along Y using PosUnpressedPressed, and Angles is ignored.
        /// </summary>
        public bool IsYMove = false;

        private FVRViveHand Hand;


        // Update is called once per frame
        void Update () {
            Hand = Shotgun.m_hand;
            if(Hand == null) {
                // With no hand the part keeps whatever pose it last had.
                return;
            }
            else {
                Vector2 touchpadAxes = Hand.Input.TouchpadAxes;
                // Up means a press more than 0.2 from centre within 45 degrees of straight up.
                if((Hand.IsInStreamlinedMode && Hand.Input.AXButtonPressed) || (Hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.up) <= 45f)) {
                    if (!IsYMove) {
                        ForeRelease.localEulerAngles = new Vector3(Angles.y, 0, 0);
                    }
                    else {
                        ForeRelease.localPosition = new Vector3(0, PosUnpressedPressed.y, 0);
                    }
                    
                    return;
                }
                else {
                    if (!IsYMove) {
                        ForeRelease.localEulerAngles = new Vector3(Angles.x, 0, 0);
                    }
                    else {
                        ForeRelease.localPosition = new Vector3(0, PosUnpressedPressed.x, 0);
                    }
                    
                    return;
                }
            }
        }
    }

}
