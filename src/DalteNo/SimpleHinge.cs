/*
 * Drives a hinged part through four states held in m_hingeState: Closed, Opening, Open and
 * Closing. Input from the hand holding Gun or Melee calls Unlatch or Latch, which only start a
 * transition; that input can be a wrist flick about HingeAxis, a touchpad direction, a face
 * button, or a slap from the other hand. Update then advances m_hingeLerp each frame and rotates
 * Hinge through SetAnimatedComponent. Each frame the current state is also pushed onto the
 * attached weapon: trigger and chamber access, magazine extraction, gravity ejection, particles
 * and object toggles. Start must cast Gun to its concrete weapon types before Update reads them.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Events;

namespace DalteNo
{
    public class SimpleHinge : MonoBehaviour
    {
        [Header("Base Hinge Params")]
        public FVRFireArm Gun;
        public FVRMeleeWeapon Melee;
        public Transform Hinge;
        public FVRPhysicalObject.Axis HingeAxis;
        /// <summary>
        /// Current phase of the hinge; Unlatch and Latch only move it into Opening or Closing, and
        /// the animation at the end of Update completes the move to Open or Closed.
        /// </summary>
        public Flaregun.HingeState m_hingeState;
        /// <summary>
        /// Hinge angle in degrees when fully open; the hinge is posed at RotationOpen times
        /// m_hingeLerp, so 35 at a lerp of 0.5 gives 17.5 degrees.
        /// </summary>
        public float RotationOpen = 35f;
        /// <summary>
        /// Swaps which flick direction opens: when false a positive angular velocity about
        /// HingeAxis opens and a negative one closes, when true the reverse.
        /// </summary>
        public bool IsNegative = false;

        [Header("Input Params")]
        public bool HasInput = true;
        [Tooltip("Valid strings are up, down, left, and right.")]
        public string ButtonClassic = "up";
        public bool CanFlick = true;
        /// <summary>
        /// When set, the flick that would close the hinge is ignored, so closing needs a button
        /// press or a slap.
        /// </summary>
        public bool OnlyFlicksOpen = false;
        public AudioEvent HingeOpenSound;
        public AudioEvent HingeCloseSound;
        /// <summary>
        /// Animation progress from 0 (closed) to 1 (open); Unlatch resets it to 0 and Latch to 1
        /// before each transition.
        /// </summary>
        private float m_hingeLerp;
        /// <summary>
        /// Hand read for input this frame, taken from Gun or, if Melee is also assigned, from
        /// Melee.
        /// </summary>
        private FVRViveHand HandToRead;
        public StreamlinedButton ButtonStreamlined;
        public enum StreamlinedButton
        {
            AX,
            BY
        }

        [Header("Generic Extra Params")]
        public ParticleSystem PSysPlayWhenOpen;
        public GameObject[] ActiveIfClosed;
        public GameObject[] ActiveIfOpened;


        [Header("Extra Params")]
        public bool EjectMagOnOpen = false;
        public bool HasMagEjectInputWhenOpened = false;
        public bool DoesFlaregunGravityMagEject = false;
        /// <summary>
        /// Makes the gravity magazine eject fire once per opening; cleared only when the hinge is
        /// back in Closed.
        /// </summary>
        private bool HasEjected = false;
        [Tooltip("If you don't know what this means, ignore it!")]
        public bool UseHeatsinkLogicMode = false;
        [Tooltip("Only works for guns that actually use magazines, revolvers and revolving shotguns don't work.")]
        public bool PreventMagFromFeedingWhenOpen = false;
        /// <summary>
        /// Requires Gun to be a TubeFedShotgun with a Handle: the hinge opens only when the handle
        /// is forward, and while open the handle's held speed is zero.
        /// </summary>
        public bool UseAEKStyleLogic = false;
        public bool IsLeverActionM1911 = false;
        /// <summary>
        /// Held speed of the shotgun handle captured in Start, restored whenever the hinge is not
        /// open.
        /// </summary>
        private float OrigSpeedHeld;

        /// <summary>
        /// Casts of Gun filled in Start; each is null unless Gun is of that type, and most feature
        /// blocks in Update only run when the matching one is non-null.
        /// </summary>
        private OpenBoltReceiver OBWeapon;
        private Handgun M1911;
        private TubeFedShotgun Shotgun;
        private SimpleLauncher Launcher;
        private Commando Cmdo;

        [Header("Launcher/Commando Params")]
        public bool PreventLauncherFromFiringWhenOpen = true;
        public bool MakeChamberInaccessableWhenClosed = false;
        public bool DoesFlaregunGravityEject = false;

        [Header("Slap Params")]
        public bool IsSlappable = false;
        /// <summary>
        /// A slap needs the other hand within SlapDistance of this point, moving along its forward
        /// direction faster than SlapMagnitude.
        /// </summary>
        public Transform SlapPoint;
        public float SlapDistance = 0.1f;
        public float SlapMagnitude = 1f;

        /// <summary>
        /// Resolves Gun into its concrete types once, since Update checks these casts every frame;
        /// OrigSpeedHeld is only captured when Gun is a TubeFedShotgun with a Handle.
        /// </summary>
        private void Start()
        {
            OBWeapon = Gun as OpenBoltReceiver;
            Launcher = Gun as SimpleLauncher;
            Shotgun = Gun as TubeFedShotgun;
            M1911 = Gun as Handgun;
            Cmdo = Gun as Commando;
            if (Shotgun != null)
            {
                if(Shotgun.Handle != null)
                {
                    OrigSpeedHeld = Shotgun.Handle.Speed_Held;
                }
            }
        }

        /// <summary>
        /// Ejects the OBWeapon magazine when the hinge is open and the chamber's forward axis is
        /// within 70 degrees of straight up. HasEjected is set even if no magazine is loaded, so a
        /// magazine inserted afterwards stays until the hinge closes and reopens.
        /// </summary>
        private void UpdateFlaregunGravMagEject()
        {
            if (m_hingeState == Flaregun.HingeState.Open)
            {
                if (Vector3.Angle(Vector3.up, OBWeapon.Chamber.transform.forward) < 70)
                {
                    if (!HasEjected)
                    {
                        if (OBWeapon.Magazine != null)
                        {
                            OBWeapon.EjectMag();
                        }
                    }
                    HasEjected = true;
                }
            }
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                if (HasEjected)
                {
                    HasEjected = false;
                }
            }
        }

        private void Update()
        {
            UpdateGOToggle();
            
            if (DoesFlaregunGravityEject)
            {
                UpdateGravityEject();
            }

            if (DoesFlaregunGravityMagEject && OBWeapon != null)
            {
                UpdateFlaregunGravMagEject();
            }

            if (IsLeverActionM1911)
            {
                if (M1911 != null)
                {
                    var Slide = M1911.Slide;
                    // While open the slide's current speed is held at -15; once closed it is set
                    // back to the slide's own forward speed, and Opening or Closing leave it
                    // untouched.
                    if (m_hingeState == Flaregun.HingeState.Open)
                    {
                        Slide.m_curSlideSpeed = -15f;
                    }
                    else if (m_hingeState == Flaregun.HingeState.Closed)
                    {
                        Slide.m_curSlideSpeed = Slide.Speed_Forward;
                    }
                }
            }

            if (PSysPlayWhenOpen != null)
            {
                // Play and Stop are only called on a change of state, so the system is not
                // restarted each frame.
                if (PSysPlayWhenOpen.isPlaying == false && m_hingeState == Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Play();
                }

                if (PSysPlayWhenOpen.isPlaying == true && m_hingeState != Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Stop();
                }
            }

            if (Launcher != null && PreventLauncherFromFiringWhenOpen)
            {
                if (m_hingeState != Flaregun.HingeState.Closed)
                {
                    Launcher.HasTrigger = false;
                }
                else
                {
                    Launcher.HasTrigger = true;
                }
            }

            if (Cmdo != null && PreventLauncherFromFiringWhenOpen)
            {
                if (m_hingeState != Flaregun.HingeState.Closed)
                {
                    Cmdo.CanFire = false;
                }
                else
                {
                    Cmdo.CanFire = true;
                }
            }

            if (MakeChamberInaccessableWhenClosed && Launcher != null)
            {
                // The chamber is accessible in Open, Opening and Closing, and only shut off once
                // fully Closed.
                if (m_hingeState == Flaregun.HingeState.Closed)
                {
                    Launcher.Chamber.IsAccessible = false;
                }
                else
                {
                    Launcher.Chamber.IsAccessible = true;
                }
            }
            
            if(PreventMagFromFeedingWhenOpen)
            {
                if (Gun.Magazine != null)
                {
                    // Only Open blocks extraction; Opening and Closing fall to the else branch and
                    // allow it.
                    if (m_hingeState == Flaregun.HingeState.Open)
                    {
                        Gun.Magazine.IsExtractable = false;
                    }
                    else
                    {
                        Gun.Magazine.IsExtractable = true;
                    }
                }
            }

            if (UseAEKStyleLogic)
            {
                if(m_hingeState == Flaregun.HingeState.Open)
                {
                    Shotgun.Handle.Speed_Held = 0f;
                }
                else
                {
                    Shotgun.Handle.Speed_Held = OrigSpeedHeld;
                }
            }

            // Melee is read after Gun, so if both are assigned its hand wins; if neither is,
            // HandToRead keeps its previous value.
            if (Gun != null)
            {
                HandToRead = Gun.m_hand;
            }
            if (Melee != null)
            {
                HandToRead = Melee.m_hand;
            }


            if (HandToRead != null)
            {
                // Projects the hand's world angular velocity into this object's local space and
                // keeps the HingeAxis component; beyond 15 either way counts as a flick.
                float angularVelocity = 0f;
                switch (HingeAxis)
                {
                    case FVRPhysicalObject.Axis.X:
                        angularVelocity = base.transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).x;
                        break;
                    case FVRPhysicalObject.Axis.Y:
                        angularVelocity = base.transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).y;
                        break;
                    case FVRPhysicalObject.Axis.Z:
                        angularVelocity = base.transform.InverseTransformDirection(HandToRead.Input.VelAngularWorld).z;
                        break;
                }
                // Latch and Unlatch do nothing unless the hinge is fully Open or Closed, so a
                // flick during the animation is ignored.
                if (angularVelocity > 15f && this.CanFlick)
                {
                    if (!IsNegative)
                    {
                        Unlatch();
                    }
                    else
                    {
                        if (OnlyFlicksOpen == false)
                        {
                            Latch();
                        }
                    }
                }
                else if (angularVelocity < -15f && this.CanFlick)
                {

                    if(!IsNegative)
                    {
                        if (OnlyFlicksOpen == false)
                        {
                            Latch();
                        }
                    }
                    else
                    {
                        Unlatch();
                    }
                }
                // Streamlined mode uses the chosen face button; otherwise the touchpad press must
                // be past 0.2 from centre and within 45 degrees of the ButtonClassic direction,
                // e.g. axes (0.1, 0.8) lie about 7 degrees from up and toggle when ButtonClassic
                // is up.
                bool buttonPressed = false;
                if (HandToRead.IsInStreamlinedMode && HasInput)
                {
                    if ((HandToRead.Input.BYButtonDown && ButtonStreamlined == StreamlinedButton.BY) || (HandToRead.Input.AXButtonDown && ButtonStreamlined == StreamlinedButton.AX))
                    {
                        buttonPressed = true;
                    }
                }
                else if (HandToRead.Input.TouchpadDown && HasInput)
                {
                    Vector2 touchpadAxes = HandToRead.Input.TouchpadAxes;
                    if (touchpadAxes.magnitude > 0.2f)
                    {
                        if ((Vector2.Angle(touchpadAxes, Vector2.up) < 45f && ButtonClassic == "up") || (Vector2.Angle(touchpadAxes, Vector2.down) < 45f && ButtonClassic == "down") || (Vector2.Angle(touchpadAxes, Vector2.left) < 45f && ButtonClassic == "left") || (Vector2.Angle(touchpadAxes, Vector2.right) < 45f && ButtonClassic == "right"))
                        {
                            ToggleLatchState();
                        }
                    }
                }
                if (buttonPressed)
                {
                    ToggleLatchState();
                }

                // The mag release button is only updated while a hand is holding the weapon, so it
                // keeps its last value after release.
                if(OBWeapon != null)
                {
                    if(HasMagEjectInputWhenOpened)
                    {
                        if (m_hingeState == Flaregun.HingeState.Open)
                        {
                            OBWeapon.HasMagReleaseButton = true;
                        }
                        else
                        {
                            OBWeapon.HasMagReleaseButton = false;
                        }
                    }
                }
            }


            // Reads Gun's hand even if Melee is assigned, so slapping needs Gun to be set and
            // held.
            if(m_hingeState == Flaregun.HingeState.Open && IsSlappable == true)
            {
                if(IsSlappable && Gun.IsHeld)
                {
                    var otherHand = Gun.m_hand.OtherHand;
                    float SlapDist = Vector3.Distance(SlapPoint.position, otherHand.Input.Pos);
                    // Dot of the slap point's forward axis with the hand's movement direction;
                    // above 0.3 means the hand moves within about 73 degrees of that axis.
                    float SlapVel = Vector3.Dot(SlapPoint.forward, otherHand.Input.VelLinearWorld.normalized);
                    if (SlapDist < SlapDistance && SlapVel > 0.3f)
                    {
                        float SlapMag = otherHand.Input.VelLinearWorld.magnitude;
                        if(SlapMag> SlapMagnitude)
                        {
                            Latch();
                        }
                    }
                }
            }

            if (m_hingeState == Flaregun.HingeState.Opening)
            {
                // Speed grows with the square of progress: at 0 the lerp rises 4 per second, at
                // 0.5 it rises 4 + 26 × 0.25 = 10.5 per second, near 1 about 30, so the hinge
                // swings open faster as it goes.
                m_hingeLerp += Time.deltaTime * Mathf.Lerp(4f, 30f, m_hingeLerp * m_hingeLerp);
                if (m_hingeLerp >= 1f)
                {
                    m_hingeState = Flaregun.HingeState.Open;
                    m_hingeLerp = 1f;
                    if (EjectMagOnOpen)
                    {
                        Gun.EjectMag();
                        if (UseHeatsinkLogicMode)
                        {
                            EjectMagOnOpen = false;
                        }
                    }
                }
                SetAnimatedComponent(this.Hinge, Mathf.Lerp(0f, RotationOpen, m_hingeLerp), FVRPhysicalObject.InterpStyle.Rotation, HingeAxis);
            }
            else if (m_hingeState == Flaregun.HingeState.Closing)
            {
                // Mirror of opening: the rate is 3 per second at 1 and climbs towards 25 near 0,
                // so closing also speeds up towards the end.
                m_hingeLerp -= Time.deltaTime * Mathf.Lerp(3f, 25f, (m_hingeLerp - 1f) * (m_hingeLerp - 1f));
                if (m_hingeLerp <= 0f)
                {
                    m_hingeState = Flaregun.HingeState.Closed;
                    m_hingeLerp = 0f;
                }
                SetAnimatedComponent(this.Hinge, Mathf.Lerp(0f, RotationOpen, m_hingeLerp), FVRPhysicalObject.InterpStyle.Rotation, HingeAxis);
            }
        }

        /// <summary>
        /// Only the settled states change objects; during Opening and Closing the objects keep the
        /// set they had. SetActive is only called where an object's current state differs from the
        /// wanted one.
        /// </summary>
        public void UpdateGOToggle()
        {
            if(m_hingeState == Flaregun.HingeState.Open)
            {
                foreach(GameObject GO in ActiveIfClosed)
                {
                    if(GO.activeInHierarchy == true)
                    {
                        GO.SetActive(false);
                    }
                }
                foreach (GameObject GO2 in ActiveIfOpened)
                {
                    if (GO2.activeInHierarchy == false)
                    {
                        GO2.SetActive(true);
                    }
                }
            }
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                foreach (GameObject GO in ActiveIfClosed)
                {
                    if (GO.activeInHierarchy == false)
                    {
                        GO.SetActive(true);
                    }
                }
                foreach (GameObject GO2 in ActiveIfOpened)
                {
                    if (GO2.activeInHierarchy == true)
                    {
                        GO2.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only chambers that are both full and spent are emptied, so live rounds stay. The tilt
        /// test uses the launcher's chamber forward, but for a Commando this component's own
        /// forward. Each eject spawns the round 0.08 behind the chamber and pushes it back at 0.3.
        /// </summary>
        public void UpdateGravityEject()
        {
            if (Launcher != null && m_hingeState == Flaregun.HingeState.Open)
            {
                if (Vector3.Angle(Vector3.up, Launcher.Chamber.transform.forward) < 70)
                {
                    if (Launcher.Chamber.IsFull && Launcher.Chamber.IsSpent)
                    {
                        Launcher.PlayAudioEvent(FirearmAudioEventType.AdditionalGrip, 1f);
                        Launcher.Chamber.EjectRound(Launcher.Chamber.transform.position + (Launcher.Chamber.transform.forward * -0.08f), (Launcher.Chamber.transform.forward * -0.3f),Vector3.right);
                    }
                }
            }
            if (Cmdo != null && m_hingeState == Flaregun.HingeState.Open)
            {
                if (Vector3.Angle(Vector3.up, this.transform.forward) < 70)
                {
                    foreach(FVRFireArmChamber chamber in Cmdo.CommandoChambers)
                    {
                        if (chamber.IsFull && chamber.IsSpent)
                        {
                            Cmdo.PlayAudioEvent(FirearmAudioEventType.AdditionalGrip, 1f);
                            chamber.EjectRound(chamber.transform.position + (chamber.transform.forward * -0.08f), (chamber.transform.forward * -0.3f), Vector3.right);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while Opening or Closing, so repeated presses cannot reverse a swing
        /// already in progress.
        /// </summary>
        public void ToggleLatchState()
        {
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                Unlatch();
            }
            else if (m_hingeState == Flaregun.HingeState.Open)
            {
                Latch();
            }
        }

        /// <summary>
        /// Only starts from Closed; with UseAEKStyleLogic the opening is refused unless the shotgun
        /// handle is in its Forward position.
        /// </summary>
        public void Unlatch()
        {
            if (m_hingeState == Flaregun.HingeState.Closed)
            {
                if (UseAEKStyleLogic == true && Shotgun.Handle.CurPos != TubeFedShotgunHandle.BoltPos.Forward)
                {
                    //Denial
                }
                else
                {
                    m_hingeState = Flaregun.HingeState.Opening;
                    m_hingeLerp = 0f;
                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, HingeOpenSound, base.transform.position);
                }
            }
        }

        /// <summary>
        /// Only starts from Open; setting the lerp to 1 makes the closing animation begin from the
        /// fully open pose.
        /// </summary>
        public void Latch()
        {
            if (m_hingeState == Flaregun.HingeState.Open)
            {
                m_hingeState = Flaregun.HingeState.Closing;
                m_hingeLerp = 1f;
                SM.PlayCoreSound(FVRPooledAudioType.GenericClose, HingeCloseSound, base.transform.position);
            }
        }

        /// <summary>
        /// Rotation writes a fresh Euler vector, so the other two local rotation axes are reset to
        /// zero; Translate keeps the other two position components. Update only uses Rotation.
        /// </summary>
        public void SetAnimatedComponent(Transform part, float val, FVRPhysicalObject.InterpStyle interp, FVRPhysicalObject.Axis axis)
        {
            switch (interp)
            {
                case FVRPhysicalObject.InterpStyle.Rotation:
                    {
                        Vector3 localEulerAngles = Vector3.zero;
                        switch (axis)
                        {
                            case FVRPhysicalObject.Axis.X:
                                localEulerAngles.x = val;
                                break;
                            case FVRPhysicalObject.Axis.Y:
                                localEulerAngles.y = val;
                                break;
                            case FVRPhysicalObject.Axis.Z:
                                localEulerAngles.z = val;
                                break;
                        }
                        part.localEulerAngles = localEulerAngles;
                        break;
                    }
                case FVRPhysicalObject.InterpStyle.Translate:
                    {
                        Vector3 localPosition = part.localPosition;
                        switch (axis)
                        {
                            case FVRPhysicalObject.Axis.X:
                                localPosition.x = val;
                                break;
                            case FVRPhysicalObject.Axis.Y:
                                localPosition.y = val;
                                break;
                            case FVRPhysicalObject.Axis.Z:
                                localPosition.z = val;
                                break;
                        }
                        part.localPosition = localPosition;
                        break;
                    }
            }
        }
    }
}
