using FistVR;
using UnityEngine;

namespace DalteNo
{
    /// <summary>
    /// Charge-on-release rifle. Holding the trigger past TriggerBreakPoint charges it, releasing
    /// after SafeHoldTime fires, and holding until MaxUnsafeHoldTime destroys the gun. Magazine
    /// must be an EpochMagazine or empty.
    /// </summary>
    public class Epoch : FVRFireArm
    {
        [Header("Epoch Component Params")]
        public GameObject UnchargedBolt;
        public GameObject ChargedBolt;

        [Header("Epoch Trigger Params")]
        public float TriggerBreakPoint;
        public Transform Trigger;
        public float Trigger_ForwardValue;
        public float Trigger_RearwardValue;
        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        public FVRPhysicalObject.Axis TriggerAxis;
        public GameObject[] SelfDestructPrefabs; //This thing is going to blow up something fierce, assuming you pull that trigger back too long

        private float m_triggerFloat;
        private float TriggerHeldStartTime = 0f;
        public float SafeHoldTime = 1f; //how long to hold the trigger to get a "Charged bolt", aka the non-self destructive, powerful version (for now)
        public float MaxUnsafeHoldTime = 3f; //after this, it blows up

        private bool HasRound = false;

        //Current Firing parameters. These are pretty crude 
        private bool IsChargedToPowerful = false;
        private float ManipulationFactor = 0f; // For 0-1 animation
        private float ManipulationFactor2 = 0f; // For 1-2 animation
        //if the trigger is held past the hold time, manipulation factor 2 goes from 0-1, across the # seconds between the safe hold time and the unsafe hold time 

        private bool HasStartedCharging = false; //to start timer that allows self destruction

        [Header("Epoch Visual Params")]
        public ParticleSystem ChargingParticles;
        public ParticleSystem ChargedParticles;
        public ParticleSystem FiringParticles; //this is for the normal, charged firing
        public int NumberOfParticles;
        public Transform MainChargeBars;
        public Vector2 YScaleMainSafe;
        public Vector2 YScaleMainUnsafe;
        public Transform OpticChargeBar;
        public Vector2 YScaleOptic;
        public Vector2 YScaleOpticUnsafe;

        [Header("Epoch Audio Params")]
        public FVRTailSoundClass TailClass = FVRTailSoundClass.Suppressed;
        public AudioEvent ChargingClip;
        public AudioEvent FullyChargedClip;
        private bool HasPlayedFullyChargedSound = false;
        public AudioSource ChargeLoopAudio;
        public float MaxChargeLoopPitch = 1.5f;

