/*
 * Keeps each object in GOs active exactly while the ClosedBoltWeapon's top cover is up, setting
 * the state every frame.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class StA52Patches : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;
        public GameObject[] GOs;

        private void Update()
        {
            foreach(GameObject GO in GOs)
            {
                if(Weapon.IsTopCoverUp)
                {
                    GO.SetActive(true);
                }
                else
                {
                    GO.SetActive(false);
                }
            }
        }
    }
}
