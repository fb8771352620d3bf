/*
 * Drives a chain-fed firearm whose chamber advances one step per trigger pull. While held
 * normally, UpdateInteraction reads the trigger, moves the chain links, then UpdateFiringPin fires
 * past a high threshold and rearms below a lower one. GuycotTrigger calls ToggleSafety and
 * ToggleLoadingGate, which decide whether a pull fires and which chamber can be loaded.
 */
namespace DalteNo
{
    using UnityEngine;
    using FistVR;
    using System.Linq;

    public class Guycot : FVRFireArm
    {
        [Header("Guycot Params")]
        public Transform Trigger;
        private float m_triggerFloat;
        public float TriggerForward;
        public float TriggerRearward;
        public Transform FiringPin;
        public float PinForward;
        public float PinSafety;
        public float PinRearward;
        public Transform Safety;
        public float SafetyOff;
        public Transform LoadingGate;
        public Transform LoadingGateClosed;
        public Transform LoadingGateOpen;

        /// <summary>
        /// UpdateFiringPin steps this by one, modulo Chambers.Length, before firing;
        /// PrevChamberIndex keeps the old value so the chain can blend between the two poses.
        /// </summary>
        public int ChamberIndex;
        private int PrevChamberIndex;
        public FVRFireArmChamber[] Chambers;

        public Transform[] Bucket;
        public Transform[] Linkage;
        /// <summary>
        /// Filled by CalculatePoses and indexed modulo Bucket.Length, so each needs at least as
        /// many entries as Bucket.
        /// </summary>
        public Vector3[] BucketLocalPos;
        public Quaternion[] BucketLocalRot;
        public Vector3[] LinkageLocalPos;
        public Quaternion[] LinkageLocalRot;
        public float TriggerFiringThreshold = 0.85f;
        /// <summary>
        /// After a shot at 0.85 the trigger must fall to 0.35 or less before another shot can
        /// happen.
        /// </summary>
        public float TriggerResetThreshold = 0.35f;
        private bool IsTriggerResetting = false;
        public bool isOnSafe = false;
        public bool isGateOpen = false;


        public void ToggleSafety()
        {
            isOnSafe = !isOnSafe;
            // On safe the lever sits at zero rotation; off it turns SafetyOff degrees about local
            // X.
            if (isOnSafe)
            {
                Safety.localEulerAngles = new Vector3(0f, 0f, 0f);
            }
            else
            {
                Safety.localEulerAngles = new Vector3(SafetyOff, 0f, 0f);
            }
            PlayAudioEvent(FirearmAudioEventType.Safety, 1f);
        }

        public void ToggleLoadingGate()
        {
            isGateOpen = !isGateOpen;
            if (isGateOpen) {
                LoadingGate.localPosition = LoadingGateOpen.localPosition;
            }
            else
            {
                LoadingGate.localPosition = LoadingGateClosed.localPosition;
            }

            PlayAudioEvent(FirearmAudioEventType.BreachOpen, 1f);  // Play click sound or any other feedback
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Under the alternate grip nothing is read or moved, so trigger, chain and pin keep
            // their last state.
            if (IsAltHeld == true)
            {
            }
            else
            {
                m_triggerFloat = hand.Input.TriggerFloat;
                // The chain update runs first, so it sees IsTriggerResetting as the previous frame
                // left it.
                UpdateChainLogic();
                UpdateFiringPin();
                foreach (FVRFireArmChamber c in Chambers) {
                    c.IsAccessible = false;
                }
                if (isGateOpen) {
                    // Only the chamber ten slots behind the current one can be loaded; e.g. 40
                    // chambers and ChamberIndex 3 give (3 - 10 + 40) % 40 = 33.
                    int index = ((ChamberIndex - 10 + Chambers.Length) % Chambers.Length);
                    Chambers[index].IsAccessible = true;
                }
            }
        }

