/*
 * Adds custom behaviour to FistVR firearms and tools through components that each read some game
 * state, mostly every frame, and write the result back to weapons, chambers, transforms, audio or
 * particles. Most are independent MonoBehaviours that poll a referenced weapon in Update. Others
 * subclass FVRInteractiveObject and respond to grab, poke or click calls from the player's hand.
 * Two subscribe to the scene's ShotFiredEvent in Awake and remove the handler in OnDestroy.
 * Commando is a full FVRFireArm that fires its chambers in turn, and it is loaded by a speedloader
 * component that finds a marker component on whatever collider it touches.
 */
using FistVR;
using ModularWorkshop;
using UnityEngine;
using System;
using System.Reflection.Emit;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;
using OpenScripts2;

namespace DalteNo
{
    /// <summary>
    /// While the alternate grip is held, pressing the jump input during a cut launches the player
    /// along Vector's forward axis with strength JumpMagnitude.
    /// </summary>
    public class ChainsawMovementItem : MonoBehaviour
    {
        public FVRAlternateGrip Grip;
        public Chainsaw Saw;
        public Transform Vector;
        public float JumpMagnitude = 1f;

        private bool IsInMoveMode = false;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // m_hand is null while nobody holds the grip, so the component does nothing until it
            // is grabbed.
            FVRViveHand AttachedHand = Grip.m_hand;
            if (AttachedHand == null)
                return;

            // In classic mode the press must point mostly downward: axes (0, -0.5) have magnitude
            // 0.5 > 0.2 and angle 0° to down, so they count; (0.5, -0.5) sits at exactly 45° and
            // still counts; (0.1, -0.1) fails the 0.2 magnitude check.
            bool gripPressed =
                // STREAMLINED = AX button
                (AttachedHand.IsInStreamlinedMode && AttachedHand.Input.AXButtonPressed) ||
                // CLASSIC = touchpad press + down direction
                (!AttachedHand.IsInStreamlinedMode && AttachedHand.Input.TouchpadPressed &&
                 AttachedHand.Input.TouchpadAxes.magnitude > 0.2f &&
                 Vector2.Angle(AttachedHand.Input.TouchpadAxes, Vector2.down) <= 45f);


