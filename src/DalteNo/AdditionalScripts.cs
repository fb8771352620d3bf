/*
 * Three MonoBehaviour components drive extra shotgun mechanics through the public state of FistVR
 * gun objects. The fire selector switches a multi-barrel gun between firing all barrels and its
 * default mode when it is interacted with. The magazine switcher points a tube-fed gun at one of
 * two magazines every frame. The mode switch flips a tube-fed gun between pump and automatic based
 * on chamber, bolt and magazine state.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TubeFedMultiBarrelShotgunFireSelector : FVRInteractiveObject
    {
        public TubeFedMultiBarrelShotgun Gun;
        public Transform Selector;
        public float XRotEnabled;

        /// <summary>
        /// Each interaction toggles FireAllBarrels, plays the selector sound and rotates the
        /// selector on X to match the new state.
        /// </summary>
        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);
            Gun.FireAllBarrels = !Gun.FireAllBarrels;
            Gun.PlayAudioEvent(FirearmAudioEventType.FireSelector, 1f);
            if (Gun.FireAllBarrels)
            {
                Gun.SetAnimatedComponent(Selector, XRotEnabled, FVRPhysicalObject.InterpStyle.Rotation, FVRPhysicalObject.Axis.X);
            }
            else
            {
                // Zero rotation on X is the position shown when FireAllBarrels is off.
                Gun.SetAnimatedComponent(Selector, 0.0f, FVRPhysicalObject.InterpStyle.Rotation, FVRPhysicalObject.Axis.X);
            }
        }
    }

    public class TubeFedShotgunAutoMagSwitcher2 : MonoBehaviour
    {
        public TubeFedShotgun Gun;
        public Transform Switch;
        public Vector2 RotLeftRight;
        public FVRFireArmMagazine MagL;
        public Transform LowerPathForwardL;
        public Transform LowerPathRearwardL;

        public FVRFireArmMagazine MagR;
        public Transform LowerPathForwardR;
        public Transform LowerPathRearwardR;

        /// <summary>
        /// Right is chosen while the left tube is full, the right is empty and the gun's holder has
        /// a round in the other hand, so that round goes into the right tube. Right also stays
        /// chosen while it holds any round; otherwise left is used. The null check on m_hand must
        /// come before OtherHand is read.
        /// </summary>
        public void Update()
        {
            if(MagL.m_numRounds == MagL.m_capacity && !MagR.HasARound() && Gun.m_hand != null && Gun.m_hand.OtherHand.CurrentInteractable is FVRFireArmRound)
            {
                SetMagRight();
            }
            else if(MagR.HasARound())
            {
                SetMagRight();
            }
            else
            {
                SetMagLeft();
            }
        }

        /// <summary>
        /// Gun.Magazine and both lower-path round positions are swapped together so rounds feed
        /// from and animate along the chosen tube.
        /// </summary>
        public void SetMagLeft()
        {
            Gun.Magazine = MagL;
            Gun.RoundPos_LowerPath_Forward = LowerPathForwardL;
            Gun.RoundPos_LowerPath_Rearward = LowerPathRearwardL;
            // RotLeftRight.x is the Z angle for the left tube and RotLeftRight.y the angle for the
            // right.
            Gun.SetAnimatedComponent(Switch, RotLeftRight.x, FVRPhysicalObject.InterpStyle.Rotation, FVRPhysicalObject.Axis.Z);
        }

        public void SetMagRight()
        {
            Gun.Magazine = MagR;
            Gun.RoundPos_LowerPath_Forward = LowerPathForwardR;
            Gun.RoundPos_LowerPath_Rearward = LowerPathRearwardR;
            Gun.SetAnimatedComponent(Switch, RotLeftRight.y, FVRPhysicalObject.InterpStyle.Rotation, FVRPhysicalObject.Axis.Z);
        }
    }

    public class TubeFedShotgunAutoModeSwitch : MonoBehaviour
    {
        public TubeFedShotgun Gun;

        public bool IsMagFed = false;

        /// <summary>
        /// A gun set to Automatic when it starts is put into pump mode.
        /// </summary>
        private void Start()
        {
            if (Gun.Mode == TubeFedShotgun.ShotgunMode.Automatic)
            {
                ModeSwap();
            }
        }

        /// <summary>
        /// With the bolt forward, a full chamber moves pump mode to automatic, and an empty chamber
        /// moves automatic back to pump. When IsMagFed is set, that move back also needs the
        /// magazine to be missing or empty.
        /// </summary>
        private void Update()
        {
            if (!IsMagFed)
            {
                if (Gun.Mode == TubeFedShotgun.ShotgunMode.Automatic && !Gun.Chamber.IsFull && Gun.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward)
                {
                    ModeSwap();
                }

                if(Gun.Mode == TubeFedShotgun.ShotgunMode.PumpMode && Gun.Chamber.IsFull && Gun.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward)
                {
                    ModeSwap();
                }
            }
            else
            {
                if(Gun.Mode == TubeFedShotgun.ShotgunMode.Automatic && Gun.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward && !Gun.Chamber.IsFull)
                {
                    if(Gun.Magazine == null || (Gun.Magazine != null && !Gun.Magazine.HasARound()))
                    {
                        ModeSwap();
                    }
                }

                if (Gun.Mode == TubeFedShotgun.ShotgunMode.PumpMode && Gun.Chamber.IsFull && Gun.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward)
                {
                    ModeSwap();
                }
            }
        }

        /// <summary>
        /// Automatic locks the pump handle and pump mode unlocks it, on guns that have one.
        /// </summary>
        private void ModeSwap()
        {
            if(Gun.Mode == TubeFedShotgun.ShotgunMode.PumpMode)
            {
                Gun.Mode = TubeFedShotgun.ShotgunMode.Automatic;
                if (Gun.HasHandle)
                {
                    Gun.Handle.LockHandle();
                }
            }
            else
            {
                Gun.Mode = TubeFedShotgun.ShotgunMode.PumpMode;
                if (Gun.HasHandle)
                {
                    Gun.Handle.UnlockHandle();
                }
            }
        }
    }
}
