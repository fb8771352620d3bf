/*
 * Shows Display while the revolving shotgun reports a loaded cylinder and hides it otherwise,
 * doing nothing if either reference is unset.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class RevolvingShotgunDisplayIfCylinderLoaded : MonoBehaviour
    {
        public RevolvingShotgun Weapon;
        public GameObject Display;

        private void Update()
        {
            if(Display == null || Weapon == null) {
                return;
            }

            // Checking activeInHierarchy first means SetActive is called only when the state
            // actually changes.
            if (Weapon.CylinderLoaded && !Display.activeInHierarchy)
            {
                Display.SetActive(true);
            }
            if (!Weapon.CylinderLoaded && Display.activeInHierarchy)
            {
                Display.SetActive(false);
            }
        }
    }
}
