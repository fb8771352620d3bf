/*
 * Runs a hand-held grenade that is armed by a controller input, a separate trigger part or
 * spawning, rather than by pulling a pin. ActivateFuse sets m_isArmed and loads m_fuseTime from
 * the selected FuzeTimes entry or a random DefaultFuse value; FVRUpdate then counts it down, shows
 * the remaining time and plays pulses that speed up and rise in pitch. When m_fuseTime reaches
 * 0.05 the payload prefabs spawn tagged with IFF, ground fire may be scattered, and the grenade
 * either engages its smoke emitter or is destroyed. With an impact fuse, FVRFixedUpdate burns down
 * a motion timer and OnCollisionEnter detonates once it is spent.
 */
using FistVR;
using OpenScripts2;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace DalteNo
{
    public class PinlessGrenade : FVRPhysicalObject, IFVRDamageable
    {
        /// <summary>
        /// When set, Awake arms the grenade at once, using FuzeTimes[0] if UseBetterVarTimeFuse is
        /// on.
        /// </summary>
        public bool FuseOnSpawn;

        /// <summary>
        /// With IsExternallyFused set, the hand input in UpdateInteraction cannot arm the grenade;
        /// ActivateFuse must be called from elsewhere, such as PinlessGrenadeArmingTrigger.
        /// </summary>
        [Header("Fusing")]
        public bool IsExternallyFused = false;

        private bool m_isFused;

        /// <summary>
        /// With an impact fuse, FVRUpdate never counts m_fuseTime down; detonation comes from
        /// OnCollisionEnter, or from Damage zeroing the fuse.
        /// </summary>
        public bool HasImpactFuse;

        private bool m_isImpactFuseActive;

        /// <summary>
        /// Lets the impact-fuse burn-down run while the grenade is in a hand.
        /// </summary>
        public bool DoesImpactFuseTickHeld;

        /// <summary>
        /// Public so the arming trigger can read it; ActivateFuse sets it and nothing clears it.
        /// </summary>
        public bool m_isArmed = false;

        /// <summary>
        /// Min and max of the random fuse used when UseBetterVarTimeFuse is off; with both at 3.3
        /// the fuse is always 3.3 s.
        /// </summary>
        public Vector2 DefaultFuse = new Vector2(3.3f, 3.3f);

        /// <summary>
        /// Both start at 15 so an unarmed grenade stays above the 0.05 detonation threshold;
        /// m_startFuseTime is the divisor for the pulse ramp.
        /// </summary>
        private float m_startFuseTime = 15f;
        private float m_fuseTime = 15f;

        /// <summary>
        /// Speed the root rigidbody must exceed for the impact fuse to burn down.
        /// </summary>
        public float ImpactFuseVelThreshold = 5f;
        /// <summary>
        /// Seconds of fast motion needed before the impact fuse goes live; it is never reset, so
        /// time from separate throws adds up, e.g. two 0.5 s flights spend the default 1.
        /// </summary>
        public float m_impactFuseBurnDown = 1f;

        /// <summary>
        /// Damage only acts when ExplodesIfDamaged is set, and then only on an armed grenade unless
        /// ExplodeEvenIfNotArmed is also set.
        /// </summary>
        public bool ExplodesIfDamaged = false;
        public bool ExplodeEvenIfNotArmed = false;

        /// <summary>
        /// IsExternallyControlled blocks the fuse-time cycling input; UseBetterVarTimeFuse picks
        /// the FuzeTimes list with readout and pulses over the random DefaultFuse, and needs
        /// ReadoutText and a non-empty FuzeTimes.
        /// </summary>
        [Header("Variable Fuse Params")]

        public bool IsExternallyControlled = false;

        public bool UseBetterVarTimeFuse = true;
        /// <summary>
        /// Pulse pitch ramps from PitchStart to PitchEnd as the fuse burns.
        /// </summary>
        public float PitchStart = 1f;
        public float PitchEnd = 2.5f;

        /// <summary>
        /// Gap between fuse pulses, shrinking from 0.4 s to 0.02 s as the fuse runs out.
        /// </summary>
        private float m_fuse_StartRefire = 0.4f;
        private float m_fuse_EndRefire = 0.02f;

        /// <summary>
        /// Index into FuzeTimes; wraps back to 0 past the last entry.
        /// </summary>
        private int FuzeTimeIndex = 0;

        /// <summary>
        /// Ground fire rays start one unit above the grenade, hit only LM_Env layers, and reach at
        /// most GroundFireRange.
        /// </summary>
        [Header("Fire Params")]

        public bool UsesGroundFireEffect;

        public GameObject GroundFirePrefab;

        public LayerMask LM_Env;

        public int GroundFireAmount = 8;

        public float GroundFireRange = 5f;

        private RaycastHit m_hit;


        /// <summary>
        /// Each prefab spawns at the grenade's position on detonation.
        /// </summary>
        [Header("Payload")]

        public List<GameObject> SpawnOnSplode;

        /// <summary>
        /// When assigned, a timed detonation engages it and keeps the grenade alive; impact
        /// detonation destroys the grenade either way.
        /// </summary>
        public SmokeSolidEmitter SmokeEmitter;

        [Header("Audio")]

        public AudioEvent ActivatedSound;

        /// <summary>
        /// Seconds left until the next fuse pulse; starting at 0 makes the first pulse play on the
        /// frame after arming.
        /// </summary>
        private float m_fuse_tick;

        public AudioEvent FusePulseSound;

        public ParticleSystem FusePSystem;


        public bool DoesUseHandedPose = true;

        /// <summary>
        /// Which hand the pose overrides are currently mirrored for; starts true, so the authored
        /// pose is taken as the right-hand one.
        /// </summary>
        private bool m_isInRightHandMode = true;


        public UnityEngine.UI.Text ReadoutText;

        /// <summary>
        /// Selectable fuse lengths in seconds, cycled by UpdateFuseTime.
        /// </summary>
        public float[] FuzeTimes;

        private bool m_isPinPulled;

        private bool m_hasSploded;

        /// <summary>
        /// Team tag copied onto spawned explosion components; UpdateInteraction refreshes it from
        /// the player every held frame.
        /// </summary>
        public int IFF;


        /// <summary>
        /// Writes the readout before ActivateFuse runs, e.g. an entry of 3.5 shows "3.5s".
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if (this.UseBetterVarTimeFuse)
            {
                this.ReadoutText.text = FuzeTimes[FuzeTimeIndex].ToString("F1") + "s";
            }
            if (this.FuseOnSpawn)
            {
                this.ActivateFuse();
            }
        }

        /// <summary>
        /// Steps FuzeTimeIndex forward and wraps, so with three entries it goes 0, 1, 2, 0; callers
        /// shown only call it while unarmed, and once armed FVRUpdate overwrites the readout with
        /// the countdown.
        /// </summary>
        public void UpdateFuseTime()
        {
            if (FuzeTimeIndex < FuzeTimes.Length - 1)
            {
                FuzeTimeIndex++;
            }
            else
            {
                FuzeTimeIndex = 0;
            }

            this.ReadoutText.text = FuzeTimes[FuzeTimeIndex].ToString("F1") + "s";
        }


        /// <summary>
        /// The condition reduces to ExplodeEvenIfNotArmed or armed; zeroing m_fuseTime makes the
        /// next FVRUpdate detonate, on the impact-fuse path too.
        /// </summary>
        public void Damage(Damage d)
        {
            if (ExplodesIfDamaged)
            {
                if (ExplodeEvenIfNotArmed || (this.m_isArmed && !ExplodeEvenIfNotArmed))
                {
                    this.m_fuseTime = 0f;
                }
            }
        }


        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // Impact-fuse grenades keep their loaded fuse value and never count down here.
            if (this.m_isArmed && !this.HasImpactFuse)
            {
                this.m_fuseTime -= Time.deltaTime;
            }



            // While held and unarmed, a streamlined BY press or a touchpad press more than 0.2
            // from centre within 45 degrees of up cycles the fuse time; IsExternallyControlled
            // returns from the whole FVRUpdate, skipping the detonation check for that frame.
            if (this.UseBetterVarTimeFuse)
            {
                //Check for Pinless Change

                if (this.m_hand != null && !this.m_isArmed)
                {
                    // Streamlined
                    if ((this.m_hand.IsInStreamlinedMode && this.m_hand.Input.BYButtonDown) || (this.m_hand.Input.TouchpadDown && this.m_hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(this.m_hand.Input.TouchpadAxes, Vector2.up) <= 45f))
                    {
                        if (IsExternallyControlled) return;
                        UpdateFuseTime();
                    }

                }

                //Update UI
                if (m_isArmed)
                {
                    // Clamped so the readout shows 0.0s instead of a negative value in the frame
                    // before detonation.
                    float Round = this.m_fuseTime;
                    if (Round < 0f) Round = 0f;

                    this.ReadoutText.text = Round.ToString("F1") + "s";

                    if (this.UseBetterVarTimeFuse)
                    {
                        // Progress runs from 0 at arming to 1 at zero fuse and is squared so the
                        // ramp starts slow; with a 4 s fuse and 2 s left it is 0.25, giving a
                        // 0.305 s gap and pitch 1.375.
                        float LerpPercent = Mathf.Clamp(1 - (this.m_fuseTime / this.m_startFuseTime), 0f, 1f);
                        LerpPercent = Mathf.Pow(LerpPercent, 2f);

                        if (this.m_fuse_tick <= 0f)
                        {
                            this.m_fuse_tick = Mathf.Lerp(this.m_fuse_StartRefire, this.m_fuse_EndRefire, LerpPercent);

                            Vector2 SoundPitch = new Vector2(Mathf.Lerp(PitchStart, PitchEnd, LerpPercent), Mathf.Lerp(PitchStart, PitchEnd, LerpPercent));

                            SM.PlayCoreSoundOverrides(FVRPooledAudioType.Generic, this.FusePulseSound, this.transform.position, new Vector2(1, 1), SoundPitch);

                            this.FusePSystem.Emit(2);
                        }
                        else
                        {
                            this.m_fuse_tick -= Time.deltaTime;
                        }

                    }

                }
            }


            // Checked every frame; an unarmed grenade sits at 15, so this only fires once armed or
            // after Damage sets it to 0.
            if(m_fuseTime <= 0.05f)
            {
                // The payload spawns once, while the smoke or destroy step below runs on every
                // frame past the threshold.
                if (!m_hasSploded)
                {
                    m_hasSploded = true;

                    for (int i = 0; i < this.SpawnOnSplode.Count; i++)
                    {
                        GameObject Boom = UnityEngine.Object.Instantiate<GameObject>(this.SpawnOnSplode[i], base.transform.position, Quaternion.identity);
                        Explosion Explode = Boom.GetComponent<Explosion>();
                        if (Explode != null)
                        {
                            Explode.IFF = IFF;
                        }

                        ExplosionSound ExplodeSound = Boom.GetComponent<ExplosionSound>();
                        if (ExplodeSound != null)
                        {
                            ExplodeSound.IFF = IFF;
                        }

                        GrenadeExplosion Grenade = Boom.GetComponent<GrenadeExplosion>();
                        if (Grenade != null)
                        {
                            Grenade.IFF = IFF;
                        }
                    }


                    /*  Barbacue Grenade Args */
                    if (UsesGroundFireEffect)
                    {
                        // The first ray points straight down and up to four more point in random
                        // downward directions; the loop stops after three hits, so at most three
                        // fires spawn from five rays.
                        int Count = 0;
                        for (int i = 0; i < 5; i++)
                        {
                            if (Count > 2)
                            {
                                break;
                            }

                            Vector3 OutVector = -Vector3.up;

                            if (i > 0)
                            {
                                OutVector = UnityEngine.Random.onUnitSphere;

                                // Flipping y keeps each random ray in the lower hemisphere, aimed
                                // at the ground.
                                if (OutVector.y > 0)
                                {
                                    OutVector.y = -OutVector.y;
                                }

                            }


                            if (Physics.Raycast(this.transform.position + Vector3.up, OutVector, out m_hit, this.GroundFireRange, LM_Env, QueryTriggerInteraction.Ignore))
                            {
                                // Each fire is placed at the hit point, facing world up.
                                GameObject Flame = UnityEngine.Object.Instantiate(this.GroundFirePrefab, m_hit.point, Quaternion.LookRotation(Vector3.up));
                                Count++;
                            }
                        }
                    }
                }


                // With a smoke emitter the grenade is kept and Engaged is set again each frame;
                // without one the grenade lets go of any hand and is destroyed.
                if (this.SmokeEmitter != null)
                {
                    SmokeEmitter.Engaged = true;
                }
                else
                {
                    if (this.IsHeld)
                    {
                        // The hand is captured before it is forced to drop the grenade, so
                        // EndInteraction still gets it.
                        FVRViveHand hand = this.m_hand;
                        this.m_hand.ForceSetInteractable(null);
                        this.EndInteraction(hand);
                    }

                    Destroy(this.gameObject);
                }
               
            }

        }


        /// <summary>
        /// Burns down the impact fuse only while armed, not yet live, not held unless
        /// DoesImpactFuseTickHeld, not in a quickbelt slot, and moving faster than
        /// ImpactFuseVelThreshold.
        /// </summary>
        public override void FVRFixedUpdate()
        {
            base.FVRFixedUpdate();

            if (m_isArmed)
            {
                if (this.HasImpactFuse && !this.m_isImpactFuseActive)
                {
                    if (this.IsHeld == false || this.DoesImpactFuseTickHeld)
                    {
                        if (this.QuickbeltSlot == null)
                        {
                            if (base.RootRigidbody.velocity.magnitude > this.ImpactFuseVelThreshold)
                            {
                                this.m_impactFuseBurnDown -= Time.deltaTime;
                                if (this.m_impactFuseBurnDown <= 0f)
                                {
                                    this.m_isImpactFuseActive = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeat calls do nothing once armed, so the sound plays and the fuse loads only once;
        /// e.g. DefaultFuse (3, 4) gives a random fuse between 3 and 4 s.
        /// </summary>
        public void ActivateFuse()
        {
            if (!this.m_isArmed)
            {
                SM.PlayCoreSound(FVRPooledAudioType.Extinguisher, this.ActivatedSound, base.transform.position);
                this.m_isArmed = true;

                if (this.UseBetterVarTimeFuse == true)
                {
                    float Time = FuzeTimes[FuzeTimeIndex];

                    this.m_startFuseTime = Time;

                    this.m_fuseTime = this.m_startFuseTime;

                }

                else
                {
                    float Time = UnityEngine.Random.Range(DefaultFuse.x, DefaultFuse.y);

                    this.m_startFuseTime = Time;

                    this.m_fuseTime = this.m_startFuseTime;

                }
            }
        }

        /// <summary>
        /// Once the impact fuse is live, any collision detonates with the same payload and ground
        /// fire as the timed path, but the grenade is always destroyed, ignoring SmokeEmitter.
        /// </summary>
        public override void OnCollisionEnter(Collision col)
        {
            base.OnCollisionEnter(col);

            if (this.m_isImpactFuseActive && !m_hasSploded)
            {
                m_hasSploded = true;

                for (int i = 0; i < this.SpawnOnSplode.Count; i++)
                {
                    GameObject Boom = UnityEngine.Object.Instantiate<GameObject>(this.SpawnOnSplode[i], base.transform.position, Quaternion.identity);
                    Explosion Explode = Boom.GetComponent<Explosion>();
                    if (Explode != null)
                    {
                        Explode.IFF = IFF;
                    }

                    ExplosionSound ExplodeSound = Boom.GetComponent<ExplosionSound>();
                    if (ExplodeSound != null)
                    {
                        ExplodeSound.IFF = IFF;
                    }

                    GrenadeExplosion Grenade = Boom.GetComponent<GrenadeExplosion>();
                    if (Grenade != null)
                    {
                        Grenade.IFF = IFF;
                    }
                }

                /*  Barbacue Grenade Args */
                if (UsesGroundFireEffect)
                {
                    int Count = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        if (Count > 2)
                        {
                            break;
                        }

                        Vector3 OutVector = -Vector3.up;

                        if (i > 0)
                        {
                            OutVector = UnityEngine.Random.onUnitSphere;

                            if (OutVector.y > 0)
                            {
                                OutVector.y = -OutVector.y;
                            }

                        }


                        if (Physics.Raycast(this.transform.position + Vector3.up, OutVector, out m_hit, this.GroundFireRange, LM_Env, QueryTriggerInteraction.Ignore))
                        {
                            GameObject Flame = UnityEngine.Object.Instantiate(this.GroundFirePrefab, m_hit.point, Quaternion.LookRotation(Vector3.up));
                            Count++;
                        }
                    }
                }
                

                if (this.IsHeld)
                {
                    FVRViveHand hand = this.m_hand;
                    this.m_hand.ForceSetInteractable(null);
                    this.EndInteraction(hand);
                }
                Destroy(this.gameObject);
            }
        }


        /// <summary>
        /// Mirrors PoseOverride and PoseOverride_Touch across the plane normal to transform.right
        /// by reflecting their forward and up vectors; since a second reflection undoes the first,
        /// it only runs when the grabbing hand differs from m_isInRightHandMode, and it is done
        /// before the base call.
        /// </summary>
        public override void BeginInteraction(FVRViveHand hand)
        {
            
            if (this.DoesUseHandedPose)
            {
                if (!hand.IsThisTheRightHand && this.m_isInRightHandMode == true)
                {
                    Vector3 up = this.PoseOverride.up;
                    Vector3 forward = this.PoseOverride.forward;
                    up = Vector3.Reflect(up, transform.right);
                    forward = Vector3.Reflect(forward, transform.right);
                    this.PoseOverride.rotation = Quaternion.LookRotation(forward, up);

                    up = this.PoseOverride_Touch.up;
                    forward = this.PoseOverride_Touch.forward;
                    up = Vector3.Reflect(up, transform.right);
                    forward = Vector3.Reflect(forward, transform.right);
                    this.PoseOverride_Touch.rotation = Quaternion.LookRotation(forward, up);

                    this.m_isInRightHandMode = false;

                }

                else if (hand.IsThisTheRightHand && this.m_isInRightHandMode == false)
                {
                    Vector3 up = this.PoseOverride.up;
                    Vector3 forward = this.PoseOverride.forward;
                    up = Vector3.Reflect(up, transform.right);
                    forward = Vector3.Reflect(forward, transform.right);
                    this.PoseOverride.rotation = Quaternion.LookRotation(forward, up);

                    up = this.PoseOverride_Touch.up;
                    forward = this.PoseOverride_Touch.forward;
                    up = Vector3.Reflect(up, transform.right);
                    forward = Vector3.Reflect(forward, transform.right);
                    this.PoseOverride_Touch.rotation = Quaternion.LookRotation(forward, up);

                    this.m_isInRightHandMode = true;
                }

                
            }

            base.BeginInteraction(hand);

        }


        /// <summary>
        /// Each held frame refreshes IFF from the player, then arms on a streamlined AX press or a
        /// touchpad press more than 0.2 from centre within 45 degrees of down.
        /// </summary>
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);


            //Detect User Team
            IFF = GM.CurrentPlayerBody.GetPlayerIFF();

            Vector2 touchpadAxes = hand.Input.TouchpadAxes;

            if ( (hand.IsInStreamlinedMode && hand.Input.AXButtonPressed) || (hand.Input.TouchpadPressed && touchpadAxes.magnitude > 0.2f && Vector2.Angle(touchpadAxes, Vector2.down) <= 45f)){
                //If we're externally fused, skip
                if (this.IsExternallyFused) return;

                // These are held-state checks, true every frame of the press, but ActivateFuse
                // only acts the first time.
                this.ActivateFuse();
            }
        }



    }
}
