/*
 * Sets an Animator's playback speed every frame from a chainsaw's state: zero when it is not
 * running, a slow idle rate below 0.1 sawing intensity, and intensity times IntensityMod while
 * cutting.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class ChainsawAnimator : MonoBehaviour
    {
        public Chainsaw Saw;
        public Animator Anim;
        public float SpeedMod = 0;
        public float SpeedModIdle = 0.2f;
        public float IntensityMod = 2;
        public bool IsDebug = false;

        private void Update()
        {
            // With IsDebug set, SpeedMod keeps whatever was typed in the Inspector, and it is
            // still applied to the Animator below.
            if (!IsDebug)
            {
                if (!Saw.m_isRunning)
                {
                    SpeedMod = 0;
                }

                if (Saw.m_isRunning)
                {
                    if (Saw.m_sawingIntesity < 0.1f)
                    {
                        SpeedMod = SpeedModIdle;
                    }
                    else
                    {
                        SpeedMod = Saw.m_sawingIntesity * IntensityMod;
                    }
                }
            }

            Anim.speed = SpeedMod;
        }
    }
}
