/*
 * Drives a hand-pulled ejector rod for the Becker shotgun that slides between two points and
 * springs back forward when let go. Each FVRUpdate sorts the rod's local z into Forward, Rear or
 * Middle and compares it with last frame's position. It acts only on arrival at an end: reaching
 * the front plays a handle sound, and reaching the rear ejects any round in the shotgun's
 * ExposedChamber and plays handle sounds.
 */
using FistVR;
using DalteNo;
using UnityEngine;

public class BeckerShotgunEjectorRod : FVRInteractiveObject
{
    [Header("Becker Rod Params")]

    public BeckerShotgun Becker;

    public Transform ForwardPoint;
    public Transform RearwardPoint;

    /// <summary>
    /// These hold the local z of both end points and of the rod, cached so that movement happens on
    /// one axis.
    /// </summary>
    private float m_boltZ_forward;
    private float m_boltZ_rear;
    private float m_currentHandleZ;

    public float ForwardSpeed = 1f;

    public EjectorPos CurPos;
    public EjectorPos LastPos;

    public enum EjectorPos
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
    }


    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        // While held, the rod is placed at the point on the ForwardPoint–RearwardPoint segment
        // closest to the hand, and its local z is recorded for FVRUpdate.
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

        // When released, the rod creeps back toward the front at ForwardSpeed local units per
        // second; at speed 1, a rod 0.1 units back returns in 0.1 s.
        if ((!base.IsHeld) && (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) > 0.001f))
        {
            m_currentHandleZ = Mathf.MoveTowards(m_currentHandleZ, this.m_boltZ_forward, Time.deltaTime * ForwardSpeed);
            this.transform.localPosition = new Vector3(transform.localPosition.x, this.transform.localPosition.y, this.m_currentHandleZ);
        }


        // Within 0.005 of an end, the rod counts as at that end; anything between is Middle.
        if (Mathf.Abs(m_currentHandleZ - m_boltZ_forward) < 0.005f)
        {
            CurPos = EjectorPos.Forward;
        }
        else if (Mathf.Abs(m_currentHandleZ - m_boltZ_rear) < 0.005f)
        {
            CurPos = EjectorPos.Rear;
        }
        else CurPos = EjectorPos.Middle;




        // Comparing with LastPos makes each sound and ejection happen once per arrival, not on
        // every frame the rod rests at an end.
        if (CurPos == EjectorPos.Forward && LastPos != EjectorPos.Forward)
        {
            if (Becker != null)
            {
                Becker.PlayAudioEvent(FirearmAudioEventType.HandleForward, 1f);
            }
        }
        else if (CurPos == EjectorPos.Rear && LastPos != EjectorPos.Rear)
        {
            if (Becker.ExposedChamber.IsFull)
            {
                Becker.ExposedChamber.EjectRound(Becker.EjectionPosition.position,
                   this.transform.right * Becker.EjectionVelocity.x +  this.transform.up *  Becker.EjectionVelocity.y +  this.transform.forward * Becker.EjectionVelocity.z,
                    this.transform.right * Becker.EjectionSpin.x +  this.transform.up * Becker.EjectionSpin.y +  this.transform.forward * Becker.EjectionSpin.z,Becker.EjectionPosition.position, 
                    Becker.EjectionPosition.rotation, false);

                Becker.PlayAudioEvent(FirearmAudioEventType.BipodOpen, 1f);
            }

            Becker.PlayAudioEvent(FirearmAudioEventType.HandleBack, 1f);

        }

        LastPos = CurPos;
    }

}
