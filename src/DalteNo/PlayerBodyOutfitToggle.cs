/*
 * Cycles a character through outfits: each simple interaction hides the current outfit and its
 * dynamic bone objects, advances the index with wraparound, and shows the next.
 */
using FistVR;
using UnityEngine;

namespace DalteNo {
    public class PlayerBodyOutfitToggle : FVRInteractiveObject {

        public PlayerBodyOutfit[] Outfits;

        /// <summary>
        /// Starts at 0, so Outfits[0] is treated as the outfit shown at the start.
        /// </summary>
        private int CurrentOutfit = 0;

        /// <summary>
        /// An outfit object together with the dynamic bones whose objects are toggled with it.
        /// </summary>
        [System.Serializable]
        public class PlayerBodyOutfit {
            public UnityEngine.GameObject Outfit;
            public DynamicBone[] DynamicBones;
        }

        public override void SimpleInteraction(FVRViveHand hand) {

            Outfits[CurrentOutfit].Outfit.SetActive(false);

            foreach(DynamicBone dB in Outfits[CurrentOutfit].DynamicBones) {
                dB.gameObject.SetActive(false);
            }

            CurrentOutfit++;

            // Wraps past the last entry, e.g. with three outfits 2 goes to 0.
            if (CurrentOutfit > Outfits.Length - 1) {
                CurrentOutfit = 0;
            }

            Outfits[CurrentOutfit].Outfit.SetActive(true);

            foreach(DynamicBone dB in Outfits[CurrentOutfit].DynamicBones) {
                dB.gameObject.SetActive(true);
            }
        }

    }

}
