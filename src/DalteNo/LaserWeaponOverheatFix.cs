/*
 * Watches the power cell loaded in a laser weapon each frame and forces an overheat when its fuel
 * falls to 0.3 or less. The overheat plays the overheat and end sounds, bursts particles, turns
 * off passive regeneration and ejects the cell. Without a hinge, the eject happens at once. With
 * UsesHinge, the hinge is unlatched and waitingToEject holds the eject until the hinge reports
 * Open. Below WarningFraction of capacity, warning particles, volume and pitch rise as fuel falls.
 * With no cell loaded, warnings are silenced and the hinge is unlatched.
 */
using FistVR;
using UnityEngine;
using MuzzleScripts;

namespace DalteNo
{
    public class LaserWeaponOverheatFix : MonoBehaviour
    {
        public LaserWeapon Weapon;
        public ParticleSystem OverheatPFX;
        public ParticleSystem[] WarningParticles;
        public AudioSource WarningSounds;
        public SimpleHinge Hinge;
        public float MaxEmission = 30f;
        /// <summary>
        /// Fraction of MaximumEnergyCapacity below which the warnings start. With 0.4 and a
        /// capacity of 100, that means under 40 fuel. It is also the divisor in the warning ratios,
        /// so it must not be zero.
        /// </summary>
        public float WarningFraction = 0.4f;
        public float MaxSoundVolume = 0.5f;
        public float MinPitch = 1f;
        public float MaxPitch = 1.5f;
        public bool UsesHinge = false;

        /// <summary>
        /// Set once the hinge path has triggered the overheat, so its sounds and bursts happen only
        /// once. Cleared when the hinge opens and the cell is ejected.
        /// </summary>
        protected bool waitingToEject = false;

        private void Start()
        {
            foreach (ParticleSystem par in WarningParticles)
            {
                if (par.isPlaying) par.Stop();
            }

            if (WarningSounds != null)
            {
                // Starts playback at zero volume, so Update only has to change volume and pitch to
                // make the warning heard.
                WarningSounds.volume = 0;
                if (!WarningSounds.isPlaying)
                {
                    WarningSounds.Play();
                }
            }

            if (UsesHinge)
            {
                Hinge.Unlatch();
            }
        }

        private void Update()
        {
            LaserWeaponPowerCell cell = Weapon.Magazine as LaserWeaponPowerCell;

            if (cell == null)
            {
                StopAllWarningPFX();

                if (WarningSounds != null)
                {
                    WarningSounds.volume = 0;
                }

                if (UsesHinge)
                {
                    Hinge.Unlatch();
                }
            }

            else
            {
                if (UsesHinge)
                {
                    // The hinge latches only while the cell may regenerate, so nothing here
                    // latches it again after an overheat has turned regeneration off.
                    if (cell.CanPassivelyRegenerate)
                    {
                        Hinge.Latch();
                    }
                }

                // 0.3 is an absolute fuel amount, not a fraction of capacity.
                if (cell.FuelAmountLeft <= 0.3f)
                {
                    if (!UsesHinge)
                    {
                        Weapon.PlayAudioAsHandling(Weapon.AudEvent_Overheat, this.transform.position);
                        Weapon.PlayAudioAsHandling(Weapon.AudEvent_End[0], this.transform.position);
                        cell.CanPassivelyRegenerate = false;
                        Weapon.EjectMag();
                        OverheatPFX.Emit(15);
                        Weapon.PSys_Disengage.Emit(20);
                    }

                    // The !waitingToEject guard keeps this block from repeating every frame while
                    // the hinge has not yet been opened.
                    if (UsesHinge && !waitingToEject)
                    {
                        cell.CanPassivelyRegenerate = false;
                        Weapon.PlayAudioAsHandling(Weapon.AudEvent_Overheat, this.transform.position);
                        Weapon.PlayAudioAsHandling(Weapon.AudEvent_End[0], this.transform.position);
                        Hinge.Unlatch();
                        waitingToEject = true;
                        OverheatPFX.Emit(15);
                        Weapon.PSys_Disengage.Emit(20);
                    }
                }

                if (UsesHinge)
                {
                    if (waitingToEject)
                    {
                        if (Hinge.m_hingeState == Flaregun.HingeState.Open)
                        {
                            Weapon.EjectMag();
                            waitingToEject = false;
                        }
                    }
                }

                if (cell.FuelAmountLeft < (cell.MaximumEnergyCapacity * WarningFraction))
                {
                    // Example: capacity 100, fuel 20, WarningFraction 0.4. fuelFraction = 0.2 and the
                    // ratio is 0.5, so emission is 30 - 15 = 15, volume is 0.25 and pitch is
                    // Lerp(1.5, 1, 0.5) = 1.25.
                    float fuelFraction = cell.FuelAmountLeft / cell.MaximumEnergyCapacity;

                    foreach (ParticleSystem par in WarningParticles)
                    {
                        if (!par.isPlaying) par.Play();
                        var em = par.emission;
                        // Inside this branch, fuelFraction / WarningFraction is below 1, so
                        // emission and volume stay positive for non-negative fuel. Only the pitch
                        // input is clamped explicitly.
                        em.rateOverTime = MaxEmission - MaxEmission * (fuelFraction / WarningFraction);
                    }

                    if (WarningSounds != null)
                    {
                        WarningSounds.volume = MaxSoundVolume - (MaxSoundVolume * (fuelFraction / WarningFraction));

                        float soundPercent = Mathf.Clamp01(fuelFraction / WarningFraction);
                        WarningSounds.pitch = Mathf.Lerp(MaxPitch, MinPitch, soundPercent);
                    }
                }

                else
                {
                    // Above the threshold, the warnings are stopped and muted instead of scaled.
                    StopAllWarningPFX();
                    if (WarningSounds != null)
                    {
                        WarningSounds.volume = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Stops only the particles that are still playing, so a call every frame costs just the
        /// isPlaying checks.
        /// </summary>
        private void StopAllWarningPFX()
        {
            foreach (ParticleSystem par in WarningParticles)
            {
                if (par.isPlaying) par.Stop();
            }
        }
    }
}
