/*
 * Plays an audio event when the object starts, then optionally every RepeatDelay seconds. The
 * first play uses a fixed delay, a delay based on distance to the player at the speed of sound, or
 * none; repeats only use the distance delay or none.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;
using System;

namespace DalteNo
{
    public class PlayAudioEventOnAwakeConfigurableDelay : MonoBehaviour
    {
        public AudioEvent AudioEvent;

        /// <summary>
        /// Pool type passed to every SM play call.
        /// </summary>
        public FVRPooledAudioType Type = FVRPooledAudioType.Footstep;

        public bool TravelsAtSpeedOfSound;

        public bool HasDelay;

        public float LengthOfDelay;

        public bool IsRepeating = false;

        public float RepeatDelay = 5f;

        /// <summary>
        /// Seconds since the last repeat; starts at 0, so the first repeat comes RepeatDelay after
        /// the start.
        /// </summary>
        private float m_countdowntoDelay = 0f;


        private void Start()
        {

            // A fixed delay takes priority; TravelsAtSpeedOfSound is then ignored for the first
            // play.
            if (this.HasDelay)
            {
                SM.PlayCoreSoundDelayed(this.Type, this.AudioEvent, base.transform.position, LengthOfDelay);
            }

            else if (this.TravelsAtSpeedOfSound)
            {

                // Delay is the distance from the player's root divided by 343, e.g. 686 units away
                // gives a 2 s delay.
                float distance = Vector3.Distance(GM.CurrentPlayerRoot.position, base.transform.position);

                //Speed of Sound
                float soundDelay = distance / 343f;

                SM.PlayCoreSoundDelayed(this.Type, this.AudioEvent, base.transform.position, soundDelay);
            }

            else 
            {
                SM.PlayCoreSound(this.Type, this.AudioEvent, base.transform.position);
            }

        }
        
        private void Update()
        {
            if(this.IsRepeating == false)
            {
                return;
            }

            // The counter is capped at RepeatDelay and reset to 0 on each play, so frame overshoot
            // is dropped rather than carried.
            if (m_countdowntoDelay < RepeatDelay)
            {
                m_countdowntoDelay += Time.deltaTime;
            }

            if (m_countdowntoDelay >= RepeatDelay)
            {
                m_countdowntoDelay = 0f;

                // Repeats ignore HasDelay and LengthOfDelay; the distance is measured again at
                // each play.
                if (this.TravelsAtSpeedOfSound)
                {

                    float distance = Vector3.Distance(GM.CurrentPlayerRoot.position, base.transform.position);

                    //Speed of Sound
                    float soundDelay = distance / 343f;

                    SM.PlayCoreSoundDelayed(this.Type, this.AudioEvent, base.transform.position, soundDelay);
                }

                else
                {
                    SM.PlayCoreSound(this.Type, this.AudioEvent, base.transform.position);
                }

            }
        }
    }

}
