/*
 * Tests for the closed-bolt scripts. Each test calls Host.Scene first and builds an inactive gun
 * through Gun. It attaches one script and sets that script's fields, and only then activates the
 * gun with Host.On. From there it either calls the script's interaction methods directly or sets
 * hand input and steps frames with Host.Run. The assertions read what the gun records:
 * AudioEvents, Shots, Recoils, HandlingSounds and Bolt.Calls.
 */
using System.Linq;
using DalteNo;
using FistVR;
using UnityEngine;
using Xunit;
using Mode = FistVR.ClosedBoltWeapon.FireSelectorModeType;

namespace Scripts.Tests
{
    // The closed-bolt scripts of Plugin.cs.
    public class RifleTests
    {
        // A closed-bolt gun, still inactive, with a chamber, a bolt and the given selector modes.
        static ClosedBoltWeapon Gun(bool loaded, params Mode[] modes)
        {
            // Host.Gun returns the chamber through the out parameter. The loaded flag decides
            // whether that chamber starts with a round; the poke test passes false because it
            // needs an empty one.
            ClosedBoltWeapon gun = Host.Gun<ClosedBoltWeapon>(out FVRFireArmChamber chamber, loaded);
            gun.Chamber = chamber;
            gun.Bolt = Host.Make<ClosedBolt>(gun.transform);
            gun.Bolt.Weapon = gun;
            // Each requested mode becomes one FireSelectorMode entry, in the given order.
            // m_fireSelectorMode indexes this array, so setting it to 1 with (Safe, Single)
            // selects Single.
            gun.FireSelector_Modes = modes.Select(m => new ClosedBoltWeapon.FireSelectorMode { ModeType = m }).ToArray();
            return gun;
        }

        /// <summary>
        /// localEulerAngles comes back in the 0 to 360 range, so expected angles must be written
        /// that way.
        /// </summary>
        static float AngleX(Transform t) => t.localEulerAngles.x;

