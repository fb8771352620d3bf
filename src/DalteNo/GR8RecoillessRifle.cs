/*
 * A single-chamber firearm whose chamber can be reached only while the tail latch is open and
 * which can fire only while that latch is closed. UpdateInteraction reads the hand's trigger and
 * tracks a reset, so each full pull calls TryToFire once. FVRUpdate copies the latch state onto
 * chamber access and poses the trigger. The shell slider and the latch reach into this class for
 * Chamber, TailLatch and ShellInsertEject. The shell slider calls FixCOM after it loads or ejects
 * a shell, to reapply the center of mass.
 */
using UnityEngine;
using FistVR;

namespace DalteNo
{
    public class GR8RecoillessRifle : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public GR8ShellInsertEject ShellInsertEject;
        public GR8TailLatch TailLatch;
        public float ZThreshold = 0.01f;

        private float m_curZ;
        private float m_tarZ;

        public Transform Trigger;
        public float Trigger_ForwardValue;
        public float Trigger_RearwardValue;
        private float m_triggerFloat;
        private float m_lastTriggerFloat;
        private bool m_hasTriggerReset;
        public float TriggerFiringThreshold = 0.8f;
        public float TriggerResetThreshold = 0.4f;

        public AudioEvent AudEvent_BackSound;

        public Transform COM;

        public override void Awake()
        {
            base.Awake();
            FChambers.Add(Chamber);
            // The rigidbody's center of mass is placed at the COM marker's local position.
            RootRigidbody.centerOfMass = COM.localPosition;
        }

        public void FixCOM()
        {
            RootRigidbody.centerOfMass = COM.localPosition;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (TailLatch.LState == GR8TailLatch.CGLatchState.Open)
            {
                Chamber.IsAccessible = true;
            }
            else
            {
                Chamber.IsAccessible = false;
            }

            // The trigger transform is only rewritten after a change above 0.0001. A value of 0.5
            // rotates it halfway between the forward and rearward values on X.
            if (Mathf.Abs(m_triggerFloat - m_lastTriggerFloat) > 0.0001f)
            {
                m_lastTriggerFloat = m_triggerFloat;
                SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), InterpStyle.Rotation, Axis.X);
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            // While the gun is held by its alternate grip, the trigger reads as zero, so that grip
            // can neither fire nor reset.
            if (IsAltHeld)
            {
                m_triggerFloat = 0;
                return;
            }

            // Until the base flag m_hasTriggeredUpSinceBegin is set, the trigger reads 0.
            if (m_hasTriggeredUpSinceBegin)
            {
                m_triggerFloat = hand.Input.TriggerFloat;
            }
            else
            {
                m_triggerFloat = 0;
            }

            // Pulling to 0.85 fires once, with the default 0.8 threshold. The trigger must then
            // drop to 0.4 or below to rearm, and the reset sound plays at that point.
            if (!m_hasTriggerReset && m_triggerFloat <= TriggerResetThreshold)
            {
                m_hasTriggerReset = true;
                base.PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1.0f);
            }

            if (m_hasTriggeredUpSinceBegin == true && m_triggerFloat >= TriggerFiringThreshold && TailLatch.LState == GR8TailLatch.CGLatchState.Closed && m_hasTriggerReset == true)
            {
                // The reset is cleared before firing, so holding the trigger past the threshold
                // cannot fire again.
                m_hasTriggerReset = false;
                this.TryToFire();
            }
        }

        private void TryToFire()
        {
            base.PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
            // The hammer sound plays even when Chamber.Fire returns false. In that case no shot,
            // smoke or recoil follows.
            if (!this.Chamber.Fire())
            {
                return;
            }
            base.PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
            base.Fire(this.Chamber, this.GetMuzzle(), true, 1f, -1f);
            FireMuzzleSmoke();

            // A second gunshot sound is placed at the tail latch, apart from the muzzle report.
            SM.PlayCoreSound(FVRPooledAudioType.GunShot, AudEvent_BackSound, TailLatch.transform.position);

            // Recoil is passed the three stabilization flags: two hands, alternate grip present,
            // and shoulder.
            bool twoHandStabilized = this.IsTwoHandStabilized();
            bool foregripStabilized = base.AltGrip != null;
            bool shoulderStabilized = this.IsShoulderStabilized();

            this.Recoil(twoHandStabilized, foregripStabilized, shoulderStabilized, null, 1f);
        }
    }
}
