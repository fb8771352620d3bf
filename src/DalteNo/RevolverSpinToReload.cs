/*
 * Loads rounds of ChamberClass into the given chambers while a held revolver is spun outside
 * streamlined mode. One round is loaded for every DegreesPerLoad of accumulated spin, with a
 * Tension sound each time, and the count resets when the spin stops.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolverSpinToReload : MonoBehaviour
    {
        public Revolver Gun;
        public FVRFireArmChamber[] Chambers;
        public float DegreesPerLoad;
        public FireArmRoundClass ChamberClass;

        private float currentSpin;
        /// <summary>
        /// Counts loads made during the current spin, not how many chambers are full; it is zeroed
        /// whenever the gun stops spinning.
        /// </summary>
        public int ChambersLoaded = 0;
        private void Update()
        {
            if (Gun.m_hand == null || Gun.m_hand.IsInStreamlinedMode) { 
                return;
            }

            if (Gun.m_isSpinning)
            {
                // Spin left over after the loads already made, e.g. DegreesPerLoad 60, two loads
                // done and |xSpinRot| 190 give 190 - 120 = 70, which is enough for a third load.
                currentSpin = Mathf.Abs(this.Gun.xSpinRot) - DegreesPerLoad * ChambersLoaded;

                if (currentSpin >= DegreesPerLoad && ChambersLoaded != Chambers.Length)
                {
                    if (currentSpin >= DegreesPerLoad)
                    {
                        // At most one round per frame: the first chamber that is not full is
                        // filled and the loop breaks, so faster spins catch up over following
                        // frames.
                        for (int i = 0; i < Chambers.Length; ++i)
                        {
                            if (!Chambers[i].IsFull)
                            {
                                Chambers[i].Autochamber(ChamberClass);
                                ChambersLoaded++;
                                Gun.PlayAudioEvent(FirearmAudioEventType.Tension, 1.0f);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                ChambersLoaded = 0;
            }
        }
    }
}
