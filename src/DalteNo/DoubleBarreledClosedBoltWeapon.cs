using FistVR;
using UnityEngine;

namespace DalteNo
{
    /// <summary>
    /// Closed bolt weapon with a second barrel. IsFirstFire says which barrel fires next and flips
    /// on each of this gun's shots; HammergewehrHelper moves the points to match.
    /// </summary>
    public class DoubleBarreledClosedBoltWeapon : ClosedBoltWeapon
    {
        [Header("Second Barrel")]
        public Transform SecondMuzzle;
        public FVRFireArmChamber Chamber2;
        public Transform RoundPos_Ejecting2;
        public Transform RoundPos_Ejection2;
        public Transform RoundPos_MagazinePos2;
        public Vector3 EjectionSpeed2 = new Vector3(4.0f, 2.5f, -1.2f);
        public Vector3 EjectionSpin2 = new Vector3(20f, 180f, 30f);
        public bool IsFirstFire = true;

        public override void Awake()
        {
            base.Awake();
            // Scene-wide event, removed again in OnDestroy.
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == this)
            {
                IsFirstFire = !IsFirstFire;
            }
        }
    }
}
