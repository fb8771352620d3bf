/*
 * Toggles a choke on a break-action weapon from the hand holding the alternate grip. Each frame it
 * keeps the spread of chambered rounds in step with the toggle, and shows the state through two
 * indicator objects and sounds.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class BreakActionToggleChokeForend : UnityEngine.MonoBehaviour
	{
		private void Update()
		{
			FVRViveHand hand = this.Grip.m_hand;
			if (hand == null)
			{
				return;
			}
			if (hand.IsInStreamlinedMode && hand.Input.AXButtonDown)
			{
				this.SwapState();
			}
			else if (!hand.IsInStreamlinedMode && (hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f))
			{
				// A touchpad press counts only when pushed more than 0.2 from centre and within 45
				// degrees of straight down.
				float angle = Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down);
				if (angle <= 45f)
				{
					this.SwapState();
				}
			}
			if (this.IsActive)
			{
				for (int i = 0; i < this.Chambers.Length; i++)
				{
					FVRFireArmRound round = this.Chambers[i].m_round;
					// Only rounds still at BaseSpread are scaled, so each round is narrowed once.
					// With BaseSpread 0.8 and ChokeMod 0.5 a round becomes 0.4, which no longer
					// matches.
					if (round != null && round.ProjectileSpread == this.BaseSpread)
					{
						round.ProjectileSpread = this.BaseSpread * this.ChokeMod;
					}
				}
			}
			if (!this.IsActive)
			{
				for (int i = 0; i < this.Chambers.Length; i++)
				{
					FVRFireArmRound round = this.Chambers[i].m_round;
					// With the choke off, any chambered round whose spread differs from BaseSpread
					// is set back to it.
					if (round != null && round.ProjectileSpread != this.BaseSpread)
					{
						round.ProjectileSpread = this.BaseSpread;
					}
				}
			}
		}

		private void SwapState()
		{
			this.IsActive = !this.IsActive;
			if (this.IsActive)
			{
				this.ActiveIndicator.SetActive(true);
				this.InactiveIndicator.SetActive(false);
				this.Gun.PlayAudioAsHandling(this.ChokeEnableClip, base.transform.position);
			}
			if (!this.IsActive)
			{
				this.ActiveIndicator.SetActive(false);
				this.InactiveIndicator.SetActive(true);
				this.Gun.PlayAudioAsHandling(this.ChokeDisableClip, base.transform.position);
			}
		}

		public BreakActionWeapon Gun;

		public FVRAlternateGrip Grip;

		public GameObject ActiveIndicator;

		public GameObject InactiveIndicator;

		public FVRFireArmChamber[] Chambers;

		public float BaseSpread;

		public AudioEvent ChokeEnableClip;

		public AudioEvent ChokeDisableClip;

		public float ChokeMod = 0.5f;

		/// <summary>
		/// Starts off. The indicators change only in SwapState, so their first state comes from the
		/// scene.
		/// </summary>
		private bool IsActive = false;
	}
}
