/*
 * A held medkit that, on an upward touchpad press or a streamlined BY press, spawns a heal cloud
 * and plays a sound, then locks out for CooldownDuration seconds while the cooldown text counts
 * down. IsReady and IsCoolingDown are set and cleared together.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class PixelGunMedkit : FVRPhysicalObject
    {
        [Header("Medkit Params")]
        public UnityEngine.UI.Text CooldownText;

        public GameObject HealCloudPrefab;

        public AudioEvent HealSound;

        public float CooldownDuration = 30f;
        private float currentCooldown = 0f;

        private bool IsReady = true;

        /// <summary>
        /// Public, so setting it from outside also blocks use until the countdown runs out.
        /// </summary>
        public bool IsCoolingDown = false;



        private void Update()
        {
            //Trigger
            if (this.IsReady && !this.IsCoolingDown)
            {
                // m_hand is only set while the medkit is held, so the input is ignored otherwise.
                if (this.m_hand != null)
                {
                    // The touchpad press must be more than 0.2 from centre and within 45 degrees
                    // of up.
                    if ((this.m_hand.IsInStreamlinedMode && this.m_hand.Input.BYButtonDown) || (this.m_hand.Input.TouchpadDown && this.m_hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(this.m_hand.Input.TouchpadAxes, Vector2.up) <= 45f))
                    {

                        this.IsReady = false;

                        this.IsCoolingDown = true;

                        this.currentCooldown = CooldownDuration;

                        Instantiate(HealCloudPrefab, base.transform.position, Quaternion.identity);

                        SM.PlayCoreSound(FVRPooledAudioType.Extinguisher, this.HealSound, base.transform.position);

                    }
                    
                }
            }

            //CoolDown Timer
            if(this.IsCoolingDown == true)
            {
                // The countdown runs until it goes below zero, then re-enables use and blanks the
                // text.
                if(this.currentCooldown < 0f)
                {
                    this.IsCoolingDown = false;

                    this.IsReady = true;

                    this.CooldownText.text = null;
                }
                else
                {
                    this.currentCooldown -= Time.deltaTime;

                    // One decimal place, e.g. 30 s shows "30.0" on the first cooldown frame after
                    // use.
                    this.CooldownText.text = currentCooldown.ToString("F1");
                }
            }

        }
    }
}
