// Stand-in for the game's firearm core (firearm, chamber, magazine, rounds, attachments):
// plain state for the mod's scripts, not the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FirearmAudioEventType
    {
        Shots_Suppressed,
        HammerHit,
        TriggerReset,
        FireSelector,
        SelectorSwitch,
        Safety,
        BoltSlideForward,
        BoltSlideBackHeld,
        HandleForward,
        HandleForwardEmpty,
        HandleBack,
        BreachOpen,
        Eject,
        RevolverEjector,
        RevolverOut,
        Tension,
        BipodOpen,
        BipodClosed,
        AdditionalGrip,
        // BreakActionSpeedloaderTrigger plays (FirearmAudioEventType)20 where its Commando twin
        // plays ShutterClosed.
        ShutterClosed = 20
    }

    public enum FVRTailSoundClass
    {
        Suppressed
    }

    public enum FVRFireArmMechanicalAccuracyClass
    {
        None
    }

    public enum MuzzleEffectEntry
    {
        ChamberedMuzzleFlash
    }

    public enum FireArmRoundType
    {
        Default
    }

    public enum FireArmRoundClass
    {
        Default
    }

    public class FVRFireArmRecoilProfile
    {
    }

    [Serializable]
    public class MuzzleEffect
    {
        public MuzzleEffectEntry Entry;
    }

    [Serializable]
    public class GasOutEffect
    {
        public Transform Parent;
        public ParticleSystem PSystem;
    }

    public class FVRFirearmAudioSet
    {
        public AudioEvent Shots_Main;
        public Vector2 TailPitchMod_Main;
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public enum MuzzleState
        {
            None
        }

        public FireArmRoundType RoundType;
        public FVRFireArmMagazine Magazine;
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();
        public Transform MuzzlePos;
        public bool IsTopCoverUp;
        public bool ConnectedToBox;
        public bool HasBelt;
        public MuzzleState DefaultMuzzleState;
        public FVRFireArmMechanicalAccuracyClass DefaultMuzzleDamping;
        public MuzzleEffect[] MuzzleEffects;
        public GasOutEffect[] GasOutEffects;
        public FVRFirearmAudioSet AudioClipSet = new FVRFirearmAudioSet();
        public FVRPooledAudioSource m_pool_shot = new FVRPooledAudioSource();
        public FVRPooledAudioSource m_pool_tail = new FVRPooledAudioSource();

        // What IsTwoHandStabilized, IsForegripStabilized and IsShoulderStabilized answer.
        public bool TwoHandStabilized;
        public bool ForegripStabilized;
        public bool ShoulderStabilized;

        public readonly List<(FVRFireArmChamber Chamber, Transform Muzzle, float VelocityMultiplier)> Shots =
            new List<(FVRFireArmChamber, Transform, float)>();
        public readonly List<(bool TwoHand, bool Foregrip, bool Shoulder, float Multiplier)> Recoils =
            new List<(bool, bool, bool, float)>();
        public readonly List<FirearmAudioEventType> AudioEvents = new List<FirearmAudioEventType>();
        public readonly List<(AudioEvent Event, Vector3 Position)> HandlingSounds = new List<(AudioEvent, Vector3)>();

        public virtual Transform GetMuzzle()
        {
            return MuzzlePos;
        }

        public void UpdateCurrentMuzzle()
        {
            Calls.Add(nameof(UpdateCurrentMuzzle));
        }

        // Records the shot, then raises the scene's shot event at once.
        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, float velMult = 1f, float rangeOverride = -1f)
        {
            Shots.Add((chamber, muzzle, velMult));
            GM.CurrentSceneSettings.OnShotFired(this);
        }

        public void FireMuzzleSmoke()
        {
            Calls.Add(nameof(FireMuzzleSmoke));
        }

        /// <summary>
        /// The override profile is ignored here and the weapon is not moved, so recoil only leaves
        /// a record in Recoils, whereas the game's Recoil kicks the held firearm.
        /// </summary>
        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, FVRFireArmRecoilProfile overrideProfile = null, float verticalMult = 1f)
        {
            Recoils.Add((twoHandStabilized, foregripStabilized, shoulderStabilized, verticalMult));
        }

        public bool IsTwoHandStabilized()
        {
            return TwoHandStabilized;
        }

        public bool IsForegripStabilized()
        {
            return ForegripStabilized;
        }

        public bool IsShoulderStabilized()
        {
            return ShoulderStabilized;
        }

        /// <summary>
        /// The pitch modifier is ignored in this stub, and no sound plays, while the game plays the
        /// firearm's sound for that event type.
        /// </summary>
        public void PlayAudioEvent(FirearmAudioEventType eType, float pitchMod = 1f)
        {
            AudioEvents.Add(eType);
        }

        /// <summary>
        /// Both PlayAudioGunShot overloads add the same name to Calls in this stub, so a record
        /// cannot show which one ran, and neither plays the shot or its tail as the game does.
        /// </summary>
        public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment env, float loudnessMult = 1f)
        {
            Calls.Add(nameof(PlayAudioGunShot));
        }

        public void PlayAudioGunShot(bool isSuppressed, FVRTailSoundClass tailClass, FVRTailSoundClass tailClassSuppressed, FVRSoundEnvironment env)
        {
            Calls.Add(nameof(PlayAudioGunShot));
        }

        public void PlayAudioAsHandling(AudioEvent ev, Vector3 pos)
        {
            HandlingSounds.Add((ev, pos));
        }

        public void LoadMag(FVRFireArmMagazine mag)
        {
            Magazine = mag;
            mag.FireArm = this;
            mag.State = FVRFireArmMagazine.MagazineState.Locked;
        }

        public void EjectMag(bool physicalRelease = false)
        {
            if (Magazine != null)
            {
                Magazine.FireArm = null;
                Magazine.State = FVRFireArmMagazine.MagazineState.Free;
                Magazine = null;
                Calls.Add(nameof(EjectMag));
            }
        }

        public void RegenerateMuzzleEffects(FVRFireArmAttachment device)
        {
            Calls.Add(nameof(RegenerateMuzzleEffects));
        }

        public virtual List<FireArmRoundClass> GetChamberRoundList()
        {
            return null;
        }

        public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
        }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public FVRFireArm Firearm;
        public FireArmRoundType RoundType;
        public bool IsFull;
        public bool IsSpent;
        public bool IsAccessible;
        public float ChamberVelocityMultiplier = 1f;
        public FVRFireArmRound m_round;
        public Vector3 LoadedFrom;

        public FVRFireArmRound GetRound()
        {
            return m_round;
        }

        // Spends a full, unspent round.
        public bool Fire()
        {
            if (!IsFull || IsSpent)
            {
                return false;
            }
            IsSpent = true;
            return true;
        }

        public void SetRound(FVRFireArmRound round, bool animate = false)
        {
            m_round = round;
            IsFull = round != null;
            IsSpent = false;
        }

        // The chamber then holds a new round of that class, kept inactive under it until ejected.
        public void Autochamber(FireArmRoundClass roundClass)
        {
            GameObject go = new GameObject("Round");
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            FVRFireArmRound round = go.AddComponent<FVRFireArmRound>();
            round.RoundType = RoundType;
            round.RoundClass = roundClass;
            SetRound(round);
        }

        // The game brings the round in from fromPos; the chamber keeps that point in LoadedFrom.
        public void Autochamber(FireArmRoundClass roundClass, Vector3 fromPos, Quaternion fromRot)
        {
            Autochamber(roundClass);
            LoadedFrom = fromPos;
        }

        // Empties the chamber; its round is set loose at pos and returned (null if it was empty).
        public FVRFireArmRound EjectRound(Vector3 pos, Vector3 vel, Vector3 angVel, bool flag = false)
        {
            FVRFireArmRound round = m_round;
            SetRound(null);
            if (round != null)
            {
                round.transform.SetParent(null);
                round.transform.position = pos;
                round.gameObject.SetActive(true);
            }
            return round;
        }

        public FVRFireArmRound EjectRound(Vector3 pos, Vector3 vel, Vector3 angVel, Vector3 homePos, Quaternion homeRot, bool implode)
        {
            FVRFireArmRound round = EjectRound(pos, vel, angVel);
            if (round != null)
            {
                round.transform.rotation = homeRot;
            }
            return round;
        }

        public void UpdateProxyDisplay()
        {
        }
    }

    public class FVRLoadedRound
    {
        public FireArmRoundClass LR_Class;
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public enum MagazineState
        {
            Free,
            Locked
        }

        public MagazineState State;
        public FVRFireArm FireArm;
        public FireArmRoundType RoundType;
        public int m_numRounds;
        public int m_capacity;
        // The rounds in the magazine; AddRound and RemoveRound keep m_numRounds equal to its count.
        public List<FVRLoadedRound> LoadedRounds = new List<FVRLoadedRound>();
        public bool IsBeltBox;
        public bool IsExtractable;
        public bool IsDropInLoadable;
        public GameObject[] DisplayBullets;
        public Transform BeltGrabTrigger;

        public bool HasARound()
        {
            return m_numRounds > 0;
        }

        public FVRLoadedRound RemoveRound(int i)
        {
            FVRLoadedRound round = LoadedRounds[i];
            LoadedRounds.RemoveAt(i);
            m_numRounds--;
            return round;
        }

        public void AddRound(FireArmRoundClass rClass, bool makeSound, bool updateDisplay)
        {
            LoadedRounds.Add(new FVRLoadedRound { LR_Class = rClass });
            m_numRounds++;
        }

        public void UpdateBulletDisplay()
        {
        }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public FireArmRoundClass RoundClass;
        public float ProjectileSpread;
        public GameObject BallisticProjectilePrefab;
        public GameObject ProjectilePrefab;
        public int NumProjectiles;
        public FVRTailSoundClass TailClass;
        public FVRTailSoundClass TailClassSuppressed;
    }

    public class FVRFireArmMagazineReloadTrigger : MonoBehaviour
    {
    }

    public class FVRFireArmAttachment : FVRPhysicalObject
    {
    }

    public class FVRFireArmAttachmentMount : MonoBehaviour
    {
        public List<FVRFireArmAttachment> AttachmentsList = new List<FVRFireArmAttachment>();
    }

    public class FVRFirearmBeltDisplayData : MonoBehaviour
    {
        public FVRFireArm Firearm;
        public int BeltCapacity;
        public bool m_isBeltGrabbed;
        public bool m_isStraightAngle;

        public void ForceRelease()
        {
            m_isBeltGrabbed = false;
        }

        public void PullPushBelt(FVRFireArmMagazine mag, int num)
        {
        }

        public void UpdateProxyRounds(int num)
        {
        }
    }

    public class FVRFirearmMovingProxyRound
    {
        public bool IsFull;
    }
}
