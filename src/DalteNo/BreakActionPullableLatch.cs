/*
 * Adds a sliding latch handle to a break-action weapon that works in one of two ways. As a
 * cartridge ejector, pulling it to the rear while the weapon is unlatched pops the round out of
 * the first barrel's chamber. Otherwise it acts as the opening latch: whenever the handle is away
 * from the front, the weapon is told it is externally unlatched. In both modes the handle follows
 * the hand between two points, returns forward when let go and plays sounds at either end. An
 * optional part tilts toward the side the hand grips from.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BreakActionPullableLatch : FVRInteractiveObject
    {

        public BreakActionWeapon Weapon;

        public Transform Point_Fore;
        public Transform Point_Rear;

        private float m_boltZ_forward;
        private float m_boltZ_rear;
        private float m_currentHandleZ;

        public BreakActionManualEjector.BoltHandlePos CurPos;
        public BreakActionManualEjector.BoltHandlePos LastPos;

        [Header("Rotating Bit")]
        public bool HasRotatingPart;
        public Transform RotatingPart;
        public Vector3 RotatingPartNeutralEulers;
        public Vector3 RotatingPartLeftEulers;
        public Vector3 RotatingPartRightEulers;

        [Header("ChargingHandle")]
        public bool EjectsOnOpen = true;
        public bool HasLatchButton = true;
        public bool IsCartridgeEjector = true;
        public float ForwardSpeed = 1f;

        public enum BoltHandlePos
        {
            Forward,
            Middle,
            Rear
        }




        public override void Awake()
        {
            base.Awake();
            m_boltZ_forward = Point_Fore.localPosition.z;
            m_boltZ_rear = Point_Rear.localPosition.z;

            m_currentHandleZ = this.transform.localPosition.z;
            // The weapon's eject-on-open and latch-button settings are pushed from this component
            // once, at startup.
            Weapon.SetEjectOnOpen(EjectsOnOpen);
            Weapon.SetHasLatchButton(HasLatchButton);


        }


        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            base.transform.position = base.GetClosestValidPoint(Point_Fore.position, Point_Rear.position, m_hand.Input.Pos);

            m_currentHandleZ = base.transform.localPosition.z;

            float t = Mathf.InverseLerp(m_boltZ_forward, m_boltZ_rear, m_currentHandleZ);

            if (HasRotatingPart)
            {
                // A positive dot product means the latch lies to the right of the palm along the
                // latch's own right axis, so the left pose is used; otherwise the right pose is
                // used.
                Vector3 palmToLatch = (base.transform.position - m_hand.PalmTransform.position).normalized;
                if (Vector3.Dot(palmToLatch, base.transform.right) > 0f)
                {
                    RotatingPart.localEulerAngles = RotatingPartLeftEulers;
                }
                else
                {
                    RotatingPart.localEulerAngles = RotatingPartRightEulers;
                }
            }
        }


        public override void EndInteraction(FVRViveHand hand)
        {
            if (HasRotatingPart)
            {
                // Letting go returns the tilting part to its neutral pose.
                RotatingPart.localEulerAngles = RotatingPartNeutralEulers;
            }
            base.EndInteraction(hand);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();


            // When released, the handle moves back to the front at ForwardSpeed local units per
            // second.
            if ((!base.IsHeld) && (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) > 0.001f))
            {
                m_currentHandleZ = Mathf.MoveTowards(m_currentHandleZ, this.m_boltZ_forward, Time.deltaTime * ForwardSpeed);
                this.transform.localPosition = new Vector3(transform.localPosition.x, this.transform.localPosition.y, this.m_currentHandleZ);
            }


            // Within 0.005 of an end, the handle counts as at that end; otherwise it is Middle.
            if (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) < 0.005f)
            {
                CurPos = BreakActionManualEjector.BoltHandlePos.Forward;
            }
            else if (Mathf.Abs(m_currentHandleZ - m_boltZ_rear) < 0.005f)
            {
                CurPos = BreakActionManualEjector.BoltHandlePos.Rear;
            }
            else CurPos = BreakActionManualEjector.BoltHandlePos.Middle;



            // Comparing with LastPos plays each end sound once per arrival.
            if (CurPos == BreakActionManualEjector.BoltHandlePos.Forward && LastPos != BreakActionManualEjector.BoltHandlePos.Forward)
            {


                if (IsCartridgeEjector && Weapon != null)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1f);
                }
                if (!IsCartridgeEjector && Weapon != null)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleForwardEmpty, 1f);
                }
            }
            else if (CurPos == BreakActionManualEjector.BoltHandlePos.Rear && LastPos != BreakActionManualEjector.BoltHandlePos.Rear)
            {

                if (IsCartridgeEjector && Weapon != null)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleBack, 1f);
                }
                if (!IsCartridgeEjector && Weapon != null)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.BipodClosed, 1f);
                }

                // The round pops out only while the weapon is not latched, so pulling the ejector
                // on a closed gun leaves the round in place.
                if (IsCartridgeEjector && !Weapon.IsLatched)
                {
                    Weapon.PopOutRound(Weapon.Barrels[0].Chamber);

                }
            }

            // This is set on every frame, so the weapon stays unlatched for as long as the handle
            // is held off the front.
            if (!IsCartridgeEjector)
            {
                if (CurPos == BreakActionManualEjector.BoltHandlePos.Forward)
                {
                    Weapon.SetIsExternallyUnlatched(false);
                }
                else
                {
                    Weapon.SetIsExternallyUnlatched(true);
                }
            }




            LastPos = CurPos;
        }

    }
}
