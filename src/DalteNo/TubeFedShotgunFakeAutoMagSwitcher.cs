/*
 * Each frame, picks one of two faux magazine layouts from the magazine's round count and applies
 * it. The shotgun's lower-path round positions and the reload trigger are moved onto the chosen
 * FauxMag's transforms, and the switch is tilted to show which layout is active. FauxMags must
 * hold at least two entries: index 0 for LeftMag and index 1 for RightMag.
 */
using FistVR;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalteNo
{
    public class TubeFedShotgunFakeAutoMagSwitcher : MonoBehaviour
    {
        public FVRFireArmMagazine Magazine;
        public TubeFedShotgun Shotgun;
        public FVRFireArmMagazineReloadTrigger Trig;

        public Transform Switch;

        public List<FauxMag> FauxMags;
        public MagState CurState;

        private void Update()
        {
            // Under 8 rounds picks RightMag, so 7 rounds uses FauxMags[1] and 8 or more uses
            // FauxMags[0].
            if (Magazine.m_numRounds < 8) CurState = MagState.RightMag;
            else CurState = MagState.LeftMag;
            UpdateState();
        }

        private void UpdateState()
        {
            if (CurState == MagState.LeftMag)
            {
                // World positions are copied every frame, so the path points follow the chosen
                // FauxMag as it moves.
                Shotgun.RoundPos_LowerPath_Forward.position = FauxMags[0].LowerPathForward.position;
                Shotgun.RoundPos_LowerPath_Rearward.position = FauxMags[0].LowerPathRearward.position;
                Trig.transform.position = FauxMags[0].TrigPoint.position;
                Switch.transform.localEulerAngles = new Vector3(0, 0, 16);
            }
            else if (CurState == MagState.RightMag)
            {
                Shotgun.RoundPos_LowerPath_Forward.position = FauxMags[1].LowerPathForward.position;
                Shotgun.RoundPos_LowerPath_Rearward.position = FauxMags[1].LowerPathRearward.position;
                Trig.transform.position = FauxMags[1].TrigPoint.position;
                Switch.transform.localEulerAngles = new Vector3(0, 0, -16);
            }
        }

        public enum MagState
        {
            LeftMag,
            RightMag
        }

        [Serializable]
        public class FauxMag
        {
            public Transform LowerPathForward;
            public Transform LowerPathRearward;
            public Transform TrigPoint;
        }
    }
}
