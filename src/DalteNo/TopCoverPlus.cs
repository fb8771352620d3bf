/*
 * Mirrors the firearm's top cover onto SetActiveIfTopCoverUp, activating those objects while the
 * cover is up and deactivating them otherwise.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TopCoverPlus : MonoBehaviour
    {
        public FVRFireArm Gun;
        public GameObject[] SetActiveIfTopCoverUp;

        private void Update()
        {
            if(Gun.IsTopCoverUp)
            {
                foreach(GameObject GO in SetActiveIfTopCoverUp)
                {
                    // SetActive is only called when the object's hierarchy state differs from the
                    // wanted one.
                    if(GO.activeInHierarchy == false)
                    {
                        GO.SetActive(true);
                    }
                }
            }
            else
            {
                foreach (GameObject GO in SetActiveIfTopCoverUp)
                {
                    if (GO.activeInHierarchy == true)
                    {
                        GO.SetActive(false);
                    }
                }
            }
        }
    }
}
