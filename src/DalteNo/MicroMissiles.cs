/*
 * Adds a secondary launcher to an open-bolt firearm and toggles between it and the gun's own
 * magazine and muzzle. Update reads the holding hand's input and calls SwapFiremodes, which swaps
 * the gun's Magazine and MuzzlePos references and turns grab triggers off or on. FixedUpdate
 * animates the launcher's height through UpdatePosition while IsMoving is set, and it refills the
 * launcher magazine one round at a time. OrigMuzzle and OldMag are captured when launcher mode is
 * entered and restored when it is left.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MicroMissiles : MonoBehaviour
    {
        public OpenBoltReceiver Gun;
        public Transform LauncherMuzzle;
        /// <summary>
        /// The gun's own muzzle, captured only when launcher mode is entered and put back when it
        /// is left.
        /// </summary>
        Transform OrigMuzzle;
        public FVRFireArmMagazine LauncherMag;
        FVRFireArmMagazine OldMag;
        public Transform Launcher;
        public FireArmRoundClass RoundType;

        public float LauncherRaiseLowerSpeed = 4f;
        public float LauncherRefillTime = 1f;
        /// <summary>
        /// Countdown in seconds to the next refill round. It resets to LauncherRefillTime while the
        /// launcher is firing or full.
        /// </summary>
        float curRefillTimer = 1f;

        bool LauncherMode = false;
        bool LauncherUp = false;

        bool IsMoving = false;

        float lerp = 0f;
        public float LauncherYUp;

        public GameObject MagTrigger;
        public GameObject BeltGrabTrigger;
        public FVRFirearmBeltDisplayData DD;

        public AudioEvent AudioLauncherUp;
        public AudioEvent AudioLauncherDown;
        private void Update()
        {
            FVRViveHand Hand = Gun.m_hand;
            if (Hand != null)
            {
                // Hands in streamlined mode use the B/Y button. Otherwise a touchpad press counts
                // only when the touch point is more than 0.2 from the center and within 45 degrees
                // of left; for example, axes (-0.5, 0.3) lie about 31 degrees off left, so the
                // press swaps modes.
                if ((Hand.IsInStreamlinedMode && Hand.Input.BYButtonDown)
                    || (!Hand.IsInStreamlinedMode && Hand.Input.TouchpadDown 
                    && Hand.Input.TouchpadAxes.magnitude > 0.2f
                    && Vector2.Angle(Hand.Input.TouchpadAxes, Vector2.left) <= 45f))
                {
                    SwapFiremodes();
                }
            }
        }

        private void FixedUpdate()
        {
            if (IsMoving)
            {
                UpdatePosition();
            }
            UpdateMagRefillLogic();
        }
        
        public void UpdateMagRefillLogic()
        {
            LauncherMag.UpdateBulletDisplay();
            // While the trigger is held past the firing threshold in launcher mode, the timer is
            // held at full, so refilling starts only after the trigger is released.
            if (Gun.m_hand != null && Gun.m_hand.Input.TriggerFloat >= Gun.TriggerFiringThreshold && LauncherMode)
            {
                curRefillTimer = LauncherRefillTime;
                return;
            }   
            // Refills up to six rounds. With LauncherRefillTime 1, an empty launcher magazine is
            // back to six rounds about six seconds after firing stops.
            if (LauncherMag.m_numRounds < 6)
            {
                curRefillTimer -= Time.fixedDeltaTime;
                if (curRefillTimer <= 0f)
                {
                    LauncherMag.AddRound(RoundType, false, true);
                    curRefillTimer = LauncherRefillTime;
                }
            }
            else
            {
                curRefillTimer = LauncherRefillTime;
            }
        }
        
        public void SwapFiremodes()
        {
            // References are captured only on entry, because in launcher mode Gun.Magazine holds
            // the launcher magazine and MuzzlePos holds the launcher muzzle.
            if (!LauncherMode)
            {
                OrigMuzzle = Gun.MuzzlePos;
                OldMag = Gun.Magazine;
            }

            LauncherMode = !LauncherMode;
            Gun.PlayAudioEvent(FirearmAudioEventType.Safety, 1f);
            IsMoving = true;

            Gun.Bolt.ImpartFiringImpulse();
            if (LauncherMode)
            {
                // Deactivate old mag grab trigger, so you don't grab it when grabbing the launcher.
                if (OldMag != null)
                {
                    OldMag.BeltGrabTrigger.gameObject.SetActive(false);
                }

                DD.ForceRelease();
                Gun.Magazine = null;        // Clear reference to mag to avoid missing reference.
                
                // Update muzzle
                Gun.MuzzlePos = LauncherMuzzle;
                Gun.UpdateCurrentMuzzle();

                // Reclaim launcher mag.
                Gun.Magazine = LauncherMag;     // Connect launcher mag
                MagTrigger.SetActive(false);    // Deactivate grabbing mag for launcher
                BeltGrabTrigger.SetActive(false);
                Gun.PlayAudioAsHandling(AudioLauncherUp, transform.position);
            }
            if (!LauncherMode)
            {
                // The magazine reference is cleared before the muzzle is swapped back, and it is
                // reconnected afterward only if a magazine was recorded on entry.
                Gun.Magazine = null;
                Gun.MuzzlePos = OrigMuzzle;
                Gun.UpdateCurrentMuzzle();
                Gun.PlayAudioAsHandling(AudioLauncherDown, transform.position);

                if (OldMag != null)
                {
                    Gun.Magazine = OldMag; // Original Magazine
                    OldMag.BeltGrabTrigger.gameObject.SetActive(true);
                    // The belt display flags are reset to ungrabbed and connected before
                    // PullPushBelt and UpdateProxyRounds run against the restored magazine.
                    DD.m_isBeltGrabbed = false;
                    DD.m_isStraightAngle = false;
                    DD.Firearm.ConnectedToBox = true;
                    DD.Firearm.HasBelt = true;
                    DD.PullPushBelt(OldMag, DD.BeltCapacity);
                    DD.UpdateProxyRounds(0);
                    Gun.UpdateCurrentMuzzle();
                }

                MagTrigger.SetActive(true);
                BeltGrabTrigger.SetActive(true);
            }
        }
        
        public void UpdatePosition()
        {
            // lerp grows by LauncherRaiseLowerSpeed times the step time and blends from the
            // current height, so the launcher moves fast at first and slows as it nears the end.
            // At speed 4 with 0.02 second steps, lerp reaches 1 after 13 steps.
            lerp += LauncherRaiseLowerSpeed * Time.deltaTime;
            lerp = Mathf.Clamp01(lerp);
            float y = Launcher.localPosition.y;
            float targetY = LauncherMode ? LauncherYUp : 0f;
            Vector3 newPos = Launcher.localPosition;
            newPos.y = Mathf.Lerp(y, targetY, lerp);
            Launcher.localPosition = newPos;

            // Within 0.005 of the target the move ends; LauncherUp records the final state and
            // lerp resets for the next toggle.
            if (Mathf.Abs(newPos.y - targetY) < 0.005f)
            {
                LauncherUp = LauncherMode;
                IsMoving = false;
                lerp = 0f;
            }
        }
    }
}
