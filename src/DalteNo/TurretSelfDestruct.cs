/*
 * Counts time alive per frame. Smoke is shown from LifetimeToStartSmoking onward, and the turret
 * is killed once MaxLifetime is reached.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TurretSelfDestruct : MonoBehaviour
    {
        public AutoMeater Turret;
        public Transform SmokeParticleSystem;
        private float TurretTimeAlive = 0;
        public float MaxLifetime = 10f;
        public float LifetimeToStartSmoking = 5f;

        // Update is called once per frame
        void Update ()
        {
            // The timer stops growing at MaxLifetime, so from then on KillMe is called every frame
            // while Turret is set.
            if(TurretTimeAlive < MaxLifetime) {
                TurretTimeAlive += Time.deltaTime;
            }
            if(SmokeParticleSystem != null)
                SmokeParticleSystem.gameObject.SetActive(TurretTimeAlive >= LifetimeToStartSmoking);
            if(TurretTimeAlive >= MaxLifetime && Turret != null) {
                Turret.KillMe();
            }
        }
    }
}
