/*
 * Poking releases the weapon's bolt, unless the poking hand is the one holding the weapon.
 */
using FistVR;
using UnityEngine;

namespace DalteNo {
    public class DoubleBarrelClosedBoltWeaponBoltRelease : FVRInteractiveObject {

        public DoubleBarreledClosedBoltWeapon Weapon;

        public override void Poke(FVRViveHand hand) {
            if (Weapon.m_hand == null || hand != Weapon.m_hand) {
                Weapon.Bolt.ReleaseBolt();
            }
        }

    }
}
