/*
 * Ejects every chamber of the assigned revolver when the holding hand squeezes the trigger to at
 * least 0.85 while the cylinder arm is unlocked. A one-second cooldown, which also runs once at
 * start, limits it to one ejection per second.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolverMainHandTriggerEjector : MonoBehaviour
    {
        public Revolver Gun;

        /// <summary>
        /// Cooldown length in seconds, copied into RemainingCooldown after each ejection.
        /// </summary>
        private float EjectCooldown = 1.0f;
        private float RemainingCooldown = 1.0f;

        private bool ReadyToEject = false;

        private void Update()
        {
            if (RemainingCooldown > 0)
            {
                RemainingCooldown -= Time.deltaTime;
            }

            if(RemainingCooldown <= 0)
            {
                ReadyToEject = true;
            }

            if(ReadyToEject && Gun.m_hand != null && !Gun.isCylinderArmLocked && Gun.m_hand.Input.TriggerFloat >= 0.85f)
            {
                // Clearing the flag and restarting the cooldown before ejecting keeps a held
                // trigger from ejecting again on the following frames.
                ReadyToEject = false;
                RemainingCooldown = EjectCooldown;
                Gun.EjectChambers();
            }
        }
    }
}
