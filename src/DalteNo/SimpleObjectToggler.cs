/*
 * Flips the active state of every object in GOs when the player interacts with it, playing Sound
 * at this object's position once for each entry.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class SimpleObjectToggler : FVRInteractiveObject
    {
        public GameObject[] GOs;
        public AudioEvent Sound;
        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);
            foreach(GameObject GO in GOs)
            {
                if(GO.activeSelf == true)
                {
                    GO.SetActive(false);
                }
                else
                {
                    GO.SetActive(true);
                }
                SM.PlayCoreSound(FVRPooledAudioType.GenericClose, Sound, this.transform.position);
            }
        }
    }
}