            if (gripPressed)
            {
                // The blast fires only while the saw's audio source has its hitting clip assigned,
                // so pressing the input while the saw is idle or merely running does nothing.
                if (Saw.SawAudio.clip == Saw.AudClip_Hitting)
                {
                    // This runs on every frame that both conditions hold, so keeping the input
                    // held during a cut gives a series of blasts, not a single one.
                    GM.CurrentMovementManager.Blast(Vector.transform.forward, JumpMagnitude, false);
                }
            }
        }
    }



    /// <summary>
    /// Links a particle system and an audio source to one chamber: they play while the chamber is
    /// full and stop when it is empty. The isPlaying checks stop Play from restarting them every
    /// frame, while Stop is simply called on every empty frame.
    /// </summary>
    public class ChamberDependentParticlesAndSounds : MonoBehaviour
    {
        public FVRFireArmChamber ChamberToRead;
        public ParticleSystem ParticlesToEnable;
        public AudioSource SoundsToEnable;

        void Update()
        {
            if (ChamberToRead.IsFull)
            {
                if (!ParticlesToEnable.isPlaying)
                {
                    ParticlesToEnable.Play();
                }
                if (!SoundsToEnable.isPlaying)
                {
                    SoundsToEnable.Play();
                }
            }
            else
            {
                ParticlesToEnable.Stop();
                SoundsToEnable.Stop();
            }
        }
    }


    /// <summary>
    /// A grabbable handle that slides a chamber along its local Z axis between ChamberPoint_Back
    /// and ChamberPoint_Forward. The hand sets a target Z, FVRUpdate moves the chamber toward it at
    /// a limited speed and sorts the result into Out, Middle or In. Entering each state plays a
    /// sound, reaching Out can eject the round into the hand, and reaching In releases the grip.
    /// </summary>
    public class ChamberShellInsertEject : FVRInteractiveObject
    {
        public enum ChamberSlideState
        {
            In,
            Middle,
            Out
        }


        public FVRFireArmChamber Chamber;

        public AudioEvent AudEvent_ShellInStart;
        public AudioEvent AudEvent_ShellIn;

        public AudioEvent AudEvent_ShellOutStart;
        public AudioEvent AudEvent_ShellOut;

        public Transform ChamberPoint_Back;
        public Transform ChamberPoint_Forward;

        /// <summary>
        /// m_curZ is the Z the chamber currently sits at and m_tarZ the Z it is moving toward. Both
        /// are measured against the local Z values of the two chamber points.
        /// </summary>
        private float m_curZ;
        private float m_tarZ;


        /// <summary>
        /// Reset when grabbed and increased every FVRUpdate, including while not held. Reaching Out
        /// ejects the round only when this is above 0.2 s, so a chamber that reaches Out within 0.2
        /// s of being grabbed plays the sound but keeps its round.
        /// </summary>
        private float m_timeHeld;

        public bool IsCaseless = false;
        /// <summary>
        /// Starts as Out, which matches Awake placing m_curZ at the back point.
        /// </summary>
        public CarlGustafShellInsertEject.ChamberSlideState CSState = CarlGustafShellInsertEject.ChamberSlideState.Out;

        /// <summary>
        /// Inside this distance of an end point, the chamber counts as being in that end state. On
        /// release, inside twice this distance the target snaps to that end. With 0.02, a release
        /// 0.03 from the back snaps back, while a release 0.05 away stays where it is.
        /// </summary>
        public float ZThreshold = 0.02f;

        /// <summary>
        /// Null when the chamber's firearm is not a BreakActionWeapon. In that case no hinge has to
        /// be open before the chamber can be grabbed.
        /// </summary>
        private BreakActionWeapon BOWeapon;
        private bool BOWeaponHingeOpen = false;

        public void OnDestroy()
        {
            base.OnDestroy();
            // Removes the handler that Awake added, so the scene's shot event stops calling into
            // this component once it is destroyed.
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == Chamber.Firearm)
            {
                // For caseless rounds the chamber jumps to the back point and the current and
                // target values are set equal. Because there is no gap left, the movement block in
                // FVRUpdate does not run, so no Out sound plays and no round is ejected.
                if (IsCaseless)
                {
                    Chamber.transform.localPosition = new Vector3(Chamber.transform.localPosition.x, Chamber.transform.localPosition.y, ChamberPoint_Back.localPosition.z);
                    m_curZ = ChamberPoint_Back.localPosition.z;
                    m_tarZ = m_curZ;
                    CSState = CarlGustafShellInsertEject.ChamberSlideState.Out;
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
            m_curZ = ChamberPoint_Back.localPosition.z;
            m_tarZ = m_curZ;
            GM.CurrentSceneSettings.ShotFiredEvent += new FVRSceneSettings.ShotFired(this.ShotFired);
            // The cast gives null for any firearm that is not break-action.
            BOWeapon = Chamber.Firearm as BreakActionWeapon;
        }

        public override bool IsInteractable()
        {
            // The handle can be grabbed only while a round is chambered and, on a break-action
            // gun, only while the hinge is open. FVRUpdate refreshes the hinge flag.
            return Chamber.IsFull && (BOWeaponHingeOpen || BOWeapon == null);
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            // The hand position is converted into the firearm's local space and only its Z is
            // kept. Clamp uses the back point's Z as the lower bound and the forward point's Z as
            // the upper bound.
            m_tarZ = Mathf.Clamp(Chamber.Firearm.transform.InverseTransformPoint(hand.Input.Pos).z, ChamberPoint_Back.localPosition.z, ChamberPoint_Forward.localPosition.z);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            float distBack = Mathf.Abs(m_curZ - ChamberPoint_Back.localPosition.z);
            float distForward = Mathf.Abs(m_curZ - ChamberPoint_Forward.localPosition.z);
            // A release between the two snap zones leaves m_tarZ at the last hand Z, so the
            // chamber stays at Middle.
            if (distBack < ZThreshold * 2.0f)
            {
                m_tarZ = ChamberPoint_Back.localPosition.z;
            }
            else if (distForward < ZThreshold * 2.0f)
            {
                m_tarZ = ChamberPoint_Forward.localPosition.z;
            }
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            m_timeHeld = 0.0f;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            m_timeHeld += Time.deltaTime;

            // The hinge state is read every frame, so IsInteractable sees the gun open before the
            // chamber has ever moved.
            if (BOWeapon != null)
            {
                // An unlatched break-action counts as an open hinge.
                if (!BOWeapon.m_isLatched)
                {
                    BOWeaponHingeOpen = true;
                }
                else
                {
                    BOWeaponHingeOpen = false;
                }
            }

            // All movement, state changes, sounds and ejection happen only while the gap is larger
            // than 0.001. A chamber already at its target sends no events.
            if (Mathf.Abs(m_curZ - m_tarZ) > 0.001f)
            {
                // Moves at most 1 unit per second. At 90 fps that is about 0.011 per frame, so a
                // 0.1 slide takes roughly 9 frames.
                m_curZ = Mathf.MoveTowards(m_curZ, m_tarZ, Time.deltaTime * 1.0f);
                Chamber.transform.localPosition = new Vector3(Chamber.transform.localPosition.x, Chamber.transform.localPosition.y, m_curZ);

                float distBack = Mathf.Abs(m_curZ - ChamberPoint_Back.localPosition.z);
                float distForward = Mathf.Abs(m_curZ - ChamberPoint_Forward.localPosition.z);

                // The state from before this step is kept so that each branch below fires only on
                // the frame the state changes.
                CarlGustafShellInsertEject.ChamberSlideState pState = CSState;
                if (distBack < ZThreshold)
                {
                    CSState = CarlGustafShellInsertEject.ChamberSlideState.Out;
                }
                else if (distForward < ZThreshold)
                {
                    CSState = CarlGustafShellInsertEject.ChamberSlideState.In;
                }
                else
                {
                    CSState = CarlGustafShellInsertEject.ChamberSlideState.Middle;
                }

                if (CSState == CarlGustafShellInsertEject.ChamberSlideState.Out && pState != CarlGustafShellInsertEject.ChamberSlideState.Out)
                {
                    SM.PlayGenericSound(this.AudEvent_ShellOut, base.transform.position);
                    if (m_timeHeld > 0.2f)
                    {
                        // The round leaves at the back point with a small push along that point's
                        // forward. If the handle is still held, the hand is moved onto the ejected
                        // round, so the player ends up holding the shell they pulled out.
                        FVRFireArmRound ejectedRound = this.Chamber.EjectRound(ChamberPoint_Back.transform.position, ChamberPoint_Back.forward * 0.10f, Vector3.zero, false);
                        if (base.IsHeld)
                        {
                            FVRViveHand hand = this.m_hand;
                            hand.ForceSetInteractable(ejectedRound);
                            ejectedRound.BeginInteraction(hand);
                        }
                    }
                }
                else if (CSState == CarlGustafShellInsertEject.ChamberSlideState.In && pState != CarlGustafShellInsertEject.ChamberSlideState.In)
                {
                    SM.PlayGenericSound(this.AudEvent_ShellIn, base.transform.position);
                    // Releases the handle once the chamber is seated, so the hand cannot keep
                    // dragging it past In.
                    this.ForceBreakInteraction();
                }
                else if (CSState == CarlGustafShellInsertEject.ChamberSlideState.Middle && pState == CarlGustafShellInsertEject.ChamberSlideState.In)
                {
                    // Leaving In toward the back plays the eject-start sound. Leaving Out toward
                    // the front plays the insert-start sound below.
                    SM.PlayGenericSound(this.AudEvent_ShellOutStart, base.transform.position);
                }
                else if (CSState == CarlGustafShellInsertEject.ChamberSlideState.Middle && pState == CarlGustafShellInsertEject.ChamberSlideState.Out)
                {
                    SM.PlayGenericSound(this.AudEvent_ShellInStart, base.transform.position);
                }
            }
        }

    }



    /// <summary>
    /// Repositions and resizes the magazine eject trigger to suit what is loaded: the scene pose
    /// for a normal magazine, a separate pose for an unconnected belt box, and hidden while a belt
    /// box is connected.
    /// </summary>
    public class ClosedBoltBeltFedDualFeedFix : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;
        public ClosedBoltMagEjectionTrigger MagGrabTrigger;

        public Vector3 TriggerPosForBeltBox = new Vector3();
        public Vector3 ScaleForBeltBoxTrigger = new Vector3();

        private Vector3 TriggerPosForMag = new Vector3();
        private Vector3 ScaleForMagTrigger = new Vector3();

        // Start is called before the first frame update
        void Start()
        {
            // Records the trigger's pose as set in the scene and uses it as the magazine pose.
            // Start runs before the first Update, so this is captured before Update moves the
            // trigger.
            TriggerPosForMag = MagGrabTrigger.Transform.localPosition;
            ScaleForMagTrigger = MagGrabTrigger.Transform.localScale;
        }

        // Update is called once per frame
        void Update()
        {
            FVRFireArmMagazine Mag = Weapon.Magazine;

            // With no magazine the trigger is left in whatever pose and active state it last had.
            if (Mag == null)
                return;

            if (Mag.IsBeltBox == false)
            {
                if (MagGrabTrigger.gameObject.activeSelf == false)
                {
                    MagGrabTrigger.gameObject.SetActive(true);
                }

                // The inequality checks skip rewriting the transform on frames where it already
                // has the right value.
                if (MagGrabTrigger.Transform.localPosition != TriggerPosForMag)
                {
                    MagGrabTrigger.Transform.localPosition = TriggerPosForMag;
                }

                if (MagGrabTrigger.Transform.localScale != ScaleForMagTrigger)
                {
                    MagGrabTrigger.Transform.localScale = ScaleForMagTrigger;
                }
            }
            else
            {
                if (Weapon.ConnectedToBox == false)
                {
                    if (MagGrabTrigger.gameObject.activeSelf == false)
                    {
                        MagGrabTrigger.gameObject.SetActive(true);
                    }

                    if (MagGrabTrigger.Transform.localPosition != TriggerPosForBeltBox)
                    {
                        MagGrabTrigger.Transform.localPosition = TriggerPosForBeltBox;
                    }

                    if (MagGrabTrigger.Transform.localScale != ScaleForBeltBoxTrigger)
                    {
                        MagGrabTrigger.Transform.localScale = ScaleForBeltBoxTrigger;
                    }
                }
                else
                {
                    // A belt that is connected to the box hides the grab trigger, so the box
                    // cannot be pulled off through it.
                    MagGrabTrigger.gameObject.SetActive(false);
                }
            }



        }
    }


    /// <summary>
    /// Uses the Safe fire-selector position as a second weapon. With the gun on safe, a full
    /// Chamber and a hand on the gun, pulling the trigger fires that chamber through MuzzlePoint
    /// with its own particles, recoil and sound.
    /// </summary>
    public class ClosedBoltFiremodeLauncher : MonoBehaviour
    {
        public ClosedBoltWeapon Gun;
        public FVRFireArmChamber Chamber;
        public Transform MuzzlePoint;
        public ParticleSystem PSys;
        public AudioEvent FireSound;

        // Update is called once per frame
        public void Update()
        {
            if (Gun.IsWeaponOnSafe() == true)
            {
                if (Chamber.IsFull == true)
                {
                    if (Gun.m_hand != null)
                    {
                        // This check has no edge test, so it passes on every frame the trigger
                        // stays past the threshold.
                        if (Gun.m_triggerFloat >= Gun.TriggerFiringThreshold)
                        {
                            Chamber.Fire();
                            Gun.Fire(Chamber, MuzzlePoint, true, 1f);
                            PSys.Emit(1);
                            bool isTwoHandStabilized = Gun.IsTwoHandStabilized();
                            bool isForegripStabilized = Gun.IsForegripStabilized();
                            bool isShoulderStabilized = Gun.IsShoulderStabilized();
                            Gun.Recoil(isTwoHandStabilized, isForegripStabilized, isShoulderStabilized, null, 1f);
                            Gun.PlayAudioAsHandling(FireSound, MuzzlePoint.position);
                            // Clearing the round makes IsFull false, so the following frames skip
                            // firing while the trigger is still held. Another shot needs a new
                            // round in Chamber.
                            Chamber.SetRound(null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each frame, switches the weapon's resting magazine-release pose to one of two poses
    /// depending on whether the current fire-selector mode is Safe.
    /// </summary>
    public class ClosedBoltMagReleaseSelector : MonoBehaviour
    {
        public ClosedBoltWeapon Gun;
        public Vector3 MagReleaseUnpress_Safe;
        public Vector3 MagReleaseUnpress_NotSafe;


        private void Update()
        {
            // m_fireSelectorMode is the index of the selected entry in FireSelector_Modes.
            if (Gun.FireSelector_Modes[Gun.m_fireSelectorMode].ModeType == ClosedBoltWeapon.FireSelectorModeType.Safe)
            {
                Gun.MagReleaseUnpressed = MagReleaseUnpress_Safe;
            }
            else
            {
                Gun.MagReleaseUnpressed = MagReleaseUnpress_NotSafe;
            }
        }
    }

    /// <summary>
    /// Poking this object while the chamber is empty applies a firing impulse to the weapon's bolt.
    /// </summary>
    public class ClosedBoltPokeToChamberRound : FVRInteractiveObject
    {
        public ClosedBoltWeapon Weapon;
        public FVRFireArmChamber Chamber;

        public override void Poke(FVRViveHand hand)
        {
            // A poke from the hand holding the weapon is ignored, so only the other hand can
            // trigger it.
            if (this.Weapon.m_hand != null && hand == this.Weapon.m_hand)
            {
                return;
            }
            if (!this.Chamber.IsFull)
            {
                this.Weapon.Bolt.ImpartFiringImpulse();
            }
        }

    }

    /// <summary>
    /// A pull cord that starts an engine-like idle on a closed-bolt gun. A sharp pull while the
    /// bolt is forward applies a firing impulse to it. While the chamber is full or the bolt is not
    /// forward, idle audio, smoke and random shaking of the gun keep running.
    /// </summary>
    public class ClosedBoltPullcord : FVRInteractiveObject
    {
        public ClosedBoltWeapon Gun;
        public Transform BasePoint;
        public AudioEvent RipSound;

        public AudioSource IdleSource;
        public ParticleSystem EngineSmoke;


        [Header("Pull Settings")]
        public float MaxPullDistance = 1.2f;

        public float PullThreshold = 0.08f;
        public float MinPullDistance = 0.3f;

        private float m_lastLength = 0f;
        private bool m_hasFiredThisPull = false;
        private bool Jiggling = false;

        public void Start()
        {
            // Starts with the sound and smoke stopped. The first Update then turns them on again
            // if the engine state says they are running.
            if (IdleSource.isPlaying)
            {
                IdleSource.Stop();
            }

            if (EngineSmoke.isPlaying)
            {
                EngineSmoke.Stop();
            }
        }

        public void Update()
        {
            // The engine counts as running unless the chamber is empty and the bolt is forward at
            // the same time.
            bool isEngineRunning = true;

            if (Gun.Chamber.IsFull == false && Gun.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                isEngineRunning = false;
            }


            if (isEngineRunning == true)
            {
                if (IdleSource.isPlaying == false)
                {
                    IdleSource.Play();
                }

                if (EngineSmoke.isPlaying == false)
                {
                    EngineSmoke.Play();
                }

                Jiggling = true;
            }
            else
            {
                EngineSmoke.Stop();
                IdleSource.Stop();

                Jiggling = false;
            }
        }


        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            Vector3 offset = hand.Input.Pos - BasePoint.position;
            // Starts the length from the grab point, so the first frame's delta measures real hand
            // movement and not the distance from zero.
            m_lastLength = Mathf.Clamp(offset.magnitude, 0f, MaxPullDistance);
            m_hasFiredThisPull = false;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            Vector3 offset = hand.Input.Pos - BasePoint.position;

            float currentLength = Mathf.Clamp(offset.magnitude, 0f, MaxPullDistance);

            // The handle follows the hand along the line from BasePoint but never goes further out
            // than MaxPullDistance.
            Vector3 clampedPos = BasePoint.position + offset.normalized * currentLength;
            base.transform.position = clampedPos;

            base.transform.rotation = Quaternion.LookRotation(offset.normalized, Vector3.up);

            // --- EDGE DETECTION ---

            float delta = currentLength - m_lastLength;

            // Only trigger once on a rising edge
            if (!m_hasFiredThisPull && currentLength > MinPullDistance && delta > PullThreshold)
            {
                // Fires at most once per grab. The cord must be past MinPullDistance and have
                // grown by more than PullThreshold since the last frame. A length going from 0.30
                // to 0.40 in one frame (delta 0.10) triggers, but a slow pull adding 0.01 per
                // frame never does.
                TryCycleBolt();
                m_hasFiredThisPull = true;
            }

            // Stored every frame, so delta always measures a single frame's change.
            m_lastLength = currentLength;
        }

        public override void FVRFixedUpdate()
        {
            base.FVRFixedUpdate();

            if (Jiggling == true)
            {
                // Adds a random push of 0.2 to both linear and angular velocity on every physics
                // step while the engine runs, which makes the gun shake.
                float strength = 0.2f;

                Gun.RootRigidbody.velocity += UnityEngine.Random.onUnitSphere * strength;
                Gun.RootRigidbody.angularVelocity += UnityEngine.Random.onUnitSphere * strength;
            }
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            m_hasFiredThisPull = false;
            // Resets the pull state so the next grab can fire again.
            m_lastLength = 0f;

            // Snap back to rest
            base.transform.position = BasePoint.position;
            base.transform.rotation = BasePoint.rotation;
        }

        private void TryCycleBolt()
        {
            if (Gun == null || Gun.Bolt == null)
                return;

            // Only allow cycling from forward

            if (Gun.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {

                // Runs only while the bolt is forward, so pulling while the bolt is already back
                // does nothing but move the cord.
                Gun.Bolt.ImpartFiringImpulse();

                if (RipSound != null)
                {
                    Gun.PlayAudioAsHandling(RipSound, base.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Turns the ring trigger with the pull and makes the trigger cock the gun. Pulling with the
    /// hammer down snaps the bolt to the rear and holds fire-selector mode 0 at Safe until the
    /// trigger resets, then sets it to Single. The first pull cocks the gun and the next pull fires
    /// it.
    /// </summary>
    public class ClosedBoltRingTrigger : MonoBehaviour
    {
        public ClosedBoltWeapon Gun;
        public Transform RingTrigger;
        public Vector2 TriggerPulledUnpulled;
        private bool IsResettingFromCock = false;
        private bool ResettingFromFire = false;

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == this.Gun)
            {
                // A shot from this gun stops the ring from following the trigger until the weapon
                // reports that the trigger has reset.
                ResettingFromFire = true;
            }
        }

        public void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += new FVRSceneSettings.ShotFired(this.ShotFired);
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }


        private void Update()
        {
            if (Gun == null)
                return;

            if (Gun.m_hand == null)
                return;

            // While the gun is held only by its alternate grip, the ring is not updated.
            if (Gun.IsAltHeld == true)
                return;

            // Continuous trigger pull for hammer pullback
            float triggerAngle = Mathf.Lerp(TriggerPulledUnpulled.y, TriggerPulledUnpulled.x, Gun.m_hand.Input.TriggerFloat);

            bool PressedAtAll = false;

            // PressedAtAll uses the same threshold the weapon uses for firing.
            if (Gun.m_hand.Input.TriggerFloat > Gun.TriggerFiringThreshold)
            {
                PressedAtAll = true;
            }


            if (ResettingFromFire)
            {
                if (Gun.m_hasTriggerReset)
                    ResettingFromFire = false;
            }

            // The ring follows the pull only while the hammer is down or a cocking reset is in
            // progress, and never while a post-shot reset is pending.
            if (Gun.m_isHammerCocked == false || IsResettingFromCock == true)
            {
                if (!ResettingFromFire)
                {
                    RingTrigger.localEulerAngles = new Vector3(triggerAngle, 0f, 0f);
                }
            }

            // --- Reset angle if trigger is fully released ---
            if (Gun.m_hand.Input.TriggerFloat <= 0.1f)
            {
                // A release to 0.1 or less always returns the ring to zero, overriding the angle
                // set above.
                RingTrigger.localEulerAngles = new Vector3(0f, 0f, 0f);
            }

            // --- Snap bolt to rear while trigger is pulled ---
            if (!Gun.m_isHammerCocked && IsResettingFromCock == false && PressedAtAll && !ResettingFromFire)
            {
                // This cocks the gun. Setting mode 0 to Safe stops this same pull from firing the
                // round that was just cocked.
                Gun.Bolt.SnapToRear();
                IsResettingFromCock = true;
                Gun.FireSelector_Modes[0].ModeType = ClosedBoltWeapon.FireSelectorModeType.Safe;
            }

            if (IsResettingFromCock == true)
            {
                if (Gun.m_hasTriggerReset)
                {
                    IsResettingFromCock = false;
                    // Once the trigger resets, mode 0 becomes Single, so the next pull fires.
                    Gun.FireSelector_Modes[0].ModeType = ClosedBoltWeapon.FireSelectorModeType.Single;
                }
            }
        }
    }

    /// <summary>
    /// Each simple interaction toggles the safety, turns the lever to the matching X angle, and
    /// sets fire-selector mode 0 to Safe or Single.
    /// </summary>
    public class ClosedBoltSimpleClickSafety : FVRInteractiveObject
    {
        public ClosedBoltWeapon Gun;
        public Vector2 SafetyOnSafetyOff;
        public Transform Safety;

        public bool IsSafetyOn = true;

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            IsSafetyOn = !IsSafetyOn;

            if (IsSafetyOn)
            {
                Safety.localEulerAngles = new Vector3(SafetyOnSafetyOff.x, 0, 0);
                Gun.FireSelector_Modes[0].ModeType = ClosedBoltWeapon.FireSelectorModeType.Safe;
            }
            else
            {
                Safety.localEulerAngles = new Vector3(SafetyOnSafetyOff.y, 0, 0);
                Gun.FireSelector_Modes[0].ModeType = ClosedBoltWeapon.FireSelectorModeType.Single;
            }

            Gun.PlayAudioEvent(FirearmAudioEventType.FireSelector);
        }
    }

    /// <summary>
    /// Each interaction sets the lever to one fixed angle and fire-selector mode 0 to one fixed
    /// Mode. Several of these on one gun act as separate mode buttons.
    /// </summary>
    public class ClosedBoltSimpleClickSafetyAdvanced : FVRInteractiveObject
    {
        public ClosedBoltWeapon Gun;
        public ClosedBoltWeapon.FireSelectorModeType Mode;
        public Transform Safety;
        public float RotAngle = 0f;

        public override void SimpleInteraction(FVRViveHand hand)
        {
            Safety.localEulerAngles = new Vector3(RotAngle, 0, 0);
            Gun.FireSelector_Modes[0].ModeType = Mode;
            Gun.PlayAudioEvent(FirearmAudioEventType.FireSelector);
        }
    }


    /// <summary>
    /// A firearm with several chambers, each with its own muzzle. Each trigger press fires the
    /// current chamber and then moves to the next one, wrapping back to the first. Optional moving
    /// parts must all be in their desired states before a loaded chamber can fire.
    /// </summary>
    public class Commando : FVRFireArm
    {
        /// <summary>
        /// One part paired with the state it must be in before the weapon fires.
        /// </summary>
        [System.Serializable]
        public class CommandoMovingPart
        {
            public MovableObjectPart ObjectPart;
            public MovableObjectPart.E_State DesiredState;
        }

        [Header("Commando")]
        public FVRFireArmChamber[] CommandoChambers;
        public Transform[] CommandoMuzzles;
        public int CurrentChamber = 0;
        public bool AlsoPlaysSecondFireSound = true;
        public AudioEvent SecondFireSound;
        public Transform SecondFireSoundPosition;
        public bool DeletesCartridgeOnFire = true;
        public bool DestroyWhenEmpty = false;
        public float KillDelay = 30f;
        public bool IsEmpty = false;
        public bool UseEnableDisablePerChamberSystem = true;
        /// <summary>
        /// Indexed by chamber number, so these two arrays need an entry for each chamber that fires
        /// while UseEnableDisablePerChamberSystem is on.
        /// </summary>
        public GameObject[] EnableIfCorrespondingChamberIsSpent;
        public GameObject[] DisableIfCorrespondingChamberIsSpent;
        public bool CanFire = true;

        public Transform Trigger;
        public float Trigger_ForwardValue;
        public float Trigger_RearwardValue;
        public FVRPhysicalObject.Axis TriggerAxis;
        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        private float m_triggerFloat;

        [Header("Moving Parts Stuff")]
        public bool UsesMovingPartSystem = false;
        public CommandoMovingPart[] MovingParts;
        public bool AllMovingPartsReady = false;

        public override void Awake()
        {
            base.Awake();
            for (int i = 0; i < this.CommandoChambers.Length; i++)
            {
                // Registering the chambers in the base chamber list lets the base FVRFireArm code
                // see them.
                this.FChambers.Add(this.CommandoChambers[i]);
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            this.m_triggerFloat = hand.Input.TriggerFloat;

            if (this.Trigger != null)
            {
                base.SetAnimatedComponent(this.Trigger, Mathf.Lerp(this.Trigger_ForwardValue, this.Trigger_RearwardValue, this.m_triggerFloat), this.TriggerInterpStyle, this.TriggerAxis);
            }

            if (!this.IsAltHeld)
            {
                // TriggerDown together with m_hasTriggeredUpSinceBegin means a single shot per
                // press, and nothing fires if the gun was picked up with the trigger already held.
                if (hand.Input.TriggerDown && this.m_hasTriggeredUpSinceBegin)
                {
                    if (this.CurrentChamber <= this.CommandoChambers.Length - 1)
                    {
                        if (CanFire)
                        {
                            this.Fire();
                        }
                        else
                        {
                            // Returning here also skips the emptiness check below for this frame.
                            return;
                        }
                    }
                }
            }
            // The weapon is empty when no chamber holds an unspent round.
            this.IsEmpty = true;
            for (int i = 0; i < this.CommandoChambers.Length; i++)
            {
                if (this.CommandoChambers[i].IsFull && !this.CommandoChambers[i].IsSpent)
                {
                    this.IsEmpty = false;
                    break;
                }
            }
            if (this.IsEmpty && this.DestroyWhenEmpty)
            {
                // Schedules destruction KillDelay seconds later, 30 by default. The check runs
                // only while the weapon is being held and updated.
                UnityEngine.Object.Destroy(base.gameObject, this.KillDelay);
            }
        }

        public override Transform GetMuzzle() {
            // CommandoMuzzles is indexed like CommandoChambers, so each chamber fires from its own
            // muzzle.
            return this.CommandoMuzzles[this.CurrentChamber];
        }
    
        public void Fire()
        {
            // An empty or spent current chamber fires nothing, but CurrentChamber still advances,
            // so the next pull lands on the next chamber.
            if (this.CommandoChambers[this.CurrentChamber].IsFull && !this.CommandoChambers[this.CurrentChamber].IsSpent)
            {
                if (UsesMovingPartSystem == true)
                {
                    // If any part is out of place, Fire returns before the index advances, so the
                    // same chamber stays selected for the next pull.
                    AllMovingPartsReady = true;
                    foreach (var MovingPart in MovingParts)
                    {
                        if (MovingPart.ObjectPart.State != MovingPart.DesiredState)
                        {
                            AllMovingPartsReady = false;
                            break;
                        }
                    }

                    if (AllMovingPartsReady == false)
                        return;
                }

                FVRFireArmChamber chamber = this.CommandoChambers[this.CurrentChamber];
                chamber.Fire();
                base.Fire(chamber, this.GetMuzzle(), true, 1f, -1f);
                this.FireMuzzleSmoke();
                bool isTwoHandStabilized = this.IsTwoHandStabilized();
                bool isForegripStabilized = base.AltGrip != null;
                bool isShoulderStabilized = this.IsShoulderStabilized();
                this.Recoil(isTwoHandStabilized, isForegripStabilized, isShoulderStabilized, null, 1f);
                base.PlayAudioGunShot(chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
                if (this.AlsoPlaysSecondFireSound)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.GunShot, this.SecondFireSound, this.SecondFireSoundPosition.transform.position);
                }
                // With infinite ammo the chamber is marked unspent again, so it fires again once
                // the rotation returns to it.
                if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                {
                    chamber.IsSpent = false;
                    chamber.UpdateProxyDisplay();
                }
                else if (this.DeletesCartridgeOnFire)
                {
                    chamber.SetRound(null);
                }
                if (this.UseEnableDisablePerChamberSystem)
                {
                    // Shows and hides the objects for this chamber, so the model reflects which
                    // chambers have been used.
                    this.EnableIfCorrespondingChamberIsSpent[this.CurrentChamber].SetActive(true);
                    this.DisableIfCorrespondingChamberIsSpent[this.CurrentChamber].SetActive(false);
                }
            }
            // Advances and wraps: with 3 chambers the index goes 0→1→2→0.
            this.CurrentChamber++;
            if (this.CurrentChamber >= this.CommandoChambers.Length)
            {
                this.CurrentChamber = 0;
            }
        }
    
        /// <summary>
        /// Reports only the first chamber's round class, and returns null when that chamber is
        /// empty or spent.
        /// </summary>
        public override List<FireArmRoundClass> GetChamberRoundList()
        {
            FVRFireArmChamber firstChamber = this.CommandoChambers[0];
            if (firstChamber.IsFull && !firstChamber.IsSpent)
            {
                return new List<FireArmRoundClass>
                {
                    firstChamber.GetRound().RoundClass
                };
            }
            return null;
        }

        /// <summary>
        /// Every chamber is loaded with the first class in the list. An empty list loads nothing.
        /// </summary>
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
            foreach (FVRFireArmChamber chamber in this.CommandoChambers)
            {
                if (rounds.Count > 0)
                {
                    chamber.Autochamber(rounds[0]);
                }
            }
        }
    }

    /// <summary>
    /// Marker placed on the weapon's loading collider. It gives the speedloader the weapon and the
    /// hinge whose state controls whether loading can happen.
    /// </summary>
    public class CommandoSpeedloaderInsertTrigger : MonoBehaviour
    {
        public Commando Weapon;
        public SimpleHinge Hinge;
    }

    /// <summary>
    /// Put on a speedloader. When it touches a collider carrying the insert marker, it moves rounds
    /// from the loader into the weapon's empty chambers.
    /// </summary>
    public class CommandoSpeedloaderTrigger : MonoBehaviour
    {
        public FVRFireArmMagazine Loader;

        private void OnTriggerEnter(Collider collider)
        {
            if (Loader != null)
            {
                // Loads only while the loader is neither attached to a firearm nor stored in a
                // quickbelt slot.
                if (Loader.FireArm == null)
                {
                    if (this.Loader.QuickbeltSlot == null)
                    {
                        if (collider.gameObject.GetComponent<CommandoSpeedloaderInsertTrigger>() != null)
                        {
                            var Trigger = collider.gameObject.GetComponent<CommandoSpeedloaderInsertTrigger>();
                            var Weapon = Trigger.Weapon;
                            // The weapon's round type must match the loader's, or nothing
                            // transfers.
                            if (Weapon.RoundType == Loader.RoundType)
                            {
                                // Rounds transfer only while the hinge reads Open. Chambers that
                                // are already full are skipped, so touching the trigger again only
                                // fills the empty ones.
                                if (Trigger.Hinge.m_hingeState == Flaregun.HingeState.Open)
                                {
                                    for (int i = 0; i < Weapon.CommandoChambers.Length; i++)
                                    {
                                        if (Loader.HasARound() && !Weapon.CommandoChambers[i].IsFull)
                                        {
                                            // Always takes the loader's round at index 0.
                                            var round = Loader.RemoveRound(0);
                                            // Each chamber i comes from display bullet i, clamped
                                            // to the last one when there are more chambers than
                                            // display bullets.
                                            Transform displayBullet = Loader.DisplayBullets[Mathf.Clamp(i, 0, Loader.DisplayBullets.Length - 1)].transform;
                                            Weapon.CommandoChambers[i].Autochamber(round.LR_Class, displayBullet.position, displayBullet.rotation);
                                            // Plays one shutter sound for each chamber filled, so
                                            // a full reload plays it several times.
                                            Weapon.PlayAudioEvent(FirearmAudioEventType.ShutterClosed);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

    }
}
