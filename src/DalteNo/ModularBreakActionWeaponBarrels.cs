/*
 * A modular part that, when enabled, swaps its own barrels and chamber list into the parent
 * BreakActionWeapon. It always sets round type on the weapon and its object wrapper. Optionally it
 * overrides hinge open and eject angles, manual hammers, default muzzle state and damping, and
 * chosen muzzle effect entries. Each barrel's chamber is bound to the weapon, and its two gas-out
 * effects are attached to its muzzle and breech. Disabling clears barrels and chambers and resets
 * angles, hammers and muzzle settings to kept or fixed values.
 */
using UnityEngine;
using ModularWorkshop;
using FistVR;

namespace DalteNo
{
    //Set the masterpiece's "Barrels" to point to your barrel objects in the exact same order you have them in "Barrel_Index" in your masterpiece, since pre-existing values are going to be overwritten. 
    public class ModularBreakActionWeaponBarrels : ModularWeaponPart
    {
        [Header("Barrels Params")]
        public BreakActionWeapon.BreakActionBarrel[] Barrels;
        public Transform MuzzleCenter;
        public float OpenAngle = 30;
        public float EjectAngle = 25;
        public bool UsesManuallyCockedHammers = false;
        public bool ChangesBreakOpenAngle;
        public FireArmRoundType RoundType;
        protected BreakActionWeapon _boWeapon;

        //Originals - used to save BO settings on disabling
        private float OGOpenAngle;
        private float OGEjectAngle;
        /// <summary>
        /// Set when the weapon already used manual hammers before this part, so disabling leaves
        /// them on.
        /// </summary>
        private bool UsedManualHammers = false;

        public FVRFireArm.MuzzleState MuzzleState;
        public FVRFireArmMechanicalAccuracyClass MuzzleDamping;
        public bool ChangesMuzzleState = false;

        public MuzzleEffectEntry MuzzleFire;
        public int[] MuzzleFireValuesToReplace;
        public bool ChangesMuzzleFire = false;

        public override void EnablePart()
        {
            base.EnablePart();
            _boWeapon = transform.GetComponentInParent<BreakActionWeapon>();
            if (_boWeapon != null)
            {
                // Hinge limits are saved on every enable, even when ChangesBreakOpenAngle is
                // false, because DisablePart always restores them.
                OGOpenAngle = _boWeapon.HingeLimit;
                OGEjectAngle = _boWeapon.HingeEjectLimit;

                // Emptied here and refilled in the barrel loop below, with one chamber per barrel.
                _boWeapon.FChambers.Clear();
                _boWeapon.Barrels = Barrels;

                if (ChangesBreakOpenAngle == true)
                {
                    _boWeapon.HingeLimit = OpenAngle;
                    _boWeapon.HingeEjectLimit = EjectAngle;
                    if (_boWeapon.Hinge != null)
                    {
                        // JointSpring is a struct, so it is copied, changed and assigned back for
                        // the new target angle to reach the hinge.
                        JointSpring temp = _boWeapon.Hinge.spring;
                        temp.targetPosition = OpenAngle;
                        _boWeapon.Hinge.spring = temp;
                    }
                }

                if (_boWeapon.UsesManuallyCockedHammers)
                {
                    UsedManualHammers = true;
                }
                if (UsesManuallyCockedHammers)
                {
                    _boWeapon.UsesManuallyCockedHammers = true;
                }
                _boWeapon.RoundType = RoundType;
                _boWeapon.ObjectWrapper.RoundType = RoundType;

                if (ChangesMuzzleState)
                {
                    _boWeapon.DefaultMuzzleState = MuzzleState;
                    _boWeapon.DefaultMuzzleDamping = MuzzleDamping;
                }

                if (ChangesMuzzleFire)
                {
                    foreach (int i in MuzzleFireValuesToReplace)
                    {
                        // Each listed index must lie inside MuzzleEffects, or the indexer throws.
                        _boWeapon.MuzzleEffects[i].Entry = MuzzleFire;
                        _boWeapon.RegenerateMuzzleEffects(null);
                    }
                }

                // For a barrel with GasOutIndexBarrel 0 and GasOutIndexBreach 1, effect 0 gets the
                // muzzle as Parent and effect 1 gets the chamber. Both particle systems get a zero
                // local position.
                foreach (BreakActionWeapon.BreakActionBarrel barrel in Barrels)
                {
                    _boWeapon.FChambers.Add(barrel.Chamber);
                    barrel.Chamber.Firearm = _boWeapon;
                    _boWeapon.GasOutEffects[barrel.GasOutIndexBarrel].Parent = barrel.Muzzle;
                    _boWeapon.GasOutEffects[barrel.GasOutIndexBarrel].PSystem.gameObject.transform.localPosition = Vector3.zero;
                    _boWeapon.GasOutEffects[barrel.GasOutIndexBreach].Parent = barrel.Chamber.transform;
                    _boWeapon.GasOutEffects[barrel.GasOutIndexBreach].PSystem.gameObject.transform.localPosition = Vector3.zero;
                }
            }
        }

        public override void DisablePart()
        {
            base.DisablePart();
            _boWeapon = transform.GetComponentInParent<BreakActionWeapon>();
            if (_boWeapon != null)
            {
                _boWeapon.FChambers.Clear();
                _boWeapon.Barrels = null;

                // Hammers are switched off only when this part switched them on and the weapon did
                // not have them before.
                if (!UsedManualHammers && UsesManuallyCockedHammers)
                {
                    _boWeapon.UsesManuallyCockedHammers = false;
                }

                _boWeapon.HingeLimit = OGOpenAngle;
                _boWeapon.HingeEjectLimit = OGEjectAngle;

                // Muzzle state and damping go to None, not to values from before enable.
                _boWeapon.DefaultMuzzleState = FVRFireArm.MuzzleState.None;
                _boWeapon.DefaultMuzzleDamping = FVRFireArmMechanicalAccuracyClass.None;

                if (ChangesMuzzleFire)
                {
                    foreach (int i in MuzzleFireValuesToReplace)
                    {
                        // Replaced entries are reset to ChamberedMuzzleFlash, whatever they held
                        // before enable.
                        _boWeapon.MuzzleEffects[i].Entry = MuzzleEffectEntry.ChamberedMuzzleFlash;
                    }
                }

                // The hinge spring target goes back to the saved open angle, even when this part
                // did not change it.
                if (_boWeapon.Hinge != null)
                {
                    JointSpring temp = _boWeapon.Hinge.spring;
                    temp.targetPosition = OGOpenAngle;
                    _boWeapon.Hinge.spring = temp;
                }
            }
        }
    }
}
