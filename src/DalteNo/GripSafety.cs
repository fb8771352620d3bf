/*
 * Each frame snaps Safety to SafetyHeld while Object is held and to SafetyUnheld otherwise, with
 * no blending; IsRotation decides whether the vector is applied as local Euler angles or as local
 * position.
 */
namespace DalteNo
{
    using UnityEngine;
    using FistVR;

    public class GripSafety : MonoBehaviour
    {
        public FVRInteractiveObject Object;
        public Transform Safety;
        public Vector3 SafetyUnheld;
        public Vector3 SafetyHeld;
        public bool IsRotation = true;

        private void Update()
        {
            if (this.Object.IsHeld)
            {
                if (this.IsRotation)
                {
                    this.Safety.localEulerAngles = this.SafetyHeld;
                    return;
                }
                this.Safety.localPosition = this.SafetyHeld;
                return;
            }
            else
            {
                if (this.IsRotation)
                {
                    this.Safety.localEulerAngles = this.SafetyUnheld;
                    return;
                }
                this.Safety.localPosition = this.SafetyUnheld;
                return;
            }
        }
    }
}
