/*
 * Drives a visible proxy cylinder from the revolver's real cylinder angle about Z: while the
 * revolver's toggled state is on, the proxy turns towards the real angle at RotationRate degrees
 * per second, otherwise it snaps to it.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class SingleActionRevolverSmoothCylinder : MonoBehaviour
    {
        public SingleActionRevolver Revolver;
        public Transform ProxyCylinder;
        public float RotationRate = 360f;
        private float TargetAngle;
        private float curAngle;

        private void Start()
        {
            curAngle = NormalizeAngle(ProxyCylinder.localEulerAngles.z);
        }

        public void Update()
        {
            TargetAngle = NormalizeAngle(Revolver.Cylinder.transform.localEulerAngles.z);
            if (Revolver.m_isStateToggled)
            {
                // MoveTowardsAngle takes the shorter way round; at 360 per second and 90 frames
                // per second the proxy turns at most 4 degrees a frame.
                curAngle = Mathf.MoveTowardsAngle(curAngle, TargetAngle, RotationRate * Time.deltaTime);
                ProxyCylinder.localRotation = Quaternion.Euler(0f, 0f, curAngle);
            }
            else
            {
                curAngle = NormalizeAngle(Revolver.Cylinder.transform.localEulerAngles.z);
                ProxyCylinder.localRotation = Quaternion.Euler(0f, 0f, curAngle);
            }
        }

        private float NormalizeAngle(float angle)
        {
            // Maps any angle into -180 to 180, e.g. 270 becomes Repeat(450, 360) - 180 = -90.
            return Mathf.Repeat(angle + 180f, 360f) - 180f;
        }
    }
}
