/*
 * Stops the particle system once the linked cannonball reports it is no longer moving.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CannonballParticles : UnityEngine.MonoBehaviour
	{
		private void Update()
		{
			if (!this.Cannonball.m_isMoving && this.PFX.isPlaying)
			{
				this.PFX.Stop();
			}
		}

		public ParticleSystem PFX;

		public CannonBall Cannonball;
	}
}
