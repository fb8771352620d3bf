// Replacement for the MuzzleScripts library's LaserWeapon: only the members this mod calls.
using FistVR;
using UnityEngine;

namespace MuzzleScripts
{
    public class LaserWeapon : FVRFireArm
    {
        public AudioEvent AudEvent_Overheat;
        public AudioEvent[] AudEvent_End;
        public ParticleSystem PSys_Disengage;
        public float TriggerFiringThreshold;
    }
}
