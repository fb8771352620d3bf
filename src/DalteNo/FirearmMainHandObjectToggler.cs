/*
 * Shows or hides a set of objects on a held firearm when the player presses a button. Each frame
 * it reads the holding hand's input and calls Toggle. Toggle switches every object in
 * ItemsToToggle together, plays the matching on or off sound, and keeps the state in its own flag.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    //Fill each slot in the array with a "fat" bit of a magazine, etc, and it'll toggle these on and off depending on what's in the gun
    public class FirearmMainHandObjectToggler : MonoBehaviour
    {
        public GameObject[] ItemsToToggle;
        public AudioEvent AudEvent_OnClip;
        public AudioEvent AudEvent_OffClip;
        public FVRFireArm Weapon;

        public bool OnOff = true;

        /// <summary>
        /// Starts false, so the first toggle activates the items whatever state they began in.
        /// </summary>
        private bool _isItemToggled = false;

        private void Update()
        {
            FVRViveHand hand = Weapon.m_hand;
            if (hand == null)
            {
                return;
            }

            Vector2 touchpadAxes = hand.Input.TouchpadAxes;
            // Accepts the BY button in streamlined mode, or else a touchpad press pushed past 0.2
            // and within 45 degrees of left.
            if ((hand.IsInStreamlinedMode && hand.Input.BYButtonDown) || (hand.Input.TouchpadDown && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.left) <= 45f))
            {
                Toggle();
            }
        }

        public void Toggle()
        {
            // With OnOff false, Toggle changes nothing.
            if (OnOff == true)
            {
                if (_isItemToggled == true)
                {
                    foreach (GameObject item in ItemsToToggle)
                    {
                        item.SetActive(false);
                    }
                    SM.PlayCoreSound(FVRPooledAudioType.NextLevel, AudEvent_OffClip, this.transform.position);
                    _isItemToggled = false;
                    return;
                }
                else
                {
                    foreach (GameObject item in ItemsToToggle)
                    {
                        item.SetActive(true);
                    }
                    SM.PlayCoreSound(FVRPooledAudioType.NextLevel, AudEvent_OnClip, this.transform.position);
                    _isItemToggled = true;
                    return;
                }

            }
        }
    }
}