        public void Fire()
        {
            IsTriggerResetting = true;
            // An empty chamber still uses up the pull: the index has already advanced and only the
            // shot is skipped.
            if (Chambers[ChamberIndex].IsFull)
            {
                Chambers[ChamberIndex].Fire();
                Fire(Chambers[ChamberIndex], GetMuzzle(), true, 1f, -1f);
                FireMuzzleSmoke();
                bool isStabilized = IsTwoHandStabilized();
                bool hasHandGuard = AltGrip != null;
                bool isBraced = IsShoulderStabilized();
                this.Recoil(isStabilized, hasHandGuard, isBraced);
                PlayAudioGunShot(Chambers[ChamberIndex].GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
                // With infinite ammo the round is marked unspent and stays loaded; otherwise the
                // chamber is emptied.
                if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                {
                    Chambers[ChamberIndex].IsSpent = false;
                    Chambers[ChamberIndex].UpdateProxyDisplay();
                }
                else
                {
                    Chambers[ChamberIndex].SetRound(null, false);
                }
            }
        }

        public void UpdateChainLogic()
        {
            int count = Bucket.Length;

            // Normal input-based interpolation from 0 to its maximum value
            float rate = Mathf.InverseLerp(0, TriggerFiringThreshold, m_triggerFloat);

            // While the trigger is resetting, hold the chain at its new position
            if (IsTriggerResetting && m_triggerFloat > 0f)
            {
                // Rate 0 puts each link at its pose for PrevChamberIndex.
                rate = 0f;
            }

            for (int i = 0; i < count; i++)
            {
                // With 4 links, Prev 3 and current 0, link 1 blends from pose 0 to pose 1; trigger
                // 0.425 against threshold 0.85 gives rate 0.5, halfway.
                int from = (i + PrevChamberIndex) % count;
                int to = (i + ChamberIndex) % count;

                Bucket[i].localPosition = Vector3.Lerp(BucketLocalPos[from], BucketLocalPos[to], rate);
                Linkage[i].localPosition = Vector3.Lerp(LinkageLocalPos[from], LinkageLocalPos[to], rate);
                Bucket[i].localRotation = Quaternion.Slerp(BucketLocalRot[from], BucketLocalRot[to], rate);
                Linkage[i].localRotation = Quaternion.Slerp(LinkageLocalRot[from], LinkageLocalRot[to], rate);
            }
        }

        public void UpdateFiringPin()
        {
            float rate = Mathf.InverseLerp(0, TriggerFiringThreshold, m_triggerFloat);
            Trigger.localPosition = new Vector3(0, 0, Mathf.Lerp(TriggerForward, TriggerRearward, rate));
            if (!IsTriggerResetting && m_triggerFloat >= TriggerFiringThreshold)
            {
                IsTriggerResetting = true;
                PrevChamberIndex = ChamberIndex;
                // Advancing before calling Fire means Fire uses the newly current chamber.
                ChamberIndex = (ChamberIndex + 1) % this.Chambers.Length;
                PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
                if (!isOnSafe) {
                    Fire();
                }
            }
            if (IsTriggerResetting && m_triggerFloat <= TriggerResetThreshold)
            {
                IsTriggerResetting = false;
                PlayAudioEvent(FirearmAudioEventType.TriggerReset, 1f);
            }
            // Start Firing Pin retraction only when it's not resetting
            if (!IsTriggerResetting)
            {
                // Outside the reset the pin draws back with the trigger from its safety or forward
                // rest toward PinRearward.
                if (isOnSafe) {
                    FiringPin.localPosition = new Vector3(0, 0, Mathf.Lerp(PinSafety, PinRearward, rate));
                }
                else {
                    FiringPin.localPosition = new Vector3(0, 0, Mathf.Lerp(PinForward, PinRearward, rate));
                }
            }
            else
            {
                // Keep Firing Pin forward during the reset process
                FiringPin.localPosition = new Vector3(0, 0, isOnSafe ? PinSafety : PinForward);
            }
        }

        /// <summary>
        /// Run from the component's context menu to copy each link's current transform into the
        /// pose arrays.
        /// </summary>
        [ContextMenu("CalculatePoses")]
        public void CalculatePoses()
        {
            for (int i = 0; i < Chambers.Length; i++)
            {
                BucketLocalPos[i] = Bucket[i].localPosition;
                BucketLocalRot[i] = Bucket[i].localRotation;
                LinkageLocalPos[i] = Linkage[i].localPosition;
                LinkageLocalRot[i] = Linkage[i].localRotation;
                if (i > 39) { break; }
            }
        }
    }
}
