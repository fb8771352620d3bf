/*
 * Implements a shotgun with a rotating cylinder wound in 60-degree steps and a sliding barrel. The
 * barrel is pulled back and locked, then released by the trigger to run forward and fire.
 * WindingStage picks FiringChamber and ExposedChamber from Chambers at that index and the next.
 * FVRUpdate animates the cylinder toward its target angle and changes the stage only when the
 * rotation arrives. A successful shot ejects the exposed round and recocks the barrel, which in
 * turn unwinds the cylinder one step.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class BeckerShotgun : FVRFireArm
    {
        [Header("Becker Parts")]
        public Transform Trigger;
        public float Trigger_ForwardValue;
        public float Trigger_RearwardValue;
        public FVRPhysicalObject.Axis TriggerAxis;
        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        /// <summary>
        /// This is the last trigger pull from 0 to 1, used to place the trigger between its forward
        /// and rearward values.
        /// </summary>
        private float m_triggerFloat;

        public Transform Safety;
        public float SafetyOn;
        public bool IsSafetyOn = true;

        public Transform Cylinder;
        public bool HammerCocked = false;
        /// <summary>
        /// These hold the cylinder's tracked z rotation in degrees and the angle it is turning
        /// toward, shared by the winding and unwinding animation.
        /// </summary>
        private float currentAngle;
        private float targetAngle;
        public float WindingRate;
        public AudioEvent WindingSound;
        public float UnwindingRate;
        public AudioEvent UnwindingSound;
        private bool IsWinding = false;
        private bool IsUnwinding = false;
        /// <summary>
        /// FiringChamber is Chambers[WindingStage] and ExposedChamber is Chambers[WindingStage +
        /// 1], so the array needs one more entry than the highest stage reached.
        /// </summary>
        public FVRFireArmChamber[] Chambers;
        public FVRFireArmChamber FiringChamber;
        public FVRFireArmChamber ExposedChamber;
        public Transform EjectionPosition;
        public Vector3 EjectionVelocity;
        public Vector3 EjectionSpin;
        public int WindingStage;

        public BeckerShotgunBarrel Barrel;



        public override void Awake()
        {
            base.Awake();
            if (Cylinder != null)
            {
                currentAngle = Cylinder.localEulerAngles.z;
                
            }
        }



        public override void FVRUpdate()
        {
            base.FVRUpdate();

            if (IsWinding)
            {
                // The cylinder turns at WindingRate degrees per second; at a rate of 120, one
                // 60-degree step takes half a second.
                currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, WindingRate * Time.deltaTime);
                Cylinder.localRotation = Quaternion.Euler(0, 0, currentAngle);

                // Within 0.1 degrees the step counts as done, and only then do the stage and
                // chambers advance.
                if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle)) < 0.1f)
                {
                    IsWinding = false;
                    WindingStage++;
                    FiringChamber = Chambers[WindingStage];
                    ExposedChamber = Chambers[WindingStage + 1];
                }
            }
            if (IsUnwinding)
            {
                currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, UnwindingRate * Time.deltaTime);
                Cylinder.localRotation = Quaternion.Euler(0, 0, currentAngle);

                if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle)) < 0.1f)
                {
                    IsUnwinding = false;
                    WindingStage--;
                    FiringChamber = Chambers[WindingStage];
                    ExposedChamber = Chambers[WindingStage + 1];
                }
            }
        }

        public void WindCylinder()
        {
            if (IsWinding || WindingStage > 5)
                return;

            float windAmount = 60f;
            targetAngle = currentAngle + windAmount;
            IsWinding = true;
            SM.PlayGenericSound(WindingSound, transform.position);
        }

        public void UnwindCylinder()
        {
            // Stage 0 is fully unwound, so there is nothing to step back.
            if (IsUnwinding || WindingStage == 0)
                return;

            float windAmount = 60f;
            targetAngle = currentAngle - windAmount;
            IsUnwinding = true;
            SM.PlayGenericSound(UnwindingSound, transform.position);
        }


        public void Fire()
        {
            // The hammer sound plays on every release, whether or not a round goes off.
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);

            if (FiringChamber.IsFull && !FiringChamber.IsSpent)
            {
                FiringChamber.Fire();
                base.Fire(this.FiringChamber, this.GetMuzzle(), true, 1f, -1f);
                this.FireMuzzleSmoke();
                bool twoHandStabilized = base.IsTwoHandStabilized();
                bool foregripStabilized = base.AltGrip != null;
                bool shoulderStabilized = base.IsShoulderStabilized();
                this.Recoil(twoHandStabilized, foregripStabilized, shoulderStabilized, null, 1f);
                this.PlayAudioGunShot(this.FiringChamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
                if (GM.CurrentSceneSettings.IsAmmoInfinite || GM.CurrentPlayerBody.IsInfiniteAmmo)
                {
                    // With infinite ammo, the round is marked unspent again so the same chamber
                    // can fire next time.
                    FiringChamber.IsSpent = false;
                    FiringChamber.UpdateProxyDisplay();
                }
                EjectExposedChamber();


                // RecockBarrel locks the barrel back and calls UnwindCylinder, so each shot steps
                // the cylinder back one stage.
                Barrel.RecockBarrel();
            }
            else
            {
                // A dry or spent chamber still steps the cylinder back.
                UnwindCylinder();
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            //Trigger stuffs
            m_triggerFloat = hand.Input.TriggerFloat;
            if (Trigger != null)
            {
                SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, m_triggerFloat), TriggerInterpStyle, TriggerAxis);
            }


            if (!IsAltHeld)
            {
                // m_hasTriggeredUpSinceBegin stops a trigger that was already held at the grab
                // from releasing the barrel.
                if (hand.Input.TriggerDown && m_hasTriggeredUpSinceBegin)
                {
                    // The barrel is released only when it is locked back and the safety is off.
                    if (!Barrel.IsLocked || IsSafetyOn)
                    {
                        return;
                    }
                    Barrel.ReleaseBarrel();
                }
            }

            // A left touchpad press or the BY button toggles the safety.
            if (hand.IsInStreamlinedMode && hand.Input.BYButtonDown || !hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) <= 45f)
            {
                SwapFiremodes();

            }
        }

        public void SwapFiremodes()
        {
            IsSafetyOn = !IsSafetyOn;
            if (IsSafetyOn)
                Safety.localEulerAngles = new Vector3(SafetyOn, 0f, 0f);
            else
                Safety.localEulerAngles = new Vector3(0f, 0f, 0f);

            this.PlayAudioEvent(FirearmAudioEventType.Safety, 1f);
        }




        public void EjectExposedChamber()
        {
            // Ejection velocity and spin are given in the gun's local axes and turned into world
            // space here.
            if (ExposedChamber.IsFull)
                ExposedChamber.EjectRound(EjectionPosition.position,
                    this.transform.right * EjectionVelocity.x + this.transform.up *  EjectionVelocity.y + this.transform.forward * EjectionVelocity.z,
                    this.transform.right * EjectionSpin.x + this.transform.up * EjectionSpin.y + this.transform.forward * EjectionSpin.z, EjectionPosition.position, 
                    EjectionPosition.rotation, false);
        }

    }
}
