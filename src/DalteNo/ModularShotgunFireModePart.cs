using FistVR;
using ModularWorkshop;
using UnityEngine;

namespace DalteNo
{
    //Set "FireAllBarrels" to enabled when the part is supposed to fire all barrels on shooting.
    //Requires a modularshotgun or modularbreakweapon to work.
    public class ModularShotgunFireModePart : ModularWeaponPart
    {
        protected ModularTubeFedMultiBarrelShotgun TubeGun;
        protected ModularBreakActionWeapon BreakGun;
        public bool FireAllBarrels = false;

        public override void EnablePart()
        {
            base.EnablePart();
            BreakGun = transform.GetComponentInParent<ModularBreakActionWeapon>();
            TubeGun = transform.GetComponentInParent<ModularTubeFedMultiBarrelShotgun>();
            if (BreakGun != null)
            {
                BreakGun.FireAllBarrels = FireAllBarrels;
            }
            if (TubeGun != null)
            {
                TubeGun.FireAllBarrels = FireAllBarrels;
            }
        }
    }
}
