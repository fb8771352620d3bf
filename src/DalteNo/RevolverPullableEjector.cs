/*
 * Turns this object into a grabbable ejector rod that slides along the line from ForwardPoint to
 * RearwardPoint and springs back forward when released. Each frame the rod's local z is sorted
 * into Forward, Middle or Rear. Comparing that with the previous frame's value makes each event
 * fire once per arrival. Reaching Rear plays the cylinder-out sound and ejects rounds, and
 * returning to Forward plays the ejector sound. Any mix of Revolver, Galand and SARevolver may be
 * assigned, and each one that is set gets the sounds and ejections.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolverPullableEjector : FVRInteractiveObject {
        [Header("Pullable Ejector")]

        public Revolver Revolver;
        /// <summary>
        /// Each gun reference is optional; IsInteractable checks them in the order Revolver,
        /// SARevolver, Galand, while the sound and eject steps act on every non-null one.
        /// </summary>
        public RevolverFixedCylinder Galand;
        public SingleActionRevolver SARevolver;

        public Transform ForwardPoint;
        public Transform RearwardPoint;

        /// <summary>
        /// Cached in Awake from the end points' local z and compared directly with the rod's own
        /// local z, so the rod and both end points are treated as sharing one parent space.
        /// </summary>
        private float m_boltZ_forward;

        private float m_boltZ_rear;

        /// <summary>
        /// Written by UpdateInteraction while held and by the spring-back in FVRUpdate otherwise,
        /// then read by the position checks.
        /// </summary>
        private float m_currentHandleZ;
        public EjectorPos CurPos;
        /// <summary>
        /// Previous frame's CurPos; the arrival checks compare the two so a sound or ejection fires
        /// on the first frame at an end, not on every frame spent there.
        /// </summary>
        public EjectorPos LastPos;

        /// <summary>
        /// When true, the Rear arrival ejects only spent chambers of Revolver and Galand; when
        /// false it ejects all their chambers. SARevolver always gets EjectPrevCylinder either way.
        /// </summary>
        public bool EjectsOnlyFiredCasings = false;

        /// <summary>
        /// Return speed in local units per second; at 1.0 a rod pulled 0.05 back travels home in
        /// 0.05 s.
        /// </summary>
        public float ForwardSpeed = 1.0f;

        /// <summary>
        /// The first assigned gun decides: a swing-out Revolver only while its arm is unlocked, a
        /// SARevolver only while m_isStateToggled, and a Galand (or no gun at all) always.
        /// </summary>
        public override bool IsInteractable()
        {
            if(Revolver != null)
            {
                return !Revolver.isCylinderArmLocked;
            }
            else if(SARevolver != null)
            {
                return SARevolver.m_isStateToggled;
            }
            else if(Galand != null)
            {
                return true;
            }
            return true;
        }

        public override void Awake()
        {
            base.Awake();
            this.m_boltZ_forward = this.ForwardPoint.localPosition.z;
            this.m_boltZ_rear = this.RearwardPoint.localPosition.z;

            this.m_currentHandleZ = base.transform.localPosition.z;
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Projects the hand onto the segment between the two points so the rod cannot leave
            // its track, then stores the new local z for FVRUpdate.
            Vector3 closestValidPoint = base.GetClosestValidPoint(this.ForwardPoint.position, this.RearwardPoint.position, this.m_hand.Input.Pos);
            base.transform.position = closestValidPoint;
            this.m_currentHandleZ = base.transform.localPosition.z;
            float pullAmount = Mathf.InverseLerp(this.m_boltZ_forward, this.m_boltZ_rear, this.m_currentHandleZ);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            // The 0.001 deadband stops the spring-back once the rod is essentially home.
            if (!base.IsHeld && Mathf.Abs(this.m_currentHandleZ - this.m_boltZ_forward) > 0.001f)
            {
                this.m_currentHandleZ = Mathf.MoveTowards(this.m_currentHandleZ, this.m_boltZ_forward, Time.deltaTime * ForwardSpeed);
                base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, this.m_currentHandleZ);
            }

            // The 0.005 band is wider than the 0.001 spring-back deadband, so a rod that has
            // finished returning always counts as Forward.
            if (Mathf.Abs(this.m_currentHandleZ - this.m_boltZ_forward) < 0.005f)
            {
                CurPos = EjectorPos.Forward;
            }
            else if (Mathf.Abs(this.m_currentHandleZ - this.m_boltZ_rear) < 0.005f)
            {
                CurPos = EjectorPos.Rear;
            }
            else
            {
                CurPos = EjectorPos.Middle;
            }

            // Arrival at Forward from Middle or Rear only plays the ejector click; no rounds move
            // on the return stroke.
            if((CurPos == EjectorPos.Forward) && (LastPos != EjectorPos.Forward))
            {
                if(Revolver != null)
                {
                    Revolver.PlayAudioEvent(FirearmAudioEventType.RevolverEjector, 1.0f);
                }
                if (Galand != null)
                {
                    Galand.PlayAudioEvent(FirearmAudioEventType.RevolverEjector, 1.0f);
                }
                if (SARevolver != null)
                {
                    SARevolver.PlayAudioEvent(FirearmAudioEventType.RevolverEjector, 1.0f);
                }

            }
            else if(CurPos == EjectorPos.Rear && LastPos != EjectorPos.Rear)
            {
                // Gates the Eject sound; the full-eject branch sets it without checking whether
                // any chamber held a round.
                bool hasFiredCasings = false;
                if (Revolver != null)
                {
                    Revolver.PlayAudioEvent(FirearmAudioEventType.RevolverOut, 1.0f);
                }
                if (Galand != null)
                {
                    Galand.PlayAudioEvent(FirearmAudioEventType.RevolverOut, 1.0f);
                }
                if (SARevolver != null)
                {
                    SARevolver.PlayAudioEvent(FirearmAudioEventType.RevolverOut, 1.0f);
                    // Single-action guns are emptied through their own method, independent of
                    // EjectsOnlyFiredCasings.
                    SARevolver.EjectPrevCylinder();
                }

                if (!(EjectsOnlyFiredCasings))
                {
                    if(Revolver != null)
                    {
                        Revolver.EjectChambers();
                    }
                    if (Galand != null)
                    {
                        Galand.EjectChambers();
                    }

                    hasFiredCasings = true;
                }

                if (EjectsOnlyFiredCasings)
                {
                    if (Revolver != null)
                    {
                        // Loaded chambers that are not spent stay in place, which lets a partly
                        // fired cylinder be topped up.
                        foreach (FVRFireArmChamber c in Revolver.Chambers)
                        {
                            if (c.IsSpent)
                            {
                                // AngInvert picks the chamber axis direction: the round is placed
                                // one CartridgeLength out along that direction and sent along it
                                // with a random tumble.
                                if (Revolver.AngInvert)
                                {
                                    c.EjectRound(c.transform.position + c.transform.forward * Revolver.Cylinder.CartridgeLength, c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                                }
                                else
                                {
                                    c.EjectRound(c.transform.position + -c.transform.forward * Revolver.Cylinder.CartridgeLength, -c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                                }

                                hasFiredCasings = true;
                            }
                        }
                    }
                    if (Galand != null)
                    {
                        foreach (FVRFireArmChamber c in Galand.Chambers)
                        {
                            if (c.IsSpent)
                            {
                                if (Galand.AngInvert)
                                {
                                    c.EjectRound(c.transform.position + c.transform.forward * Galand.Cylinder.CartridgeLength, c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                                }
                                else
                                {
                                    c.EjectRound(c.transform.position + -c.transform.forward * Galand.Cylinder.CartridgeLength, -c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                                }

                                hasFiredCasings = true;
                            }
                        }
                    }
                }

                if (hasFiredCasings)
                {
                    if (Revolver != null)
                    {
                        Revolver.PlayAudioEvent(FirearmAudioEventType.Eject, 1.0f);
                    }
                    if (Galand != null)
                    {
                        Galand.PlayAudioEvent(FirearmAudioEventType.Eject, 1.0f);
                    }
                }
            }


            // Updated last so the next frame's arrival checks see this frame's position.
            LastPos = CurPos;
        }

        /// <summary>
        /// Forward and Rear mean within 0.005 of the matching end point; Middle is anything in
        /// between.
        /// </summary>
        public enum EjectorPos
        {
            Forward,
            Middle,
            Rear,
        }
    }
}
