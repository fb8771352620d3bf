/*
 * Toggles a break-action weapon between firing one barrel and firing all barrels when the holding
 * hand presses the touchpad downward or the AX button. Each toggle moves or rotates the selector
 * part and swaps which of two marker objects is shown. If SwapsTrigger is set, it also replaces
 * the weapon's first trigger and its pulled angle with a second trigger.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BreakActionMainHandFireSelector : MonoBehaviour
    {
        public BreakActionWeapon Weapon;

        public Transform SelectorSwitch;

        public Vector3 PosSingleFire;
        public GameObject ShowOnSingle;
        public Vector3 PosMultiFire;
        public GameObject ShowOnMulti;


        public bool IsRot = false;
        public Vector3 RotEngaged;

        public bool SwapsTrigger = false;
        public Transform SecondTrigger;
        /// <summary>
        /// The weapon's first trigger and its pulled angle, as set up on the weapon, are cached in
        /// Awake so that single fire can restore them.
        /// </summary>
        private Transform OriginalTrigger;
        private float OriginalTriggerPulled;
        public float SecondTriggerPulledAngle = 20f;




        private void Awake()
        {
            OriginalTrigger = Weapon.Triggers[0];
            OriginalTriggerPulled = Weapon.TriggerPulled;
        }

        private void Update()
        {

            FVRViveHand hand = Weapon.m_hand;

            if (hand == null)
            {
                return;
            }

            // This runs only while held; a touchpad press counts when it is more than 0.2 from the
            // centre and within 45 degrees of straight down.
            if (hand.IsInStreamlinedMode && hand.Input.AXButtonDown || !hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) <= 45f)
            {
                SwapFiremodes();
            }

        }

        public void SwapFiremodes()
        {
            Weapon.PlayAudioEvent(FirearmAudioEventType.FireSelector);

            // The weapon's FireAllBarrels flag decides the branch, so each press flips it.
            if (Weapon.FireAllBarrels)
            {
                Weapon.FireAllBarrels = false;


                if (ShowOnSingle != null)
                {
                    ShowOnSingle.SetActive(true);
                }

                if (ShowOnMulti != null)
                {
                    ShowOnMulti.SetActive(false);
                }


                // Non-rotating selectors use positions; rotating ones go to zero rotation for
                // single fire and to RotEngaged for all barrels.
                if (!IsRot)
                {
                    SelectorSwitch.localPosition = PosSingleFire;
                }

                if (IsRot)
                {
                    SelectorSwitch.localEulerAngles = Vector3.zero;
                }

                if (SwapsTrigger)
                {
                    Weapon.Triggers[0] = OriginalTrigger;
                    Weapon.TriggerPulled = OriginalTriggerPulled;
                }
            }
            else if (!Weapon.FireAllBarrels)
            {
                Weapon.FireAllBarrels = true;



                if (ShowOnSingle != null)
                {
                    ShowOnSingle.SetActive(false);
                }

                if (ShowOnMulti != null)
                {
                    ShowOnMulti.SetActive(true);
                }


                if (!IsRot)
                {
                    SelectorSwitch.localPosition = PosMultiFire;
                }

                if (IsRot)
                {
                    SelectorSwitch.localEulerAngles = RotEngaged;
                }

                if (SwapsTrigger)
                {
                    // The second trigger now drives the weapon, with SecondTriggerPulledAngle as
                    // its pulled rotation.
                    Weapon.Triggers[0] = SecondTrigger;
                    Weapon.TriggerPulled = SecondTriggerPulledAngle;
                }
            }

        }
    }
}
