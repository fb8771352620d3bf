// Replacement for the MuzzleScripts library's LaserWeaponPowerCell: only the members this mod calls.
using FistVR;

namespace MuzzleScripts
{
    public class LaserWeaponPowerCell : FVRFireArmMagazine
    {
        public float FuelAmountLeft;
        public float MaximumEnergyCapacity;
        public bool CanPassivelyRegenerate;
    }
}
