/*
 * Each frame, points the lever-action gun at Mag1 while Mag1 holds a round, and at Mag2 otherwise.
 * The matching receiver lower-path transforms are swapped together with the magazine. Mag2 is
 * chosen whenever Mag1 is empty, even if Mag2 is empty too.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class LeverActionTwinMag : MonoBehaviour
    {
        public LeverActionFirearm Gun;
        public FVRFireArmMagazine Mag1;
        public Transform LowerPathForward1;
        public Transform LowerPathRearward1;

        public FVRFireArmMagazine Mag2;
        public Transform LowerPathForward2;
        public Transform LowerPathRearward2;

        private void Update()
        {
            if (Mag1.HasARound())
            {
                Gun.Magazine = Mag1;
                Gun.ReceiverLowerPathForward = LowerPathForward1;
                Gun.ReceiverLowerPathRearward = LowerPathRearward1;
            }

            else
            {
                Gun.Magazine = Mag2;
                Gun.ReceiverLowerPathForward = LowerPathForward2;
                Gun.ReceiverLowerPathRearward = LowerPathRearward2;
            }
        }
    }
}
