/*
 * Lets the off hand slap a held revolver's open swing-out cylinder shut. A slap counts when the
 * off hand is within SlapDistance of SlapPoint and moving faster than Magnitude in roughly
 * SlapPoint's forward direction. After that the arm is swung back to zero at 720 degrees per
 * second until it snaps closed.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolverSlapCylinderToClose : MonoBehaviour
    {
        public Revolver Gun;
        public Transform SlapPoint;
        public float SlapDistance;

        /// <summary>
        /// Latched true by a valid slap and cleared only once the arm reaches zero, so further
        /// slaps during the swing are ignored.
        /// </summary>
        private bool IsClosing;

        public float Magnitude = 2.0f;

        private void Update()
        {
            if(!Gun.isCylinderArmLocked && Gun.IsHeld && !IsClosing)
            {
                FVRViveHand otherHand = Gun.m_hand.OtherHand;

                float dist = Vector3.Distance(SlapPoint.position, otherHand.Input.Pos);
                // A dot of 0.3 with the normalized velocity accepts motions within about 72.5
                // degrees of SlapPoint's forward axis.
                float dot = Vector3.Dot(SlapPoint.forward, otherHand.Input.VelLinearWorld.normalized);
                if(dist < SlapDistance && dot > 0.3f)
                {
                    float mag = otherHand.Input.VelLinearWorld.magnitude;

                    if (mag > Magnitude)
                    {
                        IsClosing = true;
                    }
                }
            }

            if (IsClosing)
            {
                // At 720 degrees per second an arm open 90 degrees closes in 0.125 s, independent
                // of frame rate.
                Gun.CylinderArmRot = Mathf.MoveTowards(Gun.CylinderArmRot, 0, Time.deltaTime * 720.0f);
                Gun.CylinderArm.localEulerAngles = new Vector3(0f, 0f, Gun.CylinderArmRot);

                // Within 0.1 degrees the rotation is snapped exactly to zero and the latch
                // released.
                if(Mathf.Abs(Gun.CylinderArmRot) <= 0.1f)
                {
                    Gun.CylinderArmRot = 0;
                    IsClosing = false;
                    Gun.CylinderArm.localEulerAngles = Vector3.zero;
                }
            }
        }
    }
}
