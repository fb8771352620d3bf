using FistVR;
using UnityEngine;
using MuzzleScripts;

/// <summary>
/// Scales a cover over the charge bar and decides every frame whether the cell may regenerate
/// passively.
/// </summary>
public class LaserWeaponPowerCellChargeBar : MonoBehaviour
{
    public LaserWeaponPowerCell Cell;
    public Transform BarCover;
    public float BarCoverYScaleMax;

    // Update is called once per frame
    void Update()
    {
        Vector3 localScale = BarCover.localScale;
        float fuelLeft = Cell.FuelAmountLeft;
        float MaxCap = Cell.MaximumEnergyCapacity;
        // Example: fuel 25 of 100 and BarCoverYScaleMax 0.8. emptyFraction = 0.75, so y = 1 - 0.6 = 0.4. A
        // full cell gives y = 1, and an empty cell gives 1 - BarCoverYScaleMax.
        float emptyFraction = 1f - (fuelLeft / MaxCap);
        localScale.y = 1f - emptyFraction * BarCoverYScaleMax;
        BarCover.localScale = localScale;

        LaserWeapon weap = Cell.FireArm as LaserWeapon;

        // At or below 0.3 fuel, regeneration is always off, whether or not the cell is in a weapon
        // or held.
        if (Cell.FuelAmountLeft > 0.30f)
        {
            if (weap == null) // Cell isn't stuck in a LaserWeapon firearm, so generate the power because it cannot overheat.
            {
                Cell.CanPassivelyRegenerate = true;
            }

            else // Cell is inside a Laser Weapon firearm. If the player is holding it and pulling the trigger, disable passive regeneration as they are currently using it
            {
                FVRViveHand hand = weap.m_hand;

                if (hand == null)
                {
                    Cell.CanPassivelyRegenerate = true;
                }

                else
                {
                    if (weap.m_hand.Input.TriggerFloat >= weap.TriggerFiringThreshold)
                    {
                        Cell.CanPassivelyRegenerate = false;
                    }

                    else
                    {
                        Cell.CanPassivelyRegenerate = true;
                    }
                }
            }
        }

        else
        {
            Cell.CanPassivelyRegenerate = false;
        }
    }
}
