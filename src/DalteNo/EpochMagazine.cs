/*
 * Cell component that gives the Epoch its shot count, starting at three.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class EpochMagazine : FVRFireArmMagazine
    {
        [Header("Epoch Cell Params")]
        public int NumOfRoundsRemaining = 3;
    }
}
