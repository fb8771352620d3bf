/*
 * Ejects only the fired cases from a top-break revolver when its arm opens far enough. Each frame
 * it reads the arm's z rotation, maps it into the signed range and compares it with a threshold.
 * On the first frame past that point it ejects spent chambers and plays the Eject sound if any
 * were found. The revolver's m_hasEjectedSinceOpening flag latches this so it happens once until
 * the flag is cleared.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolverTopBreakEjectOnlyFired : MonoBehaviour
    {
        public Revolver Gun;
        private void Update()
        {
            float cylinderArmZRot = Gun.CylinderArm.localEulerAngles.z;

            // localEulerAngles reports 0 to 360, so the angle is folded into -180 to 180, e.g. 330
            // becomes -30, letting Mathf.Abs measure opening in either direction.
            if (cylinderArmZRot > 180f)
            {
                cylinderArmZRot -= 360f;
            }
            if (cylinderArmZRot < -180f)
            {
                cylinderArmZRot += 360f;
            }

            // Threshold is the smaller of 45 degrees and 80 percent of CylinderRotRange.y, e.g. a
            // range of 50 gives 40 degrees, so short-opening frames still trigger.
            if (Gun.IsCylinderArmZ && Mathf.Abs(cylinderArmZRot) > Mathf.Min(45, Gun.CylinderRotRange.y * 0.8f) && Gun.m_hasEjectedSinceOpening == false)
            {
                Gun.m_hasEjectedSinceOpening = true;

                if (Gun != null)
                {
                    bool hasFiredCasings = false;
                    foreach (FVRFireArmChamber c in Gun.Chambers)
                    {
                        // A chamber must both hold a round and be spent; live rounds stay in
                        // place.
                        if (c.IsSpent && c.IsFull)
                        {
                            hasFiredCasings = true;
                            if (Gun.AngInvert)
                            {
                                c.EjectRound(c.transform.position + c.transform.forward * Gun.Cylinder.CartridgeLength, c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                            }
                            else
                            {

                                c.EjectRound(c.transform.position + (-c.transform.forward) * Gun.Cylinder.CartridgeLength, -c.transform.forward, UnityEngine.Random.onUnitSphere, true);
                            }
                        }
                    }

                    if (hasFiredCasings)
                    {
                        Gun.PlayAudioEvent(FirearmAudioEventType.Eject, 1.0f);
                    }
                }
            }
        }
    }
}
