/*
 * Stops a ballistic projectile by zeroing its velocity once its speed falls to or below the
 * threshold, checked every frame.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BallisticProjectileKillIfBelowSpeed : MonoBehaviour
    {
        public BallisticProjectile Projectile;
        public float KillIfVelBelowThisMagnitude = 20f;

        private void Update()
        {
            if (Projectile.m_velocity.magnitude <= KillIfVelBelowThisMagnitude) { 
                Projectile.m_velocity = Vector3.zero;
            }
        }
    }
}
