// Replacement for the ModularWorkshop library's modular firearms: only the types this mod calls.
using FistVR;

namespace ModularWorkshop
{
    public class ModularBreakActionWeapon : BreakActionWeapon
    {
    }

    public class ModularTubeFedMultiBarrelShotgun : TubeFedMultiBarrelShotgun
    {
    }
}
