using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{
    /// <summary>
    /// Shows the grenade's fuse countdown, replaces its tick timing and pitch, and cycles the fuse
    /// length through FuzeTimes with an up touchpad press.
    /// </summary>
    public class GrenadeFuseTimeReadout : MonoBehaviour
    {
        public PinnedGrenade Grenade;
        public Text Text;
        public float[] FuzeTimes;

        public bool UseBetterVarTimeFuse = true;
        public float PitchStart = 1f;
        public float PitchEnd = 2.5f;

        private int FuzeTimeIndex = 0;

        void Update()
        {
            //this one's normal time
            if (Grenade.m_isLeverReleased)
            {
                // Negative remaining time shows as 0.0s.
                float timeShow = Grenade.m_fuseTime;
                if (timeShow < 0)
                {
                    timeShow = 0;
                }
                Text.text = timeShow.ToString("F1") + "s"; //<--this one does the actual readout!!
                //Vanilla tick
                if (UseBetterVarTimeFuse == true)
                {
                    // Example: start 5s with 2.5s left gives 0.5, squared to 0.25. Ticks and pitch
                    // change slowly at first and faster near zero.
                    float lerpFactor = Mathf.Clamp(1f - (Grenade.m_fuseTime / Grenade.m_startFuseTime), 0f, 1f);
                    lerpFactor = Mathf.Pow(lerpFactor, 2f);
                    // Writing m_fuse_tick here sets the pulse timing from this script.
                    if (Grenade.m_fuse_tick <= 0f)
                    {
                        Grenade.m_fuse_tick = Mathf.Lerp(Grenade.m_fuse_StartRefire, Grenade.m_fuse_EndRefire, lerpFactor);
                        float pitch = Mathf.Lerp(PitchStart, PitchEnd, lerpFactor);
                        SM.PlayCoreSoundOverrides(FVRPooledAudioType.Generic, Grenade.AudEvent_FusePulse, Grenade.transform.position, new Vector2(1f, 1f), new Vector2(pitch, pitch));
                        Grenade.FusePSystem.Emit(2);
                    }

                    else
                    {
                        Grenade.m_fuse_tick -= Time.deltaTime;
                    }

                }
            }

            //this is my variable time thing!
            if (UseBetterVarTimeFuse) //i'm keeping this here so that i can turn it off without recompiling
            {
                //Check if player checked input!
                if (Grenade.m_hand != null)
                {
                    //Input listener for cycling the fuze time
                    if ((Grenade.m_hand.IsInStreamlinedMode && Grenade.m_hand.Input.BYButtonDown) || (Grenade.m_hand.Input.TouchpadDown && Grenade.m_hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(Grenade.m_hand.Input.TouchpadAxes, Vector2.up) <= 45f))
                    {
                        //if they did, increment the index, if it's the last element, wrap back to the first one.
                        if (FuzeTimeIndex < FuzeTimes.Length - 1)
                        {
                            FuzeTimeIndex = FuzeTimeIndex + 1;
                        }
                        else
                        {
                            FuzeTimeIndex = 0;
                        }
                    }
                }
                //this is getting the current fuze time from the dtermined array, and jamming it into the different methods of tracking fuze time
                Grenade.DefaultFuse.x = FuzeTimes[FuzeTimeIndex];
                Grenade.DefaultFuse.y = FuzeTimes[FuzeTimeIndex];
                //also update the start fuse time for the var time fuze if the grenade's not already been activated, so that they don't have to set the same fuze time twice.
                if (Grenade.m_isLeverReleased == false)
                {
                    float fuzeTime = FuzeTimes[FuzeTimeIndex];
                    Grenade.DefaultFuse.x = fuzeTime;
                    Grenade.DefaultFuse.y = fuzeTime;
                    Grenade.m_startFuseTime = fuzeTime;
                    Grenade.m_fuseTime = fuzeTime;
                    Text.text = fuzeTime.ToString("F1") + "s";
                }

                
            }
        }
    }
}
