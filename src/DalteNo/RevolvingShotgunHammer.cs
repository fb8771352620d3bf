/*
 * Rotates the shotgun's hammer about its local x axis to follow the trigger. While the gun is held
 * and the trigger has not cycled, the pull between the reset and firing thresholds blends from
 * HammerRots.x to HammerRots.y. Otherwise the hammer rests at HammerRots.x.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolvingShotgunHammer : MonoBehaviour
    {
        public RevolvingShotgun Weapon;
        public Transform Hammer;
        public Vector2 HammerRots;

        private float hammerLerp;

        private void Update()
        {
            if(Weapon.m_hand != null)
            {
                float tri = Weapon.m_hand.Input.TriggerFloat;
                if (Weapon.m_hasTriggerCycled == false)
                {
                    // InverseLerp clamps to 0..1, e.g. reset 0.1, firing 0.8 and trigger 0.45 give
                    // 0.5, placing the hammer halfway.
                    hammerLerp = Mathf.InverseLerp(Weapon.TriggerResetThreshold, Weapon.TriggerFiringThreshold, tri);
                }
                else
                {
                    hammerLerp = 0;
                }
            }
            else
            {
                hammerLerp = 0;
            }

            float hammerRot = Mathf.Lerp(HammerRots.x, HammerRots.y, hammerLerp);

            Hammer.localRotation = Quaternion.Euler(hammerRot, 0, 0);
        }
    }
}
