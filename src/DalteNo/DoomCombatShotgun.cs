/*
 * Adds two modes to a tube-fed shotgun, each driven by whether an attachment sits on its mount. In
 * burst mode, a press charges for ChargeTime, then the gun switches to automatic and goes back to
 * pump after three counted shots. In launcher mode, a press rewrites the chambered round into a
 * single grenade projectile. After that shot a cooldown runs, and the next chambered round gets
 * the recorded shell stats back. Shot counting comes from the scene's ShotFiredEvent, which is
 * subscribed in Awake and removed in OnDestroy.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class DoomCombatShotgun : MonoBehaviour {

        public TubeFedShotgun Shotgun;

        [Header("Launcher")]
        public FVRFireArmAttachmentMount MountL;

        public AudioEvent EnableSound;

        public AudioEvent RechargeSound;

        public GameObject GrenadeProjPrefab;

        public float Cooldown = 2f;

        /// <summary>
        /// Seconds left before the launcher can load again. It only counts down while launcher mode
        /// is handled each frame.
        /// </summary>
        private float curCooldown = 0f;

        /// <summary>
        /// Starts false, so the first launcher frame with no cooldown sets it and plays the
        /// recharge sound.
        /// </summary>
        private bool LauncherIsReady = false;

        /// <summary>
        /// True from LoadGrenade until the grenade shot. It blocks loading a second grenade onto
        /// the same round.
        /// </summary>
        private bool GrenadeLoaded = false;

        private bool LauncherModeEnabled;
        private float oldSpread;
        private GameObject oldProjectile;
        /// <summary>
        /// Zero means the shell stats have not been captured yet.
        /// </summary>
        private int oldProjectileCount;
        /// <summary>
        /// Set by the grenade shot and cleared once LoadShell has reset the next chambered round.
        /// </summary>
        private bool ReadyToReplaceRound = false;

        [Header("Burst")]
        public FVRFireArmAttachmentMount MountB;
        public AudioEvent ChargeSound;
        public AudioEvent BurstOffSound;

        public GameObject[] Indicators;

        /// <summary>
        /// Seconds between the press and the start of the burst. While curChargeTime is above zero,
        /// a charge is in progress.
        /// </summary>
        public float ChargeTime;
        private float curChargeTime;


        private bool isBursting;
        private int ShotsFired;
        private bool BurstModeEnabled;

        /// <summary>
        /// Each mode follows whether its mount holds an attachment. Burst is handled first, and
        /// each mode hides the other mode's mount until its own attachment comes off.
        /// </summary>
        private void Update() {
            if (MountB.AttachmentsList.Count > 0 && !BurstModeEnabled) {
                BurstModeEnabled = true;
            }
            if (MountB.AttachmentsList.Count == 0 && BurstModeEnabled) {
                BurstModeEnabled = false;
                MountL.gameObject.SetActive(true);
            }
            if (MountL.AttachmentsList.Count > 0 && !LauncherModeEnabled) {
                LauncherModeEnabled = true;
            }
            if (MountL.AttachmentsList.Count == 0 && LauncherModeEnabled) {
                LauncherModeEnabled = false;
                MountB.gameObject.SetActive(true);
            }
            
            if (BurstModeEnabled) {
                HandleBurstMode();
            }
            if (LauncherModeEnabled) {
                HandleLauncherMode();
            }
            // Records the normal shell's spread, projectile and count from the first chambered
            // round, once (a shell fires at least one projectile). LoadShell restores them after a
            // grenade.
            if (oldProjectileCount == 0 && Shotgun.Chamber.m_round != null) {
                oldSpread = Shotgun.Chamber.m_round.ProjectileSpread;
                oldProjectile = Shotgun.Chamber.m_round.BallisticProjectilePrefab;
                oldProjectileCount = Shotgun.Chamber.m_round.NumProjectiles;
            }
        }

        public void HandleBurstMode(){
            MountL.gameObject.SetActive(false);
            // A press charges for ChargeTime; then a burst starts in automatic, and ShotFired ends it.
            if (curChargeTime > 0) {
                curChargeTime -= Time.deltaTime;
                if (curChargeTime <= 0) {
                    isBursting = true;
                    ShotsFired = 0;
                    ModeSwap();
                }
                // Returning here ignores input during a charge, so another press cannot restart
                // it.
                return;
            }
            FVRViveHand hand = Shotgun.m_hand;
            if (hand == null || Shotgun.IsAltHeld || isBursting) {
                return;
            }
            // Streamlined hands use the AX button. Otherwise a touchpad press must have magnitude
            // over 0.2 and lie within 45 degrees of straight down. For example, (0.3, -0.3) is
            // exactly 45 degrees and counts, while (0.5, -0.2) is about 68 degrees and does not.
            if ((hand.IsInStreamlinedMode && hand.Input.AXButtonDown) || (!hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) <= 45f)) {
                curChargeTime = ChargeTime;
                SM.PlayCoreSound(FVRPooledAudioType.NextShotToggle, ChargeSound, transform.position);
                foreach (GameObject indicator in Indicators) {
                    indicator.SetActive(true);
                }
            }
        }

        public void HandleLauncherMode() {
            MountB.gameObject.SetActive(false);
            // Readiness is checked before the decrement. With Cooldown 2, the launcher becomes
            // ready on the first frame after the countdown reaches zero or below.
            if (curCooldown <= 0 && !LauncherIsReady) {
                LauncherIsReady = true;
                SM.PlayCoreSound(FVRPooledAudioType.NextShotToggle, RechargeSound, transform.position);
            }
            if (curCooldown > 0) {
                curCooldown -= Time.deltaTime;
            }
            // The shell stats go back only when the bolt is forward with a round chambered, so the
            // round left after the grenade shot is the one reset.
            if (ReadyToReplaceRound && Shotgun.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward && Shotgun.Chamber.IsFull) {
                LoadShell();
                ReadyToReplaceRound = false;
            }
            FVRViveHand hand = Shotgun.m_hand;
            if (hand == null || Shotgun.IsAltHeld) {
                return;
            }
            // A grenade needs a chambered round to rewrite, and only one can be loaded at a time.
            if (!LauncherIsReady || GrenadeLoaded || !Shotgun.Chamber.IsFull) {
                return;
            }
            if ((hand.IsInStreamlinedMode && hand.Input.AXButtonDown) || (!hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) <= 45f)) {
                LoadGrenade();
            }
        }

        public void LoadShell() {
            // Both methods change the round already in the chamber in place, rather than swapping
            // it.
            FVRFireArmRound round = Shotgun.Chamber.GetRound();
            round.ProjectileSpread = oldSpread;
            round.BallisticProjectilePrefab = oldProjectile;
            round.ProjectilePrefab = oldProjectile;
            round.NumProjectiles = oldProjectileCount;
        }

        public void LoadGrenade() {
            FVRFireArmRound round = Shotgun.Chamber.GetRound();
            // Zero spread and one projectile make the shot a single grenade. Both prefab fields
            // are set so the round uses the grenade either way.
            round.ProjectileSpread = 0;
            round.BallisticProjectilePrefab = GrenadeProjPrefab;
            round.ProjectilePrefab = GrenadeProjPrefab;
            round.NumProjectiles = 1;
            SM.PlayCoreSound(FVRPooledAudioType.NextShotToggle, EnableSound, transform.position);
            GrenadeLoaded = true;
        }

        public void Awake() {
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired;
        }

        public void OnDestroy() {
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }

        private void ShotFired(FVRFireArm firearm) {
            // The event fires for every firearm in the scene, so shots from other guns are
            // ignored.
            if (firearm == Shotgun) {
                if (BurstModeEnabled) {
                    if (isBursting) {
                        ShotsFired += 1;
                        // ShotsFired is reset to 0 when the burst starts. Shots 1 and 2 return
                        // early, and shot 3 ends the burst.
                        if (ShotsFired > 2) {
                            isBursting = false;
                            ModeSwap();
                            SM.PlayCoreSound(FVRPooledAudioType.NextShotToggle, BurstOffSound, transform.position);
                            foreach (GameObject indicator in Indicators) {
                                indicator.SetActive(false);
                            }
                        }
                        else {
                            // While a burst continues, the launcher handling below is skipped for
                            // that shot.
                            return;
                        }
                    }
                }
                if (LauncherModeEnabled) {
                    // The ReadyToReplaceRound guard stops a second shot from restarting the
                    // cooldown before the shell has been reset.
                    if (GrenadeLoaded && !ReadyToReplaceRound) {
                        curCooldown = Cooldown;
                        LauncherIsReady = false;
                        GrenadeLoaded = false;
                        ReadyToReplaceRound = true;
                    }
                }
            }
        }
        /// <summary>
        /// Toggles between pump and automatic, locking the handle in automatic and unlocking it in
        /// pump. A burst calls this once at its start and once at its end.
        /// </summary>
        private void ModeSwap() {
            if (Shotgun.Mode == TubeFedShotgun.ShotgunMode.PumpMode) {
                Shotgun.Mode = TubeFedShotgun.ShotgunMode.Automatic;
                if (Shotgun.HasHandle) {
                    Shotgun.Handle.LockHandle();
                }
            }
            else {
                Shotgun.Mode = TubeFedShotgun.ShotgunMode.PumpMode;
                if (Shotgun.HasHandle) {
                    Shotgun.Handle.UnlockHandle();
                }
            }
        }
    }
}
