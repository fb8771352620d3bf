/*
 * Each frame, once the magazine sits in a firearm and holds no rounds, it ejects the magazine from
 * that firearm and destroys the magazine object.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MagazineDeleteIfEmpty : MonoBehaviour
    {
        public FVRFireArmMagazine Magazine;
        private void Update()
        {
            if (Magazine.FireArm == null)
                return;

            if (!Magazine.HasARound())
            {
                Magazine.FireArm.EjectMag(false);
                GameObject.Destroy(Magazine.gameObject);
            }
        }
    }
}
