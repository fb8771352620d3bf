/*
 * Arms the linked CappedStickyGrenade when this part is simply interacted with, unless it is
 * already armed.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CSGCapTrigger : FVRInteractiveObject
	{
		public override void SimpleInteraction(FVRViveHand hand)
		{
			base.SimpleInteraction(hand);
			if (!this.Grenade.m_isArmed)
			{
				this.Grenade.Arm();
			}
		}

		public CappedStickyGrenade Grenade;
	}
}
