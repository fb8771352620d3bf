/*
 * Turns a grabbed handwheel about its right axis by the hand's twist and converts that twist into
 * yaw on a linked object. Each update measures the twist since the previous frame, starting from
 * the direction BeginInteraction records.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
	public class CannonScrewHorizontal : FVRInteractiveObject
	{
		public override void Awake()
		{
			base.Awake();
			this.lastHandRight = Vector3.zero;
		}

		public override void BeginInteraction(FVRViveHand hand)
		{
			base.BeginInteraction(hand);
			this.lastHandRight = Vector3.ProjectOnPlane(hand.Input.FilteredRight, base.transform.right);
		}

		public override void UpdateInteraction(FVRViveHand hand)
		{
			base.UpdateInteraction(hand);
			if (!base.IsHeld)
			{
				return;
			}
			Vector3 handRight = Vector3.ProjectOnPlane(hand.Input.FilteredRight, base.transform.right).normalized;
			Vector3 from = Vector3.ProjectOnPlane(this.lastHandRight, base.transform.right).normalized;
			float twist = Mathf.Atan2(Vector3.Dot(base.transform.right, Vector3.Cross(from, handRight)), Vector3.Dot(from, handRight)) * Mathf.Rad2Deg;
			// Twist is capped at 15 degrees per frame either way, so a large jump between frames
			// turns the wheel and the object only by that much.
			twist = Mathf.Clamp(twist, -15f, 15f);
			this.m_wheelRot += twist;
			// The wheel angle wraps into 0 to 360, so 350 plus 15 becomes 5.
			this.m_wheelRot = Mathf.Repeat(this.m_wheelRot, 360f);
			Vector3 localEulerAngles = base.transform.localEulerAngles;
			localEulerAngles.x = this.m_wheelRot;
			base.transform.localEulerAngles = localEulerAngles;
			// Traverse accumulates scaled twist, so 10 degrees of wheel with multiplier 0.5 yaws
			// the object 5 degrees. Without ClampTraverse the traverse is unbounded and does not
			// wrap.
			float traverseDelta = twist * this.TraverseMultiplier;
			this.m_traverseRot += traverseDelta;
			if (this.ClampTraverse)
			{
				this.m_traverseRot = Mathf.Clamp(this.m_traverseRot, this.TraverseLimits.x, this.TraverseLimits.y);
			}
			if (this.ObjectToRotate != null)
			{
				Vector3 objectEulerAngles = this.ObjectToRotate.localEulerAngles;
				objectEulerAngles.y = this.m_traverseRot;
				this.ObjectToRotate.localEulerAngles = objectEulerAngles;
			}
			this.lastHandRight = handRight;
		}

		private Vector3 lastHandRight;

		private float m_wheelRot;

		private float m_traverseRot;

		[Header("Gun Traverse")]
		public Transform ObjectToRotate;

		public float TraverseMultiplier = 0.5f;

		public bool ClampTraverse = false;

		public Vector2 TraverseLimits = new UnityEngine.Vector2(-45f, 45f);
	}
}
