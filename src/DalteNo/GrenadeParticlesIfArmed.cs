namespace DalteNo
{
    using FistVR;
    using UnityEngine;

    /// <summary>
    /// Starts particles and a looping armed sound when the lever releases, and stops them on
    /// explosion. Each transition happens once, guarded by its own flag.
    /// </summary>
    public class GrenadeParticlesIfArmed : MonoBehaviour
	{
		public PinnedGrenade Grenade;

		public ParticleSystem[] Particles;

		public AudioSource ArmedSounds;

		public bool ReleaseLeverOnPinPull = true;

		private bool m_hasReleasedLever = false;

		private bool m_hasArmed = false;

		private bool m_hasExploded = false;

		private void Start()
		{
			this.StopParticles();
			// ArmedSounds is used here before Update's null check, so it must be assigned.
			this.ArmedSounds.Stop();
		}

		private void Update()
		{
			// Just return from the method if any of the variables are null
			if (this.Grenade == null || this.Particles == null || this.ArmedSounds == null)
			{
				return;
			}

			// Store isPinPull, isLeverReleased, and hasSploded into variables for readability
			bool isPinPull = this.Grenade.m_isPinPulled;
			bool isLeverReleased = this.Grenade.m_isLeverReleased;
			bool hasSploded = this.Grenade.m_hasSploded;

			// Release the lever on pin pull
			if (this.ReleaseLeverOnPinPull && (isPinPull && !this.m_hasReleasedLever))
			{
				this.m_hasReleasedLever = true;
				this.Grenade.ReleaseLever();
			}

			// If the lever was released but we haven't armed yet
			if (isLeverReleased && !this.m_hasArmed)
			{
				this.m_hasArmed = true;
				this.PlayParticles();
				if (!this.ArmedSounds.isPlaying)
				{
					this.ArmedSounds.Play();
				}
			}

			// If the grenade has exploded and we haven't exploded yet
			if (hasSploded && !this.m_hasExploded)
			{
				this.m_hasExploded = true;
				this.StopParticles();
				if (this.ArmedSounds.isPlaying)
				{
					this.ArmedSounds.Stop();
				}
			}
		}

		private void PlayParticles()
		{
			// Return from the method if Particles is null
			if (this.Particles == null)
			{
				return;
			}
			foreach (ParticleSystem particleSystem in this.Particles)
			{
				// Only play particle systems that aren't already playing
				if (particleSystem != null && !particleSystem.isPlaying)
				{
					particleSystem.Play();
				}
			}
		}

		private void StopParticles()
		{
			// Return from the method if Particles is null
			if (this.Particles == null)
			{
				return;
			}
			foreach (ParticleSystem particleSystem in this.Particles)
			{
				// Only stop particle systems that are already playing
				if (particleSystem != null && particleSystem.isPlaying)
				{
					particleSystem.Stop();
				}
			}
		}
	}
}
