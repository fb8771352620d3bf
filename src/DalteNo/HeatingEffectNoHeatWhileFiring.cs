/*
 * Stops a heating effect from cooling while the held weapon's trigger is pulled to 0.85 or more,
 * and restores the cooldown rate cached at Start otherwise.
 */
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class HeatingEffectNoHeatWhileFiring : MonoBehaviour
    {
        public FirearmHeatingEffect HeatEffect;
        public FistVR.FVRFireArm Weapon;

        float CDRate = 0f;

        void Start()
        {
            CDRate = HeatEffect.CooldownRate;
        }

        void Update()
        {
            if (Weapon.m_hand != null && Weapon.m_hand.Input.TriggerFloat >= 0.85f)
            {
                HeatEffect.CooldownRate = 0f;
            }

            else
            {
                HeatEffect.CooldownRate = CDRate;
            }
        }
    }
}
