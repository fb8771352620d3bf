// Stand-in for the game's core (managers, sound, hands, interactive and physical objects):
// plain state for the mod's scripts, not the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    // The game's manager: holds what the host part creates, and each frame calls FVRUpdate and
    // FVRFixedUpdate on every live interactive object. The newest GM starts a new scene: it alone
    // runs, and it forgets the objects registered before it.
    public class GM : MonoBehaviour
    {
        public static FVRSceneSettings CurrentSceneSettings;
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRMovementManager CurrentMovementManager;
        public static Transform CurrentPlayerRoot;
        internal static readonly List<FVRInteractiveObject> Live = new List<FVRInteractiveObject>();
        private static GM s_current;

        private void Awake()
        {
            s_current = this;
            Live.Clear();
        }

        private void Update()
        {
            Each(o => o.FVRUpdate());
        }

        private void FixedUpdate()
        {
            Each(o => o.FVRFixedUpdate());
        }

        private void Each(Action<FVRInteractiveObject> call)
        {
            if (s_current != this)
            {
                return;
            }
            Live.RemoveAll(o => o == null);
            foreach (FVRInteractiveObject o in Live.ToArray())
            {
                if (o != null && o.gameObject.activeInHierarchy)
                {
                    call(o);
                }
            }
        }
    }

    public class FVRSceneSettings
    {
        public delegate void ShotFired(FVRFireArm firearm);

        public event ShotFired ShotFiredEvent;
        public bool IsAmmoInfinite;

        public void OnShotFired(FVRFireArm firearm)
        {
            ShotFiredEvent?.Invoke(firearm);
        }
    }

    public enum FVRSoundEnvironment
    {
        None
    }

    public class FVRPlayerBody
    {
        public bool IsInfiniteAmmo;
        public int PlayerIFF;
        public FVRSoundEnvironment SoundEnvironment;

        public FVRSoundEnvironment GetCurrentSoundEnvironment()
        {
            return SoundEnvironment;
        }

        public int GetPlayerIFF()
        {
            return PlayerIFF;
        }
    }

    public class FVRMovementManager
    {
        public readonly List<(Vector3 Direction, float Magnitude, bool Flag)> Blasts = new List<(Vector3, float, bool)>();

        public void Blast(Vector3 direction, float magnitude, bool flag)
        {
            Blasts.Add((direction, magnitude, flag));
        }
    }

    public enum FVRPooledAudioType
    {
        Generic,
        GenericClose,
        GenericLongDistance,
        GunShot,
        Footstep,
        Extinguisher,
        NextLevel,
        NextShotToggle,
        MeatBoom
    }

    public class AudioEvent
    {
    }

    // The sound manager: every sound asked for is kept in Played (Type is null for generic sounds).
    public static class SM
    {
        public static readonly List<(FVRPooledAudioType? Type, AudioEvent Event, Vector3 Position, float Delay, Vector2 Pitch)> Played =
            new List<(FVRPooledAudioType?, AudioEvent, Vector3, float, Vector2)>();

        public static void PlayGenericSound(AudioEvent ev, Vector3 pos)
        {
            Played.Add((null, ev, pos, 0f, new Vector2(1f, 1f)));
        }

        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent ev, Vector3 pos)
        {
            Played.Add((type, ev, pos, 0f, new Vector2(1f, 1f)));
        }

        public static void PlayCoreSoundDelayed(FVRPooledAudioType type, AudioEvent ev, Vector3 pos, float delay)
        {
            Played.Add((type, ev, pos, delay, new Vector2(1f, 1f)));
        }

        /// <summary>
        /// The volume argument is dropped in this stub, and only the pitch is kept in the record,
        /// while the game's override applies both volume and pitch to the sound it plays.
        /// </summary>
        public static void PlayCoreSoundOverrides(FVRPooledAudioType type, AudioEvent ev, Vector3 pos, Vector2 volume, Vector2 pitch)
        {
            Played.Add((type, ev, pos, 0f, pitch));
        }

        /// <summary>
        /// Every tail class and sound environment gives null in this stub, while the game's
        /// GetTailSet looks up the tail sound event for that class and environment.
        /// </summary>
        public static AudioEvent GetTailSet(FVRTailSoundClass tailClass, FVRSoundEnvironment environment)
        {
            return null;
        }
    }

    public class FVRPooledAudioSource
    {
        public readonly List<(AudioEvent Event, Vector3 Position)> Played = new List<(AudioEvent, Vector3)>();

        public void PlayClip(AudioEvent ev, Vector3 pos)
        {
            Played.Add((ev, pos));
        }

        /// <summary>
        /// The pitch argument is ignored in this stub, so this record cannot be told apart from one
        /// made by PlayClip, while the game plays the clip at the given pitch.
        /// </summary>
        public void PlayClipPitchOverride(AudioEvent ev, Vector3 pos, Vector2 pitch)
        {
            Played.Add((ev, pos));
        }
    }

    public class HandInput
    {
        public float TriggerFloat;
        public bool TriggerDown;
        public bool AXButtonDown;
        public bool AXButtonPressed;
        public bool BYButtonDown;
        public Vector2 TouchpadAxes;
        public bool TouchpadDown;
        public bool TouchpadPressed;
        public Vector3 Pos;
        public Vector3 VelLinearWorld;
        public Vector3 VelAngularWorld;
        public Vector3 FilteredRight;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public FVRViveHand OtherHand;
        public bool IsInStreamlinedMode;
        public bool IsThisTheRightHand;
        public Transform PalmTransform;
        public FVRInteractiveObject CurrentInteractable;

        public void ForceSetInteractable(FVRInteractiveObject obj)
        {
            CurrentInteractable = obj;
        }

        public void EndInteractionIfHeld(FVRInteractiveObject obj)
        {
            if (obj != null && CurrentInteractable == obj)
            {
                obj.EndInteraction(this);
            }
        }

        private void Update()
        {
            FVRInteractiveObject obj = CurrentInteractable;
            if (obj != null && obj.IsHeld && obj.m_hand == this)
            {
                obj.UpdateInteraction(this);
            }
        }
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;
        public bool IsHeld;
        public bool m_hasTriggeredUpSinceBegin;
        public Transform PoseOverride;
        public Transform PoseOverride_Touch;
        // Host calls that leave no other trace (bolt impulses, muzzle smoke...), by method name.
        public readonly List<string> Calls = new List<string>();

        public virtual void Awake()
        {
            GM.Live.Add(this);
        }

        public virtual void OnDestroy()
        {
            GM.Live.Remove(this);
        }

        public virtual bool IsInteractable()
        {
            return true;
        }

        public virtual void Poke(FVRViveHand hand)
        {
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
            IsHeld = true;
            m_hasTriggeredUpSinceBegin = false;
            hand.CurrentInteractable = this;
        }

        // The game notes the trigger's first release after the grab.
        public virtual void UpdateInteraction(FVRViveHand hand)
        {
            if (hand.Input.TriggerFloat < 0.1f)
            {
                m_hasTriggeredUpSinceBegin = true;
            }
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            if (hand != null && hand.CurrentInteractable == this)
            {
                hand.CurrentInteractable = null;
            }
            m_hand = null;
            IsHeld = false;
        }

        public virtual void ForceBreakInteraction()
        {
            if (IsHeld)
            {
                EndInteraction(m_hand);
            }
        }

        public virtual void FVRUpdate()
        {
        }

        public virtual void FVRFixedUpdate()
        {
        }

        // The point of segment a-b nearest to p.
        public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis
        {
            X,
            Y,
            Z
        }

        public enum InterpStyle
        {
            Translate,
            Rotation
        }

        public Rigidbody RootRigidbody;
        public bool IsAltHeld;
        public FVRAlternateGrip AltGrip;
        public FVRQuickBeltSlot QuickbeltSlot;
        public FVRObject ObjectWrapper;
        public MeleeParams MP = new MeleeParams();

        public override void Awake()
        {
            base.Awake();
            if (RootRigidbody == null)
            {
                RootRigidbody = GetComponent<Rigidbody>();
            }
        }

        public virtual void OnCollisionEnter(Collision col)
        {
        }

        // Rotation sets the local euler angles to val on the axis (others 0); Translate sets that
        // local position coordinate.
        public void SetAnimatedComponent(Transform t, float val, InterpStyle interp, Axis axis)
        {
            Vector3 v = interp == InterpStyle.Rotation ? Vector3.zero : t.localPosition;
            v[(int)axis] = val;
            if (interp == InterpStyle.Rotation)
            {
                t.localEulerAngles = v;
            }
            else
            {
                t.localPosition = v;
            }
        }
    }

    // Grabbing the grip makes it its primary object's AltGrip and, while nothing holds the primary
    // by its own grip, holds the primary with this hand (IsAltHeld); letting go undoes both.
    public class FVRAlternateGrip : FVRInteractiveObject
    {
        public FVRPhysicalObject PrimaryObject;

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            PrimaryObject.AltGrip = this;
            if (!PrimaryObject.IsHeld)
            {
                PrimaryObject.IsAltHeld = true;
                PrimaryObject.m_hand = hand;
            }
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            PrimaryObject.AltGrip = null;
            if (PrimaryObject.IsAltHeld)
            {
                PrimaryObject.IsAltHeld = false;
                PrimaryObject.m_hand = null;
            }
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
    }

    public class FVRObject
    {
        public FireArmRoundType RoundType;
    }
}
