/*
 * Switches the loaded magazine between two modes from the top cover: cover up makes it not
 * extractable but drop-in loadable, cover down the reverse; with no magazine nothing changes.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class TopCoverMagCutoff : MonoBehaviour
    {
        public FVRFireArm Firearm;

        private void Update()
        {
            if(Firearm.Magazine == null)
            {
                //Denial
            }
            else if(Firearm.IsTopCoverUp)
            {
                Firearm.Magazine.IsExtractable = false;
                Firearm.Magazine.IsDropInLoadable = true;
            }
            else
            {
                Firearm.Magazine.IsExtractable = true;
                Firearm.Magazine.IsDropInLoadable = false;
            }
        }
    }
}
