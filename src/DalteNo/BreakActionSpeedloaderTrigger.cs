/*
 * Loads rounds from a loose speedloader into a break-action weapon's empty barrels when the
 * loader's trigger collider enters a collider carrying BreakActionSpeedloaderInsertTrigger.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class BreakActionSpeedloaderTrigger : UnityEngine.MonoBehaviour
	{
		private void OnTriggerEnter(UnityEngine.Collider collider)
		{
			// Only a loose loader works; one seated in a firearm or stowed in a quickbelt slot is
			// ignored.
			if (this.Loader == null || !(this.Loader.FireArm == null) || !(this.Loader.QuickbeltSlot == null))
			{
				return;
			}
			if (collider.gameObject.GetComponent<BreakActionSpeedloaderInsertTrigger>() != null)
			{
				BreakActionSpeedloaderInsertTrigger insertTrigger = collider.gameObject.GetComponent<BreakActionSpeedloaderInsertTrigger>();
				BreakActionWeapon weapon = insertTrigger.Weapon;
				if (weapon.RoundType != this.Loader.RoundType)
				{
					return;
				}
				if (weapon.m_isLatched)
				{
					return;
				}
				// Barrels fill in index order, one round per empty chamber, until the loader runs
				// out. The weapon must be unlatched and chambered for the loader's round type.
				for (int i = 0; i < weapon.Barrels.Length; i++)
				{
					if (this.Loader.HasARound() && !weapon.Barrels[i].Chamber.IsFull)
					{
						FVRLoadedRound round = this.Loader.RemoveRound(0);
						// The round appears at the display bullet matching the barrel index,
						// clamped to the last one. With two display bullets, barrel 2 uses index
						// 1.
						Transform displayBullet = this.Loader.DisplayBullets[Mathf.Clamp(i, 0, this.Loader.DisplayBullets.Length - 1)].transform;
						weapon.Barrels[i].Chamber.Autochamber(round.LR_Class, displayBullet.position, displayBullet.rotation);
						weapon.PlayAudioEvent((FirearmAudioEventType)20, 1f);
					}
				}
			}
		}

		public FVRFireArmMagazine Loader;
	}
}
