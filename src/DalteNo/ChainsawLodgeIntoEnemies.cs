/*
 * Sets the chainsaw's melee lodge velocity requirement each frame from its state: off, idling, or
 * revving with the trigger pulled.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class ChainsawLodgeIntoEnemies : UnityEngine.MonoBehaviour
	{
		private void Update()
		{
			if (this.Saw.m_isRunning)
			{
				FVRViveHand hand = this.Saw.m_hand;
				if (hand != null && hand.Input.TriggerFloat >= 0.1f)
				{
					this.Saw.MP.LodgeVelocityRequirement = this.LodgeReqOffIdleRev.z;
					return;
				}
				this.Saw.MP.LodgeVelocityRequirement = this.LodgeReqOffIdleRev.y;
				return;
			}
			else
			{
				this.Saw.MP.LodgeVelocityRequirement = this.LodgeReqOffIdleRev.x;
			}
		}

		public Chainsaw Saw;

		/// <summary>
		/// x applies when off, y when idling, and z when the trigger is at least 0.1.
		/// </summary>
		public Vector3 LodgeReqOffIdleRev;
	}
}
