/*
 * A latch turned by hand around BaseZeroDir.up between RotMin and RotMax, reporting Open, Closed
 * or Middle from its angle. UpdateInteraction turns the hand position into a clamped signed angle.
 * FVRUpdate rotates toward that angle, writes local Y, updates LState and plays open or close
 * sounds. EndInteraction snaps to the nearer limit. The rifle reads LState to allow chamber access
 * or firing. IsInteractable can depend on another latch and on the shell slider.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class GR8TailLatch : FVRInteractiveObject
    {
        public GR8RecoillessRifle CG;
        public Transform BaseZeroDir;

        public CGLatchType LType;
        public CGLatchState LState;
        public float RotMin;
        public float RotMax;
        /// <summary>
        /// Chooses which rotation limit counts as Open; the other limit counts as Closed.
        /// </summary>
        public bool IsMinOpen;

        public AudioEvent AudEvent_Open;
        public AudioEvent AudEvent_Close;

        private float m_curRot;
        private float m_tarRot;

        /// <summary>
        /// Read only when DisablesUseWhenNotInGivenState is true; this latch is usable only while
        /// that latch is in RequiredState.
        /// </summary>
        public GR8TailLatch RestrictingLatch;
        public bool DisablesUseWhenNotInGivenState = true;
        public CGLatchState RequiredState = CGLatchState.Open;
        public bool DoesPartialChamberingBlock = false;

        public enum CGLatchState
        {
            Closed,
            Middle,
            Open
        }

        public enum CGLatchType
        {
            Main,
            Lock
        }

        public bool IsOpen()
        {
            return LState == CGLatchState.Open;
        }

        public override bool IsInteractable()
        {
            // With DoesPartialChamberingBlock, a full chamber must be slid fully In before this
            // latch can be used. An empty chamber never blocks.
            return (!DoesPartialChamberingBlock || !CG.Chamber.IsFull || CG.ShellInsertEject.CSState == GR8ShellInsertEject.ChamberSlideState.In) && (!DisablesUseWhenNotInGivenState || RestrictingLatch.LState == RequiredState) && base.IsInteractable();
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            Vector3 vec = hand.Input.Pos - this.transform.position;
            // Flattening onto the rotation plane means the hand's height along the axis does not
            // change the angle.
            vec = Vector3.ProjectOnPlane(vec, BaseZeroDir.up);

            float angle = GetSignedAngle(vec, BaseZeroDir.forward, BaseZeroDir.up);
            angle = Mathf.Clamp(angle, RotMin, RotMax);
            m_tarRot = angle;
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);

            float dis_toRotMin = Mathf.Abs(m_curRot - RotMin);
            float dis_toRotMax = Mathf.Abs(m_curRot - RotMax);

            // On release the latch snaps to the nearer limit; an exact tie goes to RotMax.
            if (dis_toRotMin < dis_toRotMax)
            {
                m_tarRot = RotMin;
            }
            else
            {
                m_tarRot = RotMax;
            }
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (Mathf.Abs(m_curRot - m_tarRot) > 0.001f)
            {
                // At 900 degrees per second, a 90-degree swing takes 0.1 s.
                m_curRot = Mathf.MoveTowards(m_curRot, m_tarRot, Time.deltaTime * 900.0f);
                // Only local Y is driven; X and Z are forced to zero.
                this.transform.localEulerAngles = new Vector3(0, m_curRot, 0);

                float dis_toRotMin = Mathf.Abs(m_curRot - RotMin);
                float dis_toRotMax = Mathf.Abs(m_curRot - RotMax);
                CGLatchState prevState = LState;

                // A limit counts within 1 degree. With RotMin 0, RotMax 90 and IsMinOpen false:
                // 0.5 gives Closed, 89.5 gives Open, 45 gives Middle.
                if (dis_toRotMin < 1f)
                {
                    if (IsMinOpen)
                    {
                        LState = CGLatchState.Open;
                    }
                    else
                    {
                        LState = CGLatchState.Closed;
                    }
                }
                else if (dis_toRotMax < 1f)
                {
                    if (IsMinOpen)
                    {
                        LState = CGLatchState.Closed;
                    }
                    else
                    {
                        LState = CGLatchState.Open;
                    }
                }
                else
                {
                    LState = CGLatchState.Middle;
                }

                // Sounds play only when a state is entered, not on every frame spent in it.
                if (LState == CGLatchState.Closed && prevState != CGLatchState.Closed)
                {
                    CG.PlayAudioAsHandling(AudEvent_Close, transform.position);
                }
                else if (LState == CGLatchState.Open && prevState != CGLatchState.Open)
                {
                    CG.PlayAudioAsHandling(AudEvent_Open, transform.position);
                }
            }
        }

        /// <summary>
        /// Returns the 0–180 angle between from (projected on the plane) and to. The sign is
        /// positive when from lies on the axis×to side. Example: from +X, to +Z, axis +Y gives
        /// axis×to = +X, so the result is +90. Mathf.Sign of zero is 1, so an exactly aligned or
        /// opposite from gives a positive result.
        /// </summary>
        public float GetSignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            from = Vector3.ProjectOnPlane(from, axis).normalized;
            Vector3 rhs = Vector3.Cross(axis, to);
            float sign = Mathf.Sign(Vector3.Dot(from, rhs));
            float angle = Vector3.Angle(from, to);
            return angle * sign;
        }
    }
}
