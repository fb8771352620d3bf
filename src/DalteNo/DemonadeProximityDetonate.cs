/*
 * Triggers a demonade or bouncy demonade when a collider on the layer that target names enters
 * this trigger. This only happens after ActivationDelay seconds of updates have passed.
 */
using FistVR;
using UnityEngine;

namespace DalteNo {
    public class DemonadeProximityDetonate : MonoBehaviour {
        public MF2_Demonade Demonade;

        public DemonadeBouncySounds DemonadeBouncy;

        public float ActivationDelay = 1f;

        private float m_timetoDelay = 0f;

        private bool isArmed = false;

        /// <summary>
        /// The timer counts up to the delay and then latches armed. Nothing here ever disarms it.
        /// </summary>
        private void Update() {
            if (m_timetoDelay < ActivationDelay) {
                m_timetoDelay += Time.deltaTime;
            }
            if (m_timetoDelay >= ActivationDelay) {
                isArmed = true;
            }
        }
        private void OnTriggerEnter(Collider other) {
            if (!isArmed) {
                return;
            }
            // Each target is checked on its own, so if both are set and name the same layer, both
            // explode.
            string otherLayerName = LayerMask.LayerToName(other.gameObject.layer);
            if (Demonade != null) {
                if (Demonade.ExplodeOnContactLayerName == otherLayerName) {
                    Demonade.Explode();
                }
            }
            if (DemonadeBouncy != null) {
                if (DemonadeBouncy.ExplodeOnContactLayerName == otherLayerName) {
                    DemonadeBouncy.Explode();
                }
            }
        }
    }
}
