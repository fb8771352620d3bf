// Stand-in for the game's firearm kinds and their parts (bolts, handles, cylinders, barrels):
// plain state for the mod's scripts, not the game.
using System;
using UnityEngine;

namespace FistVR
{
    /// <summary>
    /// Firearm kinds and their action parts are held as plain fields, with a few methods that set
    /// that state directly. Bolt methods assign CurPos outright. The closed-bolt gun and the
    /// open-bolt receiver copy the holding hand's TriggerFloat on each interaction update. Chamber
    /// ejection calls EjectRound at the chamber's own position with zero velocity and spin.
    /// ImpartFiringImpulse, AdvanceCylinder and EjectPrevCylinder do nothing but append their own
    /// name to Calls.
    /// </summary>
    public class ClosedBoltWeapon : FVRFireArm
    {
        public enum FireSelectorModeType
        {
            Safe,
            Single
        }

        [Serializable]
        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
        }

        public FireSelectorMode[] FireSelector_Modes;
        public int m_fireSelectorMode;
        public FVRFireArmChamber Chamber;
        public ClosedBolt Bolt;
        public float m_triggerFloat;
        public float TriggerFiringThreshold;
        public bool m_hasTriggerReset;
        public bool m_isHammerCocked;
        public Vector3 MagReleaseUnpressed;
        public FVRFirearmMovingProxyRound m_proxy = new FVRFirearmMovingProxyRound();
        public Transform RoundPos_Ejecting;
        public Transform RoundPos_Ejection;
        public Transform RoundPos_MagazinePos;
        public Vector3 EjectionSpeed;
        public Vector3 EjectionSpin;

        public bool IsWeaponOnSafe()
        {
            return FireSelector_Modes[m_fireSelectorMode].ModeType == FireSelectorModeType.Safe;
        }

