/*
 * Lets a hand slide the chambered shell along Z between ChamberPoint_Back (Out) and
 * ChamberPoint_Forward (In). This works only while the chamber is full and the tail latch is open.
 * UpdateInteraction sets a target Z from the hand. FVRUpdate moves the chamber toward that target,
 * classifies In/Middle/Out and reacts on each transition: sounds, ejecting a round, or releasing
 * the grip. EndInteraction snaps the target to an end when the shell is released close to it.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class GR8ShellInsertEject : FVRInteractiveObject
    {
        public GR8RecoillessRifle CG;
        public AudioEvent AudEvent_ShellInStart;
        public AudioEvent AudEvent_ShellIn;
        public AudioEvent AudEvent_ShellOutStart;
        public AudioEvent AudEvent_ShellOut;
        public Transform ChamberPoint_Back;
        public Transform ChamberPoint_Forward;
        public Collider Col;
        public float ZThreshold = 0.02f;

        private float m_curZ;
        private float m_tarZ;
        private float m_timeHeld;

        /// <summary>
        /// Starts Out, matching Awake, which places the current Z at the back point.
        /// </summary>
        public ChamberSlideState CSState = ChamberSlideState.Out;
        public enum ChamberSlideState : int
        {
            In,
            Middle,
            Out
        };

        public override void Awake()
        {
            base.Awake();
            m_curZ = ChamberPoint_Back.localPosition.z;
            // Target equals current Z, so FVRUpdate leaves the chamber transform alone until a
            // hand moves it.
            m_tarZ = m_curZ;
        }

        public override bool IsInteractable()
        {
            return CG.Chamber.IsFull && CG.TailLatch.LState == GR8TailLatch.CGLatchState.Open;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            Vector3 localHandPos = CG.transform.InverseTransformPoint(hand.Input.Pos);
            // The hand position is turned into the rifle's local space and clamped between the
            // back and forward point Z values.
            m_tarZ = Mathf.Clamp(localHandPos.z, ChamberPoint_Back.localPosition.z, ChamberPoint_Forward.localPosition.z);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);

            float dis_toZBack = Mathf.Abs(m_curZ - ChamberPoint_Back.localPosition.z);
            float dis_toZForward = Mathf.Abs(m_curZ - ChamberPoint_Forward.localPosition.z);

            // With ZThreshold 0.02, a release within 0.04 of the back sets the target to the back
            // point. Farther from both ends, the target stays where the hand left it, so the shell
            // can rest in the middle.
            if (dis_toZBack < ZThreshold * 2)
            {
                m_tarZ = ChamberPoint_Back.localPosition.z;
            }
            else if (dis_toZForward < ZThreshold * 2)
            {
                m_tarZ = ChamberPoint_Forward.localPosition.z;
            }
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);

            m_timeHeld = 0;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            // Grows every frame, held or not; BeginInteraction zeroes it, so it measures time
            // since the last grab.
            m_timeHeld += Time.deltaTime;

            if (Mathf.Abs(m_curZ - m_tarZ) > 0.001f)
            {
                // The slide moves at 1 unit per second, so 0.3 of travel takes 0.3 s.
                m_curZ = Mathf.MoveTowards(m_curZ, m_tarZ, Time.deltaTime * 1.0f);
                CG.Chamber.transform.localPosition = new Vector3(CG.Chamber.transform.localPosition.x, CG.Chamber.transform.localPosition.y, m_curZ);

                //BACK->FORWARD=IN
                float dis_toZBack = Mathf.Abs(m_curZ - ChamberPoint_Back.localPosition.z);
                float dis_toZForward = Mathf.Abs(m_curZ - ChamberPoint_Forward.localPosition.z);
                ChamberSlideState prevState = CSState;

                // Back is tested before forward, so a point within ZThreshold of both ends counts
                // as Out.
                if (dis_toZBack < ZThreshold)
                {
                    CSState = ChamberSlideState.Out;
                }
                else if (dis_toZForward < ZThreshold)
                {
                    CSState = ChamberSlideState.In;
                }
                else
                {
                    CSState = ChamberSlideState.Middle;
                }

                if (CSState == ChamberSlideState.Out && prevState != ChamberSlideState.Out)
                {
                    CG.PlayAudioAsHandling(AudEvent_ShellOut, transform.position);
                    // A round is ejected only when more than 0.2 s have passed since the grab. A
                    // faster Out transition only plays the sound.
                    if (m_timeHeld > 0.2f)
                    {
                        FVRFireArmRound round = CG.Chamber.EjectRound(ChamberPoint_Back.transform.position, ChamberPoint_Back.forward * 0.1f, Vector3.zero, false);
                        // When the slider is still held, the ejected round is moved into the same
                        // hand and grabbed.
                        if (this.IsHeld)
                        {
                            FVRViveHand h = this.m_hand;
                            h.ForceSetInteractable(round);
                            round.BeginInteraction(h);
                        }
                        CG.FixCOM();
                    }
                }
                else if (CSState == ChamberSlideState.In && prevState != ChamberSlideState.In)
                {
                    CG.PlayAudioAsHandling(AudEvent_ShellIn, transform.position);
                    // Reaching In plays the seat sound, then forces the hand to let go.
                    ForceBreakInteraction();
                    CG.FixCOM();
                }
                else if (CSState == ChamberSlideState.Middle && prevState == ChamberSlideState.In)
                {
                    CG.PlayAudioAsHandling(AudEvent_ShellOutStart, transform.position);
                }
                else if (CSState == ChamberSlideState.Middle && prevState == ChamberSlideState.Out)
                {
                    CG.PlayAudioAsHandling(AudEvent_ShellInStart, transform.position);
                }
            }
        }
    }
}
