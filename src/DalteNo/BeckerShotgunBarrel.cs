/*
 * Drives the Becker shotgun's sliding barrel, which the hand pulls along the line between two
 * points. Reaching the rear locks it there by zeroing its return speed and blocking grabs. The
 * shotgun's trigger calls ReleaseBarrel, which restores the speed and marks the barrel as sliding
 * forward. When the unheld barrel returns to the front while marked, FVRUpdate calls the shotgun's
 * Fire. A successful shot calls RecockBarrel to snap the barrel straight back to the locked rear
 * position.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BeckerShotgunBarrel : FVRInteractiveObject
    {
        [Header("Becker Barrel Params")]

        public BeckerShotgun Becker;

        public Transform ForwardPoint;
        public Transform RearwardPoint;

        private float m_boltZ_forward;
        private float m_boltZ_rear;
        private float m_currentHandleZ;

        public float ForwardSpeed = 1f;
        /// <summary>
        /// This keeps the configured return speed, so ReleaseBarrel can restore it after locking
        /// sets ForwardSpeed to 0.
        /// </summary>
        private float OGForwardSpeed;

        public BarrelPos CurPos;
        public BarrelPos LastPos;
        public bool IsLocked = false;

        /// <summary>
        /// Only ReleaseBarrel sets this flag, so only a trigger release makes the next arrival at
        /// the front fire the gun; pushing the barrel forward by hand does not.
        /// </summary>
        public bool IsSlidingForward = false;

        public enum BarrelPos
        {
            Forward,
            Middle,
            Rear
        }



        public override void Awake()
        {
            base.Awake();
            m_boltZ_forward = ForwardPoint.localPosition.z;
            m_boltZ_rear = RearwardPoint.localPosition.z;

            m_currentHandleZ = this.transform.localPosition.z;

            OGForwardSpeed = ForwardSpeed;
        }


        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            base.transform.position = base.GetClosestValidPoint(ForwardPoint.position, RearwardPoint.position, m_hand.Input.Pos);

            m_currentHandleZ = base.transform.localPosition.z;
        }


        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            // ForwardSpeed is 0 while locked, so this does not move a locked barrel.
            if ((!base.IsHeld) && (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) > 0.001f))
            {
                m_currentHandleZ = Mathf.MoveTowards(m_currentHandleZ, this.m_boltZ_forward, Time.deltaTime * ForwardSpeed);
                this.transform.localPosition = new Vector3(transform.localPosition.x, this.transform.localPosition.y, this.m_currentHandleZ);
            }


            if (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) < 0.005f)
            {
                CurPos = BarrelPos.Forward;
            }
            else if (Mathf.Abs(m_currentHandleZ - m_boltZ_rear) < 0.005f)
            {
                CurPos = BarrelPos.Rear;
            }
            else CurPos = BarrelPos.Middle;



            if (CurPos == BarrelPos.Forward && LastPos != BarrelPos.Forward)
            {
                if (Becker != null)
                {
                    Becker.PlayAudioEvent(FirearmAudioEventType.BoltSlideForward, 1f);
                    // The flag is cleared before Fire, so one release gives one shot.
                    if (IsSlidingForward)
                    {
                        IsSlidingForward = false;
                        Becker.Fire();

                    }

                }
            }
            else if (CurPos == BarrelPos.Rear && LastPos != BarrelPos.Rear)
            {
               
                Becker.PlayAudioEvent(FirearmAudioEventType.BoltSlideBackHeld, 1f);
                // Zero speed holds the barrel at the rear against the return movement until it is
                // released.
                ForwardSpeed = 0f;
                IsLocked = true;

            }

            LastPos = CurPos;
        }



        public void ReleaseBarrel()
        {
            if (IsLocked)
            {
                IsLocked = false;
                IsSlidingForward = true;
                ForwardSpeed = OGForwardSpeed;
            }


        }

        public void RecockBarrel()
        {
            
            // Snapping to the rear and setting both CurPos and LastPos to Rear means the next
            // FVRUpdate sees no new arrival, so the lock sound is not played twice.
            m_currentHandleZ = m_boltZ_rear; 
            this.transform.localPosition = new Vector3(transform.localPosition.x, this.transform.localPosition.y, this.m_currentHandleZ);
            CurPos = BarrelPos.Rear;
            LastPos = BarrelPos.Rear;
            IsLocked = true;
            ForwardSpeed = 0f;
            IsSlidingForward = false;

            if (Becker != null)
            {
                Becker.PlayAudioEvent(FirearmAudioEventType.BoltSlideBackHeld, 1f);
            }
            Becker.UnwindCylinder();
        }



        public override bool IsInteractable()
        {
            // A locked barrel cannot be grabbed; only the trigger frees it.
            return !IsLocked;
        }




    }
}
