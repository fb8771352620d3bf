using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CannonballSecondaryRenderer : UnityEngine.MonoBehaviour
	{
		private void Update()
		{
			// Hides the extra renderer once the cannonball has turned off its own renderers.
			if (this.Cannonball.TurnsOffRends && this.Cannonball.hasTurnedOffRends)
			{
				this.Rend.enabled = false;
			}
		}

		public Renderer Rend;

		public CannonBall Cannonball;
	}
}
