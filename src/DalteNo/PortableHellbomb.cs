/*
 * A bomb armed by setting IsArmed, which PortableHellbombArmingTrigger does. Update notices the
 * flag once, plays the arming sound and animation, enables the armed-only objects and starts a
 * coroutine that shows a countdown digit each second, then spawns the explosion prefabs at the
 * bomb's pose and destroys the bomb.
 */
using FistVR;
using OpenScripts2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalteNo
{
    public class PortableHellbomb : FVRPhysicalObject
    {
        /// <summary>
        /// FuseTime is in seconds; fractions round up to whole one-second steps.
        /// </summary>
        [Header("Portable Hellbomb")]

        public float FuseTime;

        public Animator Animator;

        public GameObject[] ExplosionPrefabs;

        public UnityEngine.UI.Text[] TextPrintouts;

        public GameObject[] SetActiveIfArmed;

        public AudioEvent ArmedSound;

        /// <summary>
        /// Polled in Update rather than acted on when set, so arming takes effect on the next
        /// frame.
        /// </summary>
        public bool IsArmed = false;

        public string ArmingAnimationNodeName = "animation";


        /// <summary>
        /// Stops Update from arming twice, since IsArmed stays true.
        /// </summary>
        private bool m_HasStartedFuse = false;






        private void Update()
        {
            if (this.IsArmed == true && this.m_HasStartedFuse == false)
            {
                ArmBomb();
            }
        }

        private void ArmBomb()
        {
            m_HasStartedFuse = true;

            SM.PlayCoreSound(FVRPooledAudioType.Generic, this.ArmedSound, base.transform.position);

            // Plays the animator state named by ArmingAnimationNodeName.
            Animator.Play(ArmingAnimationNodeName);

            foreach (GameObject gO in SetActiveIfArmed)
            {
                gO.SetActive(true);
            }

            StartCoroutine(FuseCountdown());
        }


        private IEnumerator FuseCountdown()
        {
            float time = this.FuseTime;

            while (time > 0f)
            {
                // Shows only the last digit of the remaining seconds; with FuseTime 12.5 the
                // displays read 2, 1, 0, 9, down to 0 over 13 one-second waits, and a FuseTime of
                // 0 or less explodes without waiting.
                int secondsDigit = Mathf.FloorToInt(time) % 10;

                for (int i = 0; i < this.TextPrintouts.Length; i++)
                {
                    UnityEngine.UI.Text text = this.TextPrintouts[i];

                    if (text != null)
                    {
                        text.text = secondsDigit.ToString();
                    }
                }

                //step every second
                yield return new WaitForSeconds(1f);

                time -= 1f;
            }

            // Writes a final 0 before the explosion.
            for (int j = 0; j < this.TextPrintouts.Length; j++)
            {
                UnityEngine.UI.Text text = this.TextPrintouts[j];
                if (text != null)
                {
                    text.text = "0";
                }
            }

            Explode();
        }


        private void Explode()
        {
            foreach (GameObject gO in ExplosionPrefabs)
            {
                // Each prefab spawns with the bomb's position and rotation.
                Instantiate(gO, transform.position, transform.rotation);
            }

            Destroy(this.gameObject);
        }
    }
}
