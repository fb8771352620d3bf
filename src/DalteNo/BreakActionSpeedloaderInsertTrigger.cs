/*
 * Marks a collider as a speedloader target and names the break-action weapon it loads.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class BreakActionSpeedloaderInsertTrigger : UnityEngine.MonoBehaviour
	{
		public BreakActionWeapon Weapon;
	}
}
