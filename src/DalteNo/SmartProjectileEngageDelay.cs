/*
 * Holds a SmartProjectile's turning speed at zero for EngageDelay seconds after Start, then
 * restores the value captured in Start.
 */
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class SmartProjectileEngageDelay : MonoBehaviour
    {
        public SmartProjectile Proj;
        public float EngageDelay = 0.5f;
        private float TurnRate = 0f;
        private bool HasEngaged = false;
        private void Start()
        {
            TurnRate = Proj.TurningSpeed;
            Proj.TurningSpeed = 0f;
        }

        private void Update()
        {
            // EngageDelay itself is counted down, so its value is used up; HasEngaged makes the
            // restore happen once.
            EngageDelay -= Time.deltaTime;
            if(EngageDelay <= 0f && !HasEngaged)
            {
                HasEngaged = true;
                Proj.TurningSpeed = TurnRate;
            }
        }
    }
}
