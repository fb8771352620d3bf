using FistVR;
using ModularWorkshop;
using UnityEngine;

namespace DalteNo
{
    //We use the GasTweak script to re-enable gasses that will point to barrels that don't exist since they'll always be out of range but the array includes indices of the orignal multibarrel unit. 
    public class ModularBreakActionWeaponGasTweak : MonoBehaviour
    {
        public ModularBreakActionWeapon Weapon;

        private void Update()
        {
            // Two gas effects per barrel, muzzle and breach, so with 2 barrels the first 4 entries
            // stay active and the rest are hidden.
            int activeCount = Weapon.Barrels.Length * 2;

            for (int i = 0; i < Weapon.GasOutEffects.Length; i++)
            {
                bool active = i < activeCount;
                var pSystem = Weapon.GasOutEffects[i].PSystem;
                if (pSystem != null)
                {
                    pSystem.gameObject.SetActive(active);
                }
            }
        }
    }
}
