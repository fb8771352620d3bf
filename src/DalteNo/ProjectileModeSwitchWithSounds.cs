/*
 * Attached to a round, this toggles it between two modes while held. Each swap, from a rightward
 * touchpad press or a streamlined BY press, plays a sound and writes the new mode's name, round
 * class and object wrapper from the lists onto the parent round. The lists are indexed by the enum
 * value, so each needs an entry at 0 and 1. The round is only changed on a swap, so it keeps its
 * own settings until the first one.
 */
using FistVR;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/* Different from the Default */
namespace DalteNo
{
    public class ProjectileModeSwitchWithSounds : MonoBehaviour
    {

        /// <summary>
        /// Starts in FirstMode, but UpdateMenu is not called until the first swap.
        /// </summary>
        public ProjectileModeSwitchWithSounds.ProjMode CurrentMode = ProjMode.FirstMode;

        [Header("Mode Control")]

        public List<string> ModeName;

        public List<FireArmRoundClass> ModeClass;

        public List<FVRObject> AltObjWrapper;

        public FVRPooledAudioType Type = FVRPooledAudioType.Footstep;

        public AudioEvent AudioEvent;

        public FVRFireArmRound ParentRound;


        [Header("UI Display")]

        public GameObject Canvas;

        public UnityEngine.UI.Text DisplayText;


        //Main loop
        public void Update()
        {
            // m_hand is only set while the round is held, so the canvas hides and input is ignored
            // otherwise.
            FVRViveHand hand = this.ParentRound.m_hand;

            if(hand != null)
            {

                // A touchpad press within 45 degrees of right swaps mode.
                if (hand.Input.TouchpadDown && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.right) < 45f)
                {
                    SwapMode();
                }

                if (hand.IsInStreamlinedMode && hand.Input.BYButtonDown)
                {
                    SwapMode();
                }

                this.Canvas.gameObject.SetActive(true);

            }
            else
            {
                Canvas.gameObject.SetActive(false);
            }


        }


        /// <summary>
        /// Flips between the two modes, so two swaps return to the start.
        /// </summary>
        public void SwapMode()
        {
            SM.PlayCoreSound(this.Type, this.AudioEvent, base.transform.position);

            if (this.CurrentMode == ProjMode.FirstMode)
            {
                this.CurrentMode = ProjMode.SecondMode;
            }
            else
            {
                this.CurrentMode = ProjMode.FirstMode;
            }

            UpdateMenu();
        }


        public void UpdateMenu()
        {
            if (this.DisplayText != null)
            {
                // The mode name is written only if a text is assigned; the round class and wrapper
                // are always written.
                this.DisplayText.text = this.ModeName[(int)this.CurrentMode];
            }

            this.ParentRound.RoundClass = this.ModeClass[(int)this.CurrentMode];
            this.ParentRound.ObjectWrapper = this.AltObjWrapper[(int)this.CurrentMode];
        }

        //Available Modes
        public enum ProjMode
        {
            /// <summary>
            /// FirstMode is 0 and SecondMode is 1; these are the list indices.
            /// </summary>
            FirstMode,
            SecondMode
        }

    }
}
