/*
 * A modular part that puts its own latch transform, latch axis and maximum rotation onto the
 * parent BreakActionWeapon when enabled, keeping the previous values. Disabling writes the kept
 * values back. When enable finds no weapon, only a warning is logged.
 */
using FistVR;
using ModularWorkshop;
using System;
using UnityEngine;

namespace DalteNo
{
    //Set "Latch" and "Max Rotation" to your broken lever's corresponding values
    public class ModularBreakActionLever : ModularWeaponPart
    {
        [Header("Latch Params")]
        public Transform Latch;
        public FVRPhysicalObject.Axis LatchAxis = FVRPhysicalObject.Axis.Y;
        public float MaxRotExtent;

        /// <summary>
        /// Looked up again from the parent hierarchy in both EnablePart and DisablePart.
        /// </summary>
        protected BreakActionWeapon _boWeapon;

        //Originals - used to save BO settings on disabling
        private Transform OrigLatch;
        private FVRPhysicalObject.Axis OrigLatchAxis = FVRPhysicalObject.Axis.Y;
        private float OrigMaxRotExtent;

        public override void EnablePart()
        {
            base.EnablePart();
            _boWeapon = transform.GetComponentInParent<BreakActionWeapon>();
            if (_boWeapon != null)
            {
                OrigLatch = _boWeapon.Latch;
                OrigLatchAxis = _boWeapon.LatchAxis;
                OrigMaxRotExtent = _boWeapon.MaxRotExtent;

                _boWeapon.Latch = Latch;
                _boWeapon.LatchAxis = LatchAxis;
                _boWeapon.MaxRotExtent = MaxRotExtent;
            }
            else if (_boWeapon == null)
            {
                ModularWorkshopManager.LogWarning(this, "Break Action Weapon not found! Lever disabled!");
            }
        }

        public override void DisablePart()
        {
            base.DisablePart();
            _boWeapon = transform.GetComponentInParent<BreakActionWeapon>();
            if (_boWeapon != null)
            {
                // Restores the values kept by the latest EnablePart. If that call found no weapon,
                // these are the field defaults: null, Y and 0.
                _boWeapon.Latch = OrigLatch;
                _boWeapon.LatchAxis = OrigLatchAxis;
                _boWeapon.MaxRotExtent = OrigMaxRotExtent;
            }
        }
    }
}