        [Fact]
        public void ClosedBoltSimpleClickSafety_TogglesSafeAndSingle()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Safe);
            var safety = Host.Make<ClosedBoltSimpleClickSafety>(gun.transform);
            safety.Gun = gun;
            safety.Safety = Host.Point(safety.transform);
            safety.SafetyOnSafetyOff = new Vector2(10f, 60f);
            // The safety's fields are wired before activation. Setting SafetyOnSafetyOff to (10,
            // 60) gives x as the on-safe angle and y as the off-safe angle.
            Host.On(gun);
            // The first press turns the Safe entry into Single and rotates the safety to 60. The
            // second press turns it back to Safe at 10. Each press adds one FireSelector audio
            // event.
            safety.SimpleInteraction(hand);
            Assert.Equal(Mode.Single, gun.FireSelector_Modes[0].ModeType);
            Assert.Equal(60f, AngleX(safety.Safety), 3);
            safety.SimpleInteraction(hand);
            Assert.Equal(Mode.Safe, gun.FireSelector_Modes[0].ModeType);
            Assert.Equal(10f, AngleX(safety.Safety), 3);
            Assert.Equal(new[] { FirearmAudioEventType.FireSelector, FirearmAudioEventType.FireSelector }, gun.AudioEvents);
        }

        [Fact]
        public void ClosedBoltSimpleClickSafetyAdvanced_SetsItsModeAndAngle()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Safe);
            var safety = Host.Make<ClosedBoltSimpleClickSafetyAdvanced>(gun.transform);
            safety.Gun = gun;
            safety.Safety = Host.Point(safety.transform);
            safety.Mode = Mode.Single;
            safety.RotAngle = 45f;
            Host.On(gun);
            // Both presses are made before anything is checked. The expected end state is the
            // configured Mode at RotAngle 45, with one selector sound per press.
            safety.SimpleInteraction(hand);
            safety.SimpleInteraction(hand);
            Assert.Equal(Mode.Single, gun.FireSelector_Modes[0].ModeType);
            Assert.Equal(45f, AngleX(safety.Safety), 3);
            Assert.Equal(2, gun.AudioEvents.Count(e => e == FirearmAudioEventType.FireSelector));
        }

        [Fact]
        public void ClosedBoltMagReleaseSelector_PoseFollowsSafe()
        {
            Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Safe, Mode.Single);
            var sel = Host.Make<ClosedBoltMagReleaseSelector>(gun.transform);
            sel.Gun = gun;
            sel.MagReleaseUnpress_Safe = Vector3.up;
            sel.MagReleaseUnpress_NotSafe = Vector3.right;
            Host.On(gun);
            // One frame with index 0 (Safe) selected gives the gun the safe unpress pose,
            // Vector3.up.
            Host.Run();
            Assert.Equal(Vector3.up, gun.MagReleaseUnpressed);
            // Selecting index 1 (Single) makes the next frame switch the pose to the not-safe
            // value, Vector3.right.
            gun.m_fireSelectorMode = 1;
            Host.Run();
            Assert.Equal(Vector3.right, gun.MagReleaseUnpressed);
        }

        [Fact]
        public void ClosedBoltRingTrigger_WaitsAfterShotThenFollowsTriggerAndCocks()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Single);
            gun.TriggerFiringThreshold = 0.8f;
            var ring = Host.Make<ClosedBoltRingTrigger>(gun.transform);
            ring.Gun = gun;
            ring.RingTrigger = Host.Point(ring.transform);
            // With the pulled angle at 30 and the unpulled angle at 0, a trigger value of 0.5 maps
            // to 15 degrees while the ring is following.
            ring.TriggerPulledUnpulled = new Vector2(30f, 0f);
            Host.On(gun);
            Host.Grab(hand, gun);
            // Frame sets the trigger value and runs exactly one frame.
            void Frame(float trigger) { hand.Input.TriggerFloat = trigger; Host.Run(); }

            // Right after a shot, a trigger still held above the 0.8 threshold leaves the ring at
            // its unpulled angle and the bolt forward.
            gun.Fire(gun.Chamber, gun.MuzzlePos, true);
            Frame(0.9f);
            Assert.Equal(0f, AngleX(ring.RingTrigger), 3);
            Assert.Equal(ClosedBolt.BoltPos.Forward, gun.Bolt.CurPos);
            // Once the trigger drops below the threshold, the ring follows it: 0.5 gives 15
            // degrees.
            Frame(0.5f);
            Assert.Equal(15f, AngleX(ring.RingTrigger), 3);
            // A full pull pulls the bolt to the rear and holds the weapon on safe. Only a full
            // release (Frame(0)) takes it off safe again.
            Frame(1f);
            Assert.Equal(ClosedBolt.BoltPos.Rear, gun.Bolt.CurPos);
            Assert.True(gun.IsWeaponOnSafe());
            Frame(0f);
            Assert.False(gun.IsWeaponOnSafe());
            // After that cocking cycle, 0.5 again leaves the ring at 0, so it waits as it did
            // after the shot.
            Frame(0.5f);
            Assert.Equal(0f, AngleX(ring.RingTrigger), 3);
        }

        [Fact]
        public void ClosedBoltPokeToChamberRound_OtherHandChambersOnlyWhenEmpty()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(false, Mode.Single);
            var poke = Host.Make<ClosedBoltPokeToChamberRound>(gun.transform);
            poke.Weapon = gun;
            poke.Chamber = gun.Chamber;
            Host.On(gun);
            Host.Grab(hand, gun);
            // A poke from the hand that holds the gun makes no bolt call.
            poke.Poke(hand);
            Assert.Empty(gun.Bolt.Calls);
            // A poke from the other hand on an empty chamber calls ImpartFiringImpulse on the bolt
            // once.
            poke.Poke(hand.OtherHand);
            Assert.Equal(new[] { "ImpartFiringImpulse" }, gun.Bolt.Calls);
            gun.Chamber.Autochamber(FireArmRoundClass.Default);
            poke.Poke(hand.OtherHand);
            // With a round chambered, a further poke adds no call, so the count stays at one.
            Assert.Single(gun.Bolt.Calls);
        }

        [Fact]
        public void ClosedBoltPullcord_FastPullCyclesOncePerPullAndEngineIdles()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Single);
            Rigidbody rb = gun.Add<Rigidbody>();
            var cord = Host.Make<ClosedBoltPullcord>(gun.transform);
            cord.Gun = gun;
            // The base point sits at z -0.1 and the grab starts at z -0.15. Pull distance is
            // measured back from there.
            cord.BasePoint = Host.Point(gun.transform, -0.1f);
            cord.RipSound = new AudioEvent();
            cord.IdleSource = cord.Add<AudioSource>();
            cord.EngineSmoke = cord.Add<ParticleSystem>();
            Host.On(gun);
            void Pull(params float[] zs)
            {
                hand.Input.Pos = new Vector3(0f, 0f, -0.15f);
                Host.Grab(hand, cord);
                // The hand moves through each z in turn, with one frame per position, and the cord
                // is let go at the end.
                foreach (float z in zs) { hand.Input.Pos = new Vector3(0f, 0f, z); Host.Run(); }
                cord.EndInteraction(hand);
            }

            // Steps down to -0.5 never cycle the bolt, while the next pull reaching -0.6 does. The
            // trigger distance therefore lies between these two values.
            Pull(-0.2f, -0.25f, -0.3f, -0.35f, -0.4f, -0.45f, -0.5f);
            Assert.Empty(gun.Bolt.Calls);
            Pull(-0.6f, -1f);
            Pull(-0.8f);
            // The pull through -0.6 and -1 cycles once, not twice, and the pull to -0.8 cycles
            // once more, for two calls in total.
            Assert.Equal(2, gun.Bolt.Calls.Count);
            // The first handling sound sits at -0.6, the frame where that pull first crossed the
            // distance.
            Assert.Equal(new Vector3(0f, 0f, -0.6f), gun.HandlingSounds[0].Position);
            // After release the cord returns to its base point. The idle sound, the smoke and a
            // nonzero body velocity show the engine running.
            Assert.Equal(cord.BasePoint.position, cord.transform.position);
            Assert.True(cord.IdleSource.isPlaying && cord.EngineSmoke.isPlaying);
            Assert.NotEqual(Vector3.zero, rb.velocity);

            gun.Chamber.SetRound(null);
            Host.Run();
            // Velocity is cleared between the two frames, so the last assert proves the second
            // frame added no new force once the chamber was emptied.
            rb.velocity = Vector3.zero;
            Host.Run();
            Assert.False(cord.IdleSource.isPlaying || cord.EngineSmoke.isPlaying);
            Assert.Equal(Vector3.zero, rb.velocity);
        }

        [Fact]
        public void ClosedBoltFiremodeLauncher_FiresOnceOnSafeWithRecoil()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Safe);
            gun.TriggerFiringThreshold = 0.8f;
            gun.TwoHandStabilized = gun.ShoulderStabilized = true;
            gun.transform.position = new Vector3(5f, 0f, 0f);
            var launcher = Host.Make<ClosedBoltFiremodeLauncher>(gun.transform);
            launcher.Gun = gun;
            launcher.Chamber = Host.Chamber(gun);
            launcher.MuzzlePoint = Host.Point(gun.transform, 1f);
            launcher.PSys = launcher.Add<ParticleSystem>();
            launcher.FireSound = new AudioEvent();
            Host.On(gun);
            Host.Grab(hand, gun);
            hand.Input.TriggerFloat = 0.5f;
            // A half-pulled trigger held for two frames fires nothing.
            Host.Run(2);
            Assert.Empty(gun.Shots);
            hand.Input.TriggerFloat = 1f;
            // Three frames of full trigger still give exactly one shot on Safe, so the launcher
            // fires once per pull.
            Host.Run(3);

            Assert.Equal((launcher.Chamber, launcher.MuzzlePoint, 1f), gun.Shots.Single());
            Assert.Equal(1, launcher.PSys.emitted);
            Assert.Equal((true, false, true, 1f), gun.Recoils.Single());
            // The fire sound plays at the muzzle's world position. The gun at x 5 plus the muzzle
            // at z 1 gives (5, 0, 1).
            Assert.Equal((launcher.FireSound, new Vector3(5f, 0f, 1f)), gun.HandlingSounds.Single());
            Assert.False(launcher.Chamber.IsFull);
        }

        [Fact]
        public void ClosedBoltFiremodeLauncher_OffSafeDoesNothing()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Single);
            var launcher = Host.Make<ClosedBoltFiremodeLauncher>(gun.transform);
            launcher.Gun = gun;
            launcher.Chamber = Host.Chamber(gun);
            Host.On(gun);
            Host.Grab(hand, gun);
            hand.Input.TriggerFloat = 1f;
            Host.Run(2);
            Assert.Empty(gun.Shots);
            // In Single mode a full pull leaves the launcher silent and its chamber full.
            Assert.True(launcher.Chamber.IsFull);
        }

        [Fact]
        public void ClosedBoltBeltFedDualFeedFix_PlacesTriggerForMagOrBox()
        {
            Host.Scene();
            ClosedBoltWeapon gun = Gun(true, Mode.Single);
            var fix = Host.Make<ClosedBoltBeltFedDualFeedFix>(gun.transform);
            fix.Weapon = gun;
            fix.MagGrabTrigger = Host.Make<ClosedBoltMagEjectionTrigger>(gun.transform);
            Transform trigger = fix.MagGrabTrigger.transform;
            // The trigger's own local position and scale are set before Host.On; these are the
            // values the last assert expects back.
            trigger.localPosition = Vector3.up;
            trigger.localScale = Vector3.one * 2f;
            fix.TriggerPosForBeltBox = Vector3.down;
            fix.ScaleForBeltBoxTrigger = Vector3.one * 3f;
            Host.Mag(gun, 5).IsBeltBox = true;
            Host.On(gun);
            Host.Run();
            // With a belt box inserted, one frame moves the trigger to the belt-box position and
            // scale.
            Assert.Equal((Vector3.down, Vector3.one * 3f), (trigger.localPosition, trigger.localScale));
            gun.ConnectedToBox = true;
            Host.Run();
            // Once the gun is connected to the box, the trigger object is turned off.
            Assert.False(trigger.gameObject.activeSelf);
            Host.Mag(gun, 5);
            Host.Run();
            Assert.True(trigger.gameObject.activeSelf);
            // A plain magazine (IsBeltBox not set) turns the trigger back on with its starting
            // position and scale.
            Assert.Equal((Vector3.up, Vector3.one * 2f), (trigger.localPosition, trigger.localScale));
        }
    }
}
