/*
 * Watches a firearm's magazine slot every frame and emits NumParticles from each listed particle
 * system on the frame the magazine goes from present to absent.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class ParticleEffectsOnMagEject : MonoBehaviour
    {
        public FVRFireArm Gun;
        public ParticleSystem[] PSystems;
        public int NumParticles;

        private bool HasMag;
        private bool HadMag;

        private void Update()
        {
            HasMag = Gun.Magazine != null;

            // Only the present-to-absent edge triggers; HadMag starts false, so a gun that already
            // has a magazine emits nothing on its first frame.
            if (!HasMag && HadMag)
            {
                EmitParticles();
            }

            HadMag = Gun.Magazine != null;
        }

        private void EmitParticles()
        {
            foreach(ParticleSystem ps in PSystems)
            {
                ps.Emit(NumParticles);
            }
        }
    }
}
