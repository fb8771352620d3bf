/*
 * Raises OnDestroyed when its GameObject is destroyed. CappedStickyGrenade adds it to surfaces to
 * learn when to unstick.
 */
using UnityEngine;

namespace DalteNo
{
	public class CSGDestroyNotifier : UnityEngine.MonoBehaviour
	{
		public event CSGDestroyNotifier.DestroyedAction OnDestroyed;

		private void OnDestroy()
		{
			if (this.OnDestroyed != null)
			{
				this.OnDestroyed();
			}
		}

		public delegate void DestroyedAction();
	}
}