        // The held gun reads its trigger; the trigger has reset while it is back under the firing threshold.
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            m_triggerFloat = hand.Input.TriggerFloat;
            m_hasTriggerReset = m_triggerFloat <= TriggerFiringThreshold;
        }
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos
        {
            Forward,
            Locked,
            Rear
        }

        public ClosedBoltWeapon Weapon;
        public BoltPos CurPos;
        public bool m_isBoltLocked;

        public void ImpartFiringImpulse()
        {
            Calls.Add(nameof(ImpartFiringImpulse));
        }

        // A bolt snapped to the rear cocks its weapon's hammer.
        public void SnapToRear()
        {
            CurPos = BoltPos.Rear;
            Weapon.m_isHammerCocked = true;
        }

        public void LockBolt()
        {
            m_isBoltLocked = true;
            CurPos = BoltPos.Locked;
        }

        public void ReleaseBolt()
        {
            m_isBoltLocked = false;
            CurPos = BoltPos.Forward;
        }

        public bool IsBoltLocked()
        {
            return m_isBoltLocked;
        }
    }

    public class ClosedBoltMagEjectionTrigger : FVRInteractiveObject
    {
        public Transform Transform => transform;
    }

    public class OpenBoltReceiver : FVRFireArm
    {
        public enum FireSelectorModeType
        {
            Safe
        }

        [Serializable]
        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
        }

        public FireSelectorMode[] FireSelector_Modes;
        public int SuperBurstAmount;
        public FVRFireArmChamber Chamber;
        public OpenBoltReceiverBolt Bolt;
        public float m_triggerFloat;
        public float TriggerFiringThreshold;
        public bool HasMagReleaseButton;

        // The game's receiver reads the holding hand's trigger.
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            m_triggerFloat = hand.Input.TriggerFloat;
        }

        public void ReleaseMag()
        {
            EjectMag();
        }
    }

    public class OpenBoltReceiverBolt : FVRInteractiveObject
    {
        public enum BoltPos
        {
            Forward,
            ForwardToMid,
            Rear
        }

        public BoltPos CurPos;
        public OpenBoltReceiver Receiver;
        public float BoltSpeed_Forward;
        public float BoltSpeed_Rearward;
        public float BoltSpringStiffness;
        public float m_currentBoltRot;

        public void ImpartFiringImpulse()
        {
            Calls.Add(nameof(ImpartFiringImpulse));
        }
    }

    public class BreakActionWeapon : FVRFireArm
    {
        [Serializable]
        public class BreakActionBarrel
        {
            public FVRFireArmChamber Chamber;
            public Transform Muzzle;
            public int GasOutIndexBarrel;
            public int GasOutIndexBreach;
        }

        public BreakActionBarrel[] Barrels;
        public bool m_isLatched = true;
        public bool FireAllBarrels;
        public Transform[] Triggers;
        public float TriggerPulled;
        public float HingeLimit;
        public float HingeEjectLimit;
        public HingeJoint Hinge;
        public bool UsesManuallyCockedHammers;
        public Transform Latch;
        public FVRPhysicalObject.Axis LatchAxis;
        public float MaxRotExtent;
        public bool EjectsOnOpen;
        public bool HasLatchButton;
        public bool IsExternallyUnlatched;

        public bool IsLatched => m_isLatched;

        public void SetEjectOnOpen(bool b)
        {
            EjectsOnOpen = b;
        }

        public void SetHasLatchButton(bool b)
        {
            HasLatchButton = b;
        }

        // An external unlatch opens the action; closing it again is the player's part.
        public void SetIsExternallyUnlatched(bool b)
        {
            IsExternallyUnlatched = b;
            if (b)
            {
                m_isLatched = false;
            }
        }

        public void PopOutRound(FVRFireArmChamber chamber)
        {
            chamber.EjectRound(chamber.transform.position, Vector3.zero, Vector3.zero);
        }
    }

    public class BreakActionManualEjector : FVRInteractiveObject
    {
        public enum BoltHandlePos
        {
            Forward,
            Middle,
            Rear
        }
    }

    public class TubeFedShotgun : FVRFireArm
    {
        public enum ShotgunMode
        {
            PumpMode,
            Automatic
        }

        public ShotgunMode Mode;
        public FVRFireArmChamber Chamber;
        public TubeFedShotgunBolt Bolt;
        public bool HasHandle;
        public TubeFedShotgunHandle Handle;
        public Transform RoundPos_LowerPath_Forward;
        public Transform RoundPos_LowerPath_Rearward;
        public bool UsesSlamFireTrigger;
    }

    public class TubeFedShotgunBolt : FVRInteractiveObject
    {
        public enum BoltPos
        {
            Forward,
            Rear
        }

        public BoltPos CurPos;
    }

    public class TubeFedShotgunHandle : FVRInteractiveObject
    {
        public enum BoltPos
        {
            Forward,
            Rear
        }

        public BoltPos CurPos;
        public float Speed_Held;
        public bool m_isHandleLocked;

        public void LockHandle()
        {
            m_isHandleLocked = true;
        }

        public void UnlockHandle()
        {
            m_isHandleLocked = false;
        }
    }

    public class TubeFedMultiBarrelShotgun : TubeFedShotgun
    {
        public bool FireAllBarrels;
    }

    public class RevolverCylinder : MonoBehaviour
    {
        public float CartridgeLength;
    }

    public class Revolver : FVRFireArm
    {
        public FVRFireArmChamber[] Chambers;
        public RevolverCylinder Cylinder;
        public bool AngInvert;
        public Transform CylinderArm;
        public float CylinderArmRot;
        public bool isCylinderArmLocked = true;
        public bool IsCylinderArmZ;
        public Vector2 CylinderRotRange;
        public bool m_hasEjectedSinceOpening;
        public bool m_isSpinning;
        public float xSpinRot;

        // Every full chamber lets go of its round, live or spent.
        public void EjectChambers()
        {
            foreach (FVRFireArmChamber c in Chambers)
            {
                c.EjectRound(c.transform.position, Vector3.zero, Vector3.zero);
            }
        }
    }

    public class RevolverFixedCylinder : FVRFireArm
    {
        public FVRFireArmChamber[] Chambers;
        public RevolverCylinder Cylinder;
        public bool AngInvert;

        public void EjectChambers()
        {
            foreach (FVRFireArmChamber c in Chambers)
            {
                c.EjectRound(c.transform.position, Vector3.zero, Vector3.zero);
            }
        }
    }

    public class SingleActionRevolverCylinder : MonoBehaviour
    {
    }

    public class SingleActionRevolver : FVRFireArm
    {
        public SingleActionRevolverCylinder Cylinder;
        public bool m_isStateToggled;

        public void AdvanceCylinder()
        {
            Calls.Add(nameof(AdvanceCylinder));
        }

        public void EjectPrevCylinder()
        {
            Calls.Add(nameof(EjectPrevCylinder));
        }
    }

    public class RevolvingShotgun : FVRFireArm
    {
        public bool CylinderLoaded;
        public bool m_hasTriggerCycled;
        public float TriggerResetThreshold;
        public float TriggerFiringThreshold;
    }

    public class LeverActionFirearm : FVRFireArm
    {
        public Transform ReceiverLowerPathForward;
        public Transform ReceiverLowerPathRearward;
    }

    public class HandgunSlide : FVRInteractiveObject
    {
        public float Speed_Forward;
        public float m_curSlideSpeed;
    }

    public class Handgun : FVRFireArm
    {
        public HandgunSlide Slide;
    }

    public class Flaregun : FVRFireArm
    {
        public enum HingeState
        {
            Closed,
            Opening,
            Open,
            Closing
        }
    }

    public class SimpleLauncher : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public bool HasTrigger;
    }

    public class CarlGustafShellInsertEject : FVRInteractiveObject
    {
        public enum ChamberSlideState
        {
            In,
            Middle,
            Out
        }
    }
}