        void Start()
        {
            ChargeLoopAudio.Stop();
            ChargingParticles.Stop();
            ChargedParticles.Stop();    
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            // The charge is dropped, so the bars read empty and nothing fires when the gun is next
            // held.
            ManipulationFactor = 0;
            ManipulationFactor2 = 0;
            IsChargedToPowerful = false;
            HasStartedCharging = false;
            if (ChargingParticles.isPlaying) { ChargingParticles.Stop(); }
            if (ChargedParticles.isPlaying) { ChargedParticles.Stop(); }
            if (ChargeLoopAudio.isPlaying) { ChargeLoopAudio.Stop(); }
            HasPlayedFullyChargedSound = false;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            m_triggerFloat = hand.Input.TriggerFloat;

            // The loop sound runs only while charged. The isPlaying checks stop it from being
            // restarted every frame.
            if (IsChargedToPowerful)
            {
                if (!ChargeLoopAudio.isPlaying)
                {
                    ChargeLoopAudio.Play();
                }
            }
            if (!IsChargedToPowerful)
            {
                if (ChargeLoopAudio.isPlaying)
                {
                    ChargeLoopAudio.Stop();
                }
            }

            if (Trigger != null)
            {
                SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
            }

            //Handle has round
            HasRound = true;
            // A null Magazine counts as having no round. A magazine of any other type makes this
            // cast throw.
            EpochMagazine magazine = (EpochMagazine)Magazine;
            if (magazine == null || magazine.NumOfRoundsRemaining == 0)
            {
                HasRound = false;
            }

            //handle start charging
            if (!IsAltHeld && m_triggerFloat >= TriggerBreakPoint && HasStartedCharging == false && HasRound)
            {
                HasStartedCharging = true;
                TriggerHeldStartTime = Time.time;
                IsChargedToPowerful = false;
                ManipulationFactor = 0f;
                SM.PlayCoreSound(FVRPooledAudioType.Generic, ChargingClip, this.transform.position);
            }

            // Handle charging/firing
            if (!IsAltHeld && m_triggerFloat >= TriggerBreakPoint && HasStartedCharging)
            {
                float timeHeld = Time.time - TriggerHeldStartTime;

                if (timeHeld < SafeHoldTime)
                {
                    // Example: with SafeHoldTime 1 and 0.4s held, ManipulationFactor is 0.4.
                    ManipulationFactor = Mathf.Clamp01(timeHeld / SafeHoldTime);
                }
                // Optic indicator reaching full only when safe hold met, play sound
                // also, charge one finished, set it to IsChargedToPowerful
                if (timeHeld >= SafeHoldTime - 0)
                {
                    ManipulationFactor = 1;
                    IsChargedToPowerful = true;
                    if (HasPlayedFullyChargedSound == false)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, FullyChargedClip, this.transform.position);
                        HasPlayedFullyChargedSound = true;
                    }
                }
                if (timeHeld >= SafeHoldTime && timeHeld < MaxUnsafeHoldTime)
                {
                    if (HasPlayedFullyChargedSound == false)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, FullyChargedClip, this.transform.position);
                        HasPlayedFullyChargedSound = true;
                    }
                    ManipulationFactor = 1;
                    IsChargedToPowerful = true;
                    // Example: safe 1, max 3, held 2s gives (2-1)/(3-1) = 0.5, so the pitch is 1 +
                    // 0.5*1.5 = 1.75 with the default MaxChargeLoopPitch. Equal hold times divide
                    // by zero here.
                    ManipulationFactor2 = Mathf.Clamp01((timeHeld - SafeHoldTime) / (MaxUnsafeHoldTime - SafeHoldTime));
                    ChargeLoopAudio.pitch = 1 + ((ManipulationFactor2) * MaxChargeLoopPitch);
                }
                if (timeHeld >= MaxUnsafeHoldTime)
                {
                    // SelfDestruct destroys this object, but the rest of this frame still runs on
                    // it.
                    SelfDestruct(hand);
                }
                if (ChargingParticles.isPlaying == false)
                {
                    ChargingParticles.Play();
                }
            }

            // If trigger released after charging successfully, fire
            if (m_triggerFloat < TriggerBreakPoint && IsChargedToPowerful && !(IsAltHeld))
            {
                Fire();
                IsChargedToPowerful = false;
                ManipulationFactor = 0f;
                ManipulationFactor2 = 0f;
                FiringParticles.Emit(NumberOfParticles);
                ChargingParticles.Stop();
                HasPlayedFullyChargedSound = false;
            }
            //if we start charging but jsut let original trigger depress, don't fire
            if (m_triggerFloat < TriggerBreakPoint && IsChargedToPowerful == false)
            {
                ManipulationFactor = 0f;
                if (ChargingParticles.isPlaying == true)
                {
                    ChargingParticles.Stop();
                }
                HasPlayedFullyChargedSound = false;
                HasStartedCharging = false;
                TriggerHeldStartTime = Time.time;
            }

            UpdateAnimatedParts();
        }

        public void UpdateAnimatedParts()
        {
            //handle critically unsafe state light display
            float YScaleMainSafeDiff = YScaleMainSafe.x - YScaleMainSafe.y;
            // Each bar's y-scale is 1 minus safe progress times the safe range, minus unsafe
            // progress times the unsafe range. Only the x-y difference of each Vector2 is used.
            // Example: YScaleMainSafe (1, 0.5) fully charged gives 1 - 0.5 = 0.5.
            float YScaleMainUnsafeDiff = YScaleMainUnsafe.x - YScaleMainUnsafe.y;
            var localScale = MainChargeBars.transform.localScale;
            localScale.y = 1f - (ManipulationFactor * YScaleMainSafeDiff + ManipulationFactor2 * YScaleMainUnsafeDiff);
            MainChargeBars.transform.localScale = localScale;

            float YScaleOpticDiff = YScaleOptic.x - YScaleOptic.y;
            float YScaleOpticUnsafeDiff = YScaleOpticUnsafe.x - YScaleOpticUnsafe.y;
            var localScaleOptic = OpticChargeBar.localScale;
            localScaleOptic.y = (1f - ((YScaleOpticDiff * ManipulationFactor) + (ManipulationFactor2 * YScaleOpticUnsafeDiff)));
            OpticChargeBar.localScale = localScaleOptic;

            if (IsChargedToPowerful == true && (ChargedParticles.isPlaying == false))
            {
                ChargedParticles.Play();
            }
            if (IsChargedToPowerful == false && (ChargedParticles.isPlaying == true))
            {
                ChargedParticles.Stop();
            }
        }

        public void Fire()
        {
            //variable of which bolt we use
            GameObject boltInstance = null;

            //icnstantiate bolt
            if (IsChargedToPowerful) //charged, fire normal, powerful bolt
            {
                boltInstance = Instantiate(ChargedBolt, GetMuzzle().position, GetMuzzle().rotation);
            }
            if (IsChargedToPowerful == false) //uncharged, fireweaker bolt
            {
                boltInstance = Instantiate(UnchargedBolt, GetMuzzle().position, GetMuzzle().rotation);
            }

            //pull yup projectile
            BallisticProjectile ballistic = boltInstance.GetComponent<BallisticProjectile>();

            //fire projectile
            ballistic.Fire(boltInstance.transform.forward, this);

            HasPlayedFullyChargedSound = false;

            //Classic fire stuff
            FireMuzzleSmoke();
            bool twoHands = IsTwoHandStabilized();
            bool foregripStabilized = AltGrip != null;
            bool shoulderStabilized = IsShoulderStabilized();
            Recoil(twoHands, foregripStabilized, shoulderStabilized);
            m_pool_shot.PlayClip(AudioClipSet.Shots_Main, MuzzlePos.position);
            m_pool_tail.PlayClipPitchOverride(SM.GetTailSet(TailClass, GM.CurrentPlayerBody.GetCurrentSoundEnvironment()), GetMuzzle().position, AudioClipSet.TailPitchMod_Main);
            // Each shot takes one round from the cell; with infinite ammo it is given back.
            EpochMagazine magazine = (EpochMagazine)Magazine;
            if (magazine != null)
            {
                magazine.NumOfRoundsRemaining -= 1;
                if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                {
                    magazine.NumOfRoundsRemaining += 1;
                }
            }

            //reset "start charging"
            HasStartedCharging = false;
            ChargeLoopAudio.pitch = 1f;
        }

        /// <summary>
        /// Order matters: release the hand, spawn the effects at the gun's pose, then destroy it.
        /// </summary>
        public void SelfDestruct(FVRViveHand hand)
        {
            //put down gun
            this.EndInteraction(hand);

            //in case we want anything.
            foreach (GameObject g in SelfDestructPrefabs)
            {
                Instantiate(g, this.transform.position, this.transform.rotation);
            }

            //break interaction lmao
            this.ForceBreakInteraction();

            //delete thyself
            Destroy(gameObject);
        }
    }
}
