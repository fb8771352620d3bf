/*
 * A single-chamber railgun that charges while the trigger is held past a breakpoint and fires when
 * the trigger is released. Each frame, UpdateInteraction reads the trigger, allows a Safe/Unsafe
 * toggle only while not charging, and times the hold from the moment charging starts. In Unsafe
 * mode a longer hold raises the chamber velocity multiplier and the loop pitch, and reaching
 * MaxUnsafeHoldTime destroys the gun. Releasing after a full charge calls Fire and then
 * EjectRound. UpdateAnimatedParts turns the two charge factors into bar scales, particles and the
 * unsafe indicator, and EndInteraction clears all charge state.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

namespace DalteNo {
    public class Railgun : FVRFireArm {
        /// <summary>
        /// Passed unchanged to base.Fire on every shot; the overcharge bonus goes through the
        /// chamber's own multiplier instead.
        /// </summary>
        public float CurrentVelMult = 1f;

        /// <summary>
        /// Scaled by the overcharge fraction and added to 1, so the default of 2.5 gives a chamber
        /// multiplier from 1 up to 3.5.
        /// </summary>
        public float MaxUnsafeVelMult = 2.5f;

        [Header("Railgun Round Params")]
        public FVRFireArmChamber Chamber;

        public Transform RoundPos_Ejection;

        public Vector3 EjectionSpeed;

        public Vector3 EjectionSpin;

        [Header("Railgun Trigger Params")]
        public float TriggerBreakPoint;

        public Transform Trigger;

        public float Trigger_ForwardValue;

        public float Trigger_RearwardValue;

        public FVRPhysicalObject.Axis TriggerAxis;

        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;

        public GameObject[] SelfDestructPrefabs;

        /// <summary>
        /// Copy of the hand's trigger value, refreshed at the start of every UpdateInteraction.
        /// </summary>
        private float m_triggerFloat = 0;

        /// <summary>
        /// Time.time when the current charge began; release and mode swaps reset it so the next
        /// press starts from zero.
        /// </summary>
        private float TriggerHeldStartTime = 0f;

        public float SafeHoldTime = 1f;

        public float MaxUnsafeHoldTime = 3f;

        /// <summary>
        /// Set once the hold reaches SafeHoldTime; releasing the trigger while this is true is what
        /// fires the gun.
        /// </summary>
        private bool IsChargedToSafe = false;

        /// <summary>
        /// Safe-charge progress from 0 to 1 over SafeHoldTime, shown on the charge bars.
        /// </summary>
        private float ManipulationFactor = 0f;

        /// <summary>
        /// Overcharge progress from 0 to 1 between SafeHoldTime and MaxUnsafeHoldTime; only Unsafe
        /// mode raises it.
        /// </summary>
        private float ManipulationFactor2 = 0f;

        /// <summary>
        /// Latches for the whole press, so the start block runs once per press instead of resetting
        /// the timer every frame, and mode swaps stay blocked.
        /// </summary>
        private bool HasStartedCharging = false;

        public RailgunFiremode Firemode;

        public string FiringAnimationNode = "RailgunFire";

        [Header("Railgun Visual Params")]
        public ParticleSystem ChargingParticles;

        public ParticleSystem ChargedParticles;

        public ParticleSystem FiringParticles;

        public int NumberOfParticles;
        public GameObject UnsafeIndicator;
        public Animator Animator;
        public Transform MainChargeBars;
        private bool HasPlayedFullyChargedSound = false;
        public Vector2 YScaleMainSafe; //YScale is the state of the charging section when fully safe-charged.
        public Vector2 YScaleMainUnsafe; //This is the state of the charging meter when the gun is unsafe-charged.

        public Transform OpticChargeBar;
        public Vector2 YScaleOptic;
        public Vector2 YScaleOpticUnsafe;

        [Header("Railgun Audio Params")]
        public AudioEvent ChargingClip;

        public AudioEvent FullyChargedClip;

        public AudioSource ChargeLoopAudio;

        public float MaxChargeLoopPitch = 1.5f;

        public enum RailgunFiremode {
            Safe,
            Unsafe
        }

        /// <summary>
        /// Stops the loops and particles so nothing plays before the first charge.
        /// </summary>
        private void Start() {
            ChargeLoopAudio.Stop();
            ChargingParticles.Stop();
            ChargedParticles.Stop();
        }

        /// <summary>
        /// Also called by SelfDestruct, so that letting go or destroying the gun drops the charge
        /// and stops every loop, particle and charge display.
        /// </summary>
        public override void EndInteraction(FVRViveHand hand) {
            base.EndInteraction(hand);
            ManipulationFactor = 0f;
            ManipulationFactor2 = 0f;
            IsChargedToSafe = false;
            HasStartedCharging = false;
            if(ChargingParticles.isPlaying) {
                ChargingParticles.Stop();
            }
            if(ChargedParticles.isPlaying) {
                ChargedParticles.Stop();
            }
            if(ChargeLoopAudio.isPlaying) {
                ChargeLoopAudio.Stop();
            }
            HasPlayedFullyChargedSound = false;
        }

        public override void UpdateInteraction(FVRViveHand hand) {
            base.UpdateInteraction(hand);
            m_triggerFloat = hand.Input.TriggerFloat;

            //Start the sound loop when charged.
            if(IsChargedToSafe) {
                if(!ChargeLoopAudio.isPlaying) {
                    ChargeLoopAudio.Play();
                }
            }
            // Also stops the loop after a shot or an aborted charge, when IsChargedToSafe has
            // dropped back to false.
            if(!IsChargedToSafe) {
                if(ChargeLoopAudio.isPlaying) {
                    ChargeLoopAudio.Stop();
                }
            }

            //Update trigger visual.
            if(Trigger != null) {
                this.SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
            }

            //Safe/unsafe swap.
            if(HasStartedCharging == false) {
                // Because && binds tighter than ||, this reads as the BY button in streamlined
                // mode, or otherwise the touchpad press.
                if(hand.IsInStreamlinedMode && hand.Input.BYButtonDown || !hand.IsInStreamlinedMode && hand.Input.TouchpadDown) {
                    SwapFiremodes();
                }
            }

            //If the trigger is past the breakpoint and not in alt-grip mode, we pretend that the trigger is holding charge.
            if(!IsAltHeld && m_triggerFloat >= TriggerBreakPoint && Chamber.IsFull && !Chamber.IsSpent && HasStartedCharging == false) {
                // A loaded, unspent chamber is required, so an empty or spent gun never starts
                // charging.
                HasStartedCharging = true;
                TriggerHeldStartTime = Time.time;
                IsChargedToSafe = false;
                ManipulationFactor = 0f;
                SM.PlayCoreSound(FVRPooledAudioType.Generic, ChargingClip, this.transform.position);
            }

            if(!IsAltHeld && Chamber.IsFull && !Chamber.IsSpent && m_triggerFloat >= TriggerBreakPoint) {

                // Measured from TriggerHeldStartTime, which the start block set on the first frame
                // past the breakpoint.
                float TriggerHoldDuration = Time.time - TriggerHeldStartTime;
                if(TriggerHoldDuration < SafeHoldTime) {
                    // Rises linearly during the hold: with SafeHoldTime 1, a 0.4 s hold gives 0.4.
                    ManipulationFactor = Mathf.Clamp01(TriggerHoldDuration / SafeHoldTime);
                }
                if(TriggerHoldDuration >= SafeHoldTime && Firemode == RailgunFiremode.Safe) {
                    ManipulationFactor = 1f;
                    IsChargedToSafe = true;
                    if(!HasPlayedFullyChargedSound) {
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, FullyChargedClip, this.transform.position);
                        HasPlayedFullyChargedSound = true;
                    }
                }
                if(Firemode == RailgunFiremode.Unsafe) {
                    //Safe charge:
                    if(TriggerHoldDuration >= SafeHoldTime && TriggerHoldDuration < MaxUnsafeHoldTime) {
                        if(!HasPlayedFullyChargedSound) {
                            SM.PlayCoreSound(FVRPooledAudioType.Generic, FullyChargedClip, this.transform.position);
                            HasPlayedFullyChargedSound = true;
                        }
                        ManipulationFactor = 1f;
                        IsChargedToSafe = true;
                        // With SafeHoldTime 1 and MaxUnsafeHoldTime 3, a 2 s hold gives
                        // (2-1)/(3-1) = 0.5, so the multiplier is 1 + 0.5*2.5 = 2.25 and the pitch
                        // 1 + 0.5*1.5 = 1.75.
                        ManipulationFactor2 = Mathf.Clamp01((TriggerHoldDuration - SafeHoldTime) / (MaxUnsafeHoldTime - SafeHoldTime));
                        Chamber.ChamberVelocityMultiplier = 1f + (ManipulationFactor2 * MaxUnsafeVelMult);
                        ChargeLoopAudio.pitch = 1f + (ManipulationFactor2 * MaxChargeLoopPitch);
                    }
                    //Unsafe overcharge:
                    if(TriggerHoldDuration >= MaxUnsafeHoldTime) {
                        // SelfDestruct calls EndInteraction, which clears IsChargedToSafe, so the
                        // release-to-fire block below cannot run this frame.
                        SelfDestruct(hand);
                    }
                }
                if(!ChargingParticles.isPlaying) {
                    ChargingParticles.Play();
                }
            }
            //If the user releases the trigger while still supposed to be holding a charge...
            if(m_triggerFloat < TriggerBreakPoint && IsChargedToSafe && !IsAltHeld) {
                //Set mult to 1 if coming from safe mode
                if(Firemode == RailgunFiremode.Safe) {
                    // Safe mode never writes the multiplier, so this clears any value left from an
                    // earlier Unsafe shot; in Unsafe mode the last overcharge value carries into
                    // the shot.
                    Chamber.ChamberVelocityMultiplier = 1f;
                }
                // Fire must come before EjectRound, because EjectRound only acts on a spent round.
                Fire();
                EjectRound();
                IsChargedToSafe = false;
                ManipulationFactor = 0f;
                ManipulationFactor2 = 0f;
                Animator.Play(FiringAnimationNode);
                FiringParticles.Emit(NumberOfParticles);
                ChargingParticles.Stop();
                HasPlayedFullyChargedSound= false;
            }
            //If the user releases the trigger before completing a charging...
            if(m_triggerFloat < TriggerBreakPoint && IsChargedToSafe == false) {
                ManipulationFactor = 0f;
                if(ChargingParticles.isPlaying) {
                    ChargingParticles.Stop();
                }
                HasPlayedFullyChargedSound = false;
                HasStartedCharging = false;
                TriggerHeldStartTime = Time.time;
            }

            UpdateAnimatedParts();
        }

        /// <summary>
        /// Converts the two charge factors into bar scales and keeps the particles and unsafe
        /// indicator in step with the charge state and fire mode.
        /// </summary>
        public void UpdateAnimatedParts() {
            //MainCapacitor animation.
            float mainSafeRange = YScaleMainSafe.x - YScaleMainSafe.y;
            float mainUnsafeRange = YScaleMainUnsafe.x - YScaleMainUnsafe.y;
            Vector3 scale = MainChargeBars.transform.localScale;
            // Each range is x minus y. For example, a safe range of 0.6 and an unsafe range of 0.3
            // with factors 1 and 0.5 give 1 - (0.6 + 0.15) = 0.25.
            scale.y = 1f - ((ManipulationFactor * mainSafeRange) + (ManipulationFactor2 * mainUnsafeRange));
            MainChargeBars.transform.localScale = scale;
            //OpticBar animation.
            float opticSafeRange = YScaleOptic.x - YScaleOptic.y;
            float opticUnsafeRange = YScaleOpticUnsafe.x - YScaleOpticUnsafe.y;
            Vector3 opticScale = OpticChargeBar.transform.localScale;
            opticScale.y = 1f - ((opticSafeRange * ManipulationFactor) + (ManipulationFactor2 * opticUnsafeRange));
            OpticChargeBar.transform.localScale = opticScale;

            //Particle effects.
            if(IsChargedToSafe && !ChargedParticles.isPlaying) {
                ChargedParticles.Play();
            }
            if(!IsChargedToSafe && ChargedParticles.isPlaying) {
                ChargedParticles.Stop();
            }
            //Unsafe Indicator
            if(Firemode == RailgunFiremode.Unsafe && !UnsafeIndicator.activeInHierarchy) {
                UnsafeIndicator.SetActive(true);
            }
            if(Firemode != RailgunFiremode.Unsafe && UnsafeIndicator.activeInHierarchy) {
                UnsafeIndicator.SetActive(false);
            }
        }

        public void Fire() {
            // Guarded so that a call with an empty or spent chamber does nothing, including the
            // recoil and the reset of HasStartedCharging.
            if(Chamber.IsFull && !Chamber.IsSpent) {
                Chamber.Fire();
                HasPlayedFullyChargedSound = false;
                base.Fire(Chamber, GetMuzzle(), doBuzz: true, CurrentVelMult);
                FireMuzzleSmoke();
                bool isTwoHandStabilized = IsTwoHandStabilized();
                // Any alt grip at all counts as foregrip stabilization for the recoil.
                bool isForegripStabilized = AltGrip != null;
                bool isShoulderStabilized = IsShoulderStabilized();
                Recoil(isTwoHandStabilized, isForegripStabilized, isShoulderStabilized, null);
                base.PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
                if(GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo) {
                    // With infinite ammo the round is made unspent again, so the following
                    // EjectRound leaves it chambered for the next shot.
                    Chamber.IsSpent = false;
                    Chamber.UpdateProxyDisplay();
                }
                HasStartedCharging = false;
                // Restores the loop pitch that the overcharge raised.
                ChargeLoopAudio.pitch = 1f;
            }
        }

        public void SelfDestruct(FVRViveHand hand) {
            // The charge state is cleared first, then the prefabs spawn at the gun's pose, and the
            // hand is released before the object is destroyed.
            EndInteraction(hand);
            foreach(var prefab in SelfDestructPrefabs) {
                Instantiate(prefab, this.transform.position, this.transform.rotation); 
            }
            this.ForceBreakInteraction();
            Destroy(this.gameObject);
        }

        public void SwapFiremodes() {
            // Any charge in progress is dropped, so a swap can never carry a safe charge into
            // Unsafe mode or the reverse.
            TriggerHeldStartTime = Time.time;
            IsChargedToSafe = false;
            ManipulationFactor = 0f;
            ManipulationFactor2 = 0f;
            HasStartedCharging = false;
            HasPlayedFullyChargedSound = false;
            PlayAudioEvent(FirearmAudioEventType.FireSelector);
            // Toggles between the two modes; the else-if keeps a just-set Unsafe from switching
            // straight back.
            if(Firemode == RailgunFiremode.Safe) {
                Firemode = RailgunFiremode.Unsafe;
            }
            else if(Firemode == RailgunFiremode.Unsafe) {
                Firemode = RailgunFiremode.Safe;
            }
        }

        public void EjectRound() {
            if(Chamber.IsFull && Chamber.IsSpent) {
                // The local speed and spin components are turned into world vectors along the
                // gun's right, up and forward axes.
                Chamber.EjectRound(RoundPos_Ejection.position, base.transform.right * EjectionSpeed.x + base.transform.up * EjectionSpeed.y + base.transform.forward * EjectionSpeed.z, base.transform.right * EjectionSpin.x + base.transform.up * EjectionSpin.y + base.transform.forward * EjectionSpin.z, RoundPos_Ejection.position, RoundPos_Ejection.rotation, implode: false);
            }
        }

        public override List<FireArmRoundClass> GetChamberRoundList() {
            // Returns null rather than an empty list when there is no live round.
            if(Chamber.IsFull && !Chamber.IsSpent) {
                List<FireArmRoundClass> list = new List<FireArmRoundClass>();
                list.Add(Chamber.GetRound().RoundClass);
                return list;
            }
            return null;
        }
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds) {
            // Only the first round is used, since there is a single chamber; an empty list leaves
            // the chamber as it is.
            if(rounds.Count > 0) {
                Chamber.Autochamber(rounds[0]);
            }
        }
    }
}
