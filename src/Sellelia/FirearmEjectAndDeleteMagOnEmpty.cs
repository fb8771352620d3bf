/*
 * Each frame, ejects the firearm's magazine once it holds no rounds, and destroys the ejected
 * magazine's object when DeleteMagazineEntirely is set.
 */
using FistVR;
using UnityEngine;

namespace Sellelia
{
    public class FirearmEjectAndDeleteMagOnEmpty : MonoBehaviour
    {
        public FVRFireArm Firearm;
        public bool DeleteMagazineEntirely = false;

        public void Update()
        {
            if(Firearm.Magazine != null && Firearm.Magazine.HasARound() == false)
            {
                FVRFireArmMagazine mag = Firearm.Magazine;
                Firearm.EjectMag();
                if(DeleteMagazineEntirely)
                {
                    Destroy(mag.gameObject);
                }
            }
        }
    }
}
