/*
 * Cycles the minigun's muzzle through a list of transforms. The muzzle advances one step in each
 * frame where the box's round count drops below the previous frame's count.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MinigunMultipleMuzzles : MonoBehaviour
    {
        public Minigun Minigun;
        private int CurrentRoundCount;
        private int PreviousRoundCount;
        public Transform[] Muzzles;
        private int MuzzleIndex;
        void Update()
        {
            MinigunBox mag = (MinigunBox)Minigun.Magazine;
            if (mag == null)
                return;

            CurrentRoundCount = mag.NumBulletsLeft;
            if (CurrentRoundCount < PreviousRoundCount)
            {
                MuzzleIndex++;
                // Wraps after the last entry, so with three muzzles the index runs 1, 2, 0, 1, and
                // the first shot moves to the second muzzle.
                if (MuzzleIndex > Muzzles.Length - 1) { MuzzleIndex = 0; }
                Minigun.MuzzlePos = Muzzles[MuzzleIndex];
                Minigun.UpdateCurrentMuzzle();
            }
            PreviousRoundCount = CurrentRoundCount;
        }

    }
}
