/*
 * Turns the referenced laser on once, by setting its on-flag directly on Awake.
 */
using FistVR;
using MuzzleScripts;
using UnityEngine;

namespace DalteNo
{
    public class LAPDLaserAsAttachment : MonoBehaviour
    {
        public LAPD2019Laser Laser;

        private void Awake()
        {
            Laser.m_isOn = true;
        }
    }
}
