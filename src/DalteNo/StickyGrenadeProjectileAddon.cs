/*
 * Adds stick behaviour to an MF2 sticky bomb: the AudioSource plays from Start until the bomb
 * sticks, then the audio stops, PSystem starts and StickSound plays. After ExplodeDelay more
 * seconds the Demonade explodes.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class StickyGrenadeProjectileAddon : MonoBehaviour
    {
        public MF2_StickyBomb Stickybomb;
        public MF2_Demonade Demonade;
        public ParticleSystem PSystem;
        public AudioSource AudioSource;
        public AudioEvent StickSound;
        public float ExplodeDelay;
        private float m_remainingDelay;
        private bool hasStuck = false;
        private void Start()
        {
            if (!AudioSource.isPlaying)
            {
                AudioSource.Play();
            }
            if(PSystem.isPlaying)
            {
                PSystem.Stop();
            }
            m_remainingDelay = ExplodeDelay;
        }
        private void Update()
        {
            // hasStuck mirrors m_hasStuck so the switch of effects happens on the first stuck
            // frame only.
            if(Stickybomb.m_hasStuck && !hasStuck)
            {
                hasStuck = true;
                AudioSource.Stop();
                PSystem.Play();
                SM.PlayCoreSound(FVRPooledAudioType.GenericLongDistance, StickSound, this.transform.position);
            }
            if(hasStuck)
            {
                m_remainingDelay -= Time.deltaTime;
                // The countdown starts when the bomb sticks, not when it spawns.
                if(m_remainingDelay <= 0f)
                {
                    Demonade.Explode();
                }
            }
        }
    }
}
