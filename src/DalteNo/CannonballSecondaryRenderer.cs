using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CannonballSecondaryRenderer : UnityEngine.MonoBehaviour
	{
		private void Update()
		{
			// Hides the extra renderer while the cannonball is set to turn off renderers but has
			// not done so yet.
			if (this.Cannonball.TurnsOffRends && !this.Cannonball.hasTurnedOffRends)
			{
				this.Rend.enabled = false;
			}
		}

		public Renderer Rend;

		public CannonBall Cannonball;
	}
}
