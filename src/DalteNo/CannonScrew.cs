/*
 * Turns a grabbed screw by following the hand's twist about the screw's up axis, clamped between
 * two rotation limits. Where the angle sits in that range sets how far the screw rides between
 * BottomPoint and TopPoint, and the angle given to a linked object on its x and/or y axis.
 * BeginInteraction records the hand's direction first, because each update measures only the twist
 * since the previous frame.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CannonScrew : FVRInteractiveObject
	{
		public override void Awake()
		{
			base.Awake();
			// Starts the screw angle at the share of its height from BottomPoint to TopPoint, the
			// inverse of UpdateInteraction.
			this.m_curRot = Mathf.Lerp(this.ScrewMinMaxRot.x, this.ScrewMinMaxRot.y, Mathf.InverseLerp(this.BottomPoint.localPosition.y, this.TopPoint.localPosition.y, base.transform.localPosition.y));
		}

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			// The hand's right vector is flattened onto the plane across the screw axis, so only
			// twisting around that axis is measured.
			this.lastHandRight = Vector3.ProjectOnPlane(hand.Input.FilteredRight, base.transform.up);
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (!base.IsHeld)
			{
				return;
			}
			Vector3 handRight = Vector3.ProjectOnPlane(hand.Input.FilteredRight, base.transform.up);
			Vector3 from = Vector3.ProjectOnPlane(this.lastHandRight, base.transform.up);
			// Atan2 of the cross term along the up axis and the dot product gives the signed angle
			// between the current and last directions around that axis, in degrees. It is
			// subtracted from the screw angle.
			float twist = Mathf.Atan2(Vector3.Dot(base.transform.up, Vector3.Cross(handRight, from)), Vector3.Dot(handRight, from)) * Mathf.Rad2Deg;
			this.m_curRot -= twist;
			this.m_curRot = Mathf.Clamp(this.m_curRot, this.ScrewMinMaxRot.x, this.ScrewMinMaxRot.y);
			Vector3 localEulerAngles = base.transform.localEulerAngles;
			localEulerAngles.y = this.m_curRot;
			base.transform.localEulerAngles = localEulerAngles;
			// With ScrewMinMaxRot (0, 720) and m_curRot 180, t is 0.25. The screw then sits a
			// quarter of the way up, and MinMaxAngles (0, 20) gives the object 5 degrees.
			float t = Mathf.InverseLerp(this.ScrewMinMaxRot.x, this.ScrewMinMaxRot.y, this.m_curRot);
			if (this.DoesScrewMove)
			{
				Vector3 localPosition = base.transform.localPosition;
				localPosition.y = Mathf.Lerp(this.BottomPoint.localPosition.y, this.TopPoint.localPosition.y, t);
				base.transform.localPosition = localPosition;
			}
			float objectAngle = Mathf.Lerp(this.MinMaxAngles.x, this.MinMaxAngles.y, t);
			if (this.ObjectToRotate != null)
			{
				Vector3 objectEulerAngles = this.ObjectToRotate.localEulerAngles;
				// If both axis flags are set, both axes get the same angle. If neither is set, the
				// object keeps its angles.
				if (this.IsXAxisRot)
				{
					objectEulerAngles.x = objectAngle;
				}
				if (this.IsYAxisRot)
				{
					objectEulerAngles.y = objectAngle;
				}
				this.ObjectToRotate.localEulerAngles = objectEulerAngles;
			}
			// Storing this frame's direction makes the next update measure only new twist.
			this.lastHandRight = handRight;
		}

		private float m_curRot;

		[Header("Gun Link")]
		public Transform ObjectToRotate;

		public UnityEngine.Vector2 MinMaxAngles;

		public UnityEngine.Vector2 ScrewMinMaxRot;

		public Transform TopPoint;

		public Transform BottomPoint;

		private Vector3 lastHandRight = Vector3.zero;

		public bool IsXAxisRot = false;

		public bool IsYAxisRot = false;

		[Header("Screw Motion")]
		public bool DoesScrewMove = true;
	}
}
