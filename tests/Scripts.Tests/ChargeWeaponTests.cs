/*
 * Tests for the mod's charge weapons, shell sliders, rotating magazine, laser power cell and
 * fire-triggered effects, run in a simulated scene. Each test calls Host.Scene to get a hand,
 * builds a weapon, fills its fields and passes it to Host.On. It then drives frames with Host.Run
 * while setting the hand's input (trigger, touchpad, position, angular velocity). Results are read
 * back from recorders such as SM.Played, Shots, BallisticProjectile.Fired, Spawned.All and
 * HandlingSounds, and from the scripts' own fields.
 */
using System.Collections.Generic;
using System.Linq;
using DalteNo;
using DigitalRuby.LightningBolt;
using FistVR;
using MuzzleScripts;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class ChargeWeaponTests
    {
        /// <summary>
        /// Creates a T under the given component's transform, so the part is built as a child of
        /// the weapon or cell it belongs to.
        /// </summary>
        static T P<T>(Component parent) where T : Component => Host.Make<T>(parent.transform);

        /// <summary>
        /// Presses the trigger fully. The first run lets the press be seen, and the second run is
        /// given the hold time in seconds.
        /// </summary>
        static void Hold(FVRViveHand hand, float seconds)
        {
            hand.Input.TriggerFloat = 1f;
            Host.Run();
            Host.Run(1, seconds);
        }

        static void Let(FVRViveHand hand)
        {
            hand.Input.TriggerFloat = 0f;
            Host.Run();
        }

        /// <summary>
        /// A full shot: hold for the given time, then release, which is when the charge weapons
        /// below fire.
        /// </summary>
        static void Shoot(FVRViveHand hand, float seconds)
        {
            Hold(hand, seconds);
            Let(hand);
        }

        static Railgun Railgun()
        {
            Railgun g = Host.Gun<Railgun>(out FVRFireArmChamber c);
            g.Chamber = c;
            g.TriggerBreakPoint = 0.8f;
            // The ejection point and the optic bar share one transform, so only the main bar is
            // checked for scale.
            g.RoundPos_Ejection = g.OpticChargeBar = Host.Point(g.transform);
            g.MainChargeBars = Host.Point(g.transform);
            // The y of this vector, 0.5, is the main bar height the first test expects after a
            // full safe charge.
            g.YScaleMainSafe = new Vector2(1f, 0.5f);
            g.ChargingParticles = P<ParticleSystem>(g);
            g.ChargedParticles = P<ParticleSystem>(g);
            g.FiringParticles = P<ParticleSystem>(g);
            g.NumberOfParticles = 5;
            g.ChargeLoopAudio = P<AudioSource>(g);
            g.Animator = P<Animator>(g);
            g.UnsafeIndicator = Host.Point(g.transform).gameObject;
            g.ChargingClip = new AudioEvent();
            g.FullyChargedClip = new AudioEvent();
            g.SelfDestructPrefabs = new[] { Host.Prefab("Boom") };
            return Host.On(g);
        }

        [Fact]
        public void Railgun_ChargesWhileHeldAndFiresOnRelease()
        {
            FVRViveHand hand = Host.Scene();
            Railgun g = Railgun();
            // The loop is started before the gun is held, so the frame that follows shows that an
            // idle railgun stops it.
            g.ChargeLoopAudio.Play();
            Host.Run();
            Assert.False(g.ChargeLoopAudio.isPlaying);
            Host.Grab(hand, g);
            // 1.1 s is long enough for both the charging clip and the fully charged clip to play,
            // in that order.
            Hold(hand, 1.1f);
            Host.Run();
            Assert.Equal(new[] { g.ChargingClip, g.FullyChargedClip }, SM.Played.Select(p => p.Event));
            Assert.Equal(0.5f, g.MainChargeBars.localScale.y, 3);
            Assert.True(g.ChargeLoopAudio.isPlaying && g.ChargedParticles.isPlaying && g.ChargingParticles.isPlaying);
            // Releasing a full charge fires the one chambered round: one shot from the chamber,
            // which is then empty, the firing animation, and FiringParticles emitting
            // NumberOfParticles (5).
            Let(hand);
            Assert.Equal(g.Chamber, g.Shots.Single().Chamber);
            Assert.False(g.Chamber.IsFull);
            Assert.Equal("RailgunFire", g.Animator.playedState);
            Assert.Equal(5, g.FiringParticles.emitted);
            // With the chamber empty the round list is null, and SetLoadedChambers refills it from
            // the given classes.
            Assert.Null(g.GetChamberRoundList());
            g.SetLoadedChambers(new List<FireArmRoundClass> { FireArmRoundClass.Default });
            Assert.Equal(new[] { FireArmRoundClass.Default }, g.GetChamberRoundList());
            Hold(hand, 1.1f);
            Host.Run();
            // Letting go of the gun while charged stops every loop, and a release after grabbing
            // it again adds no second shot.
            g.EndInteraction(hand);
            Assert.False(g.ChargeLoopAudio.isPlaying || g.ChargedParticles.isPlaying || g.ChargingParticles.isPlaying);
            Host.Grab(hand, g);
            Let(hand);
            Assert.Single(g.Shots);
        }

        [Fact]
        public void Railgun_UnsafeHoldRaisesVelocityAndPitchThenSelfDestructs()
        {
            FVRViveHand hand = Host.Scene();
            Railgun g = Railgun();
            Host.Grab(hand, g);
            // Half a second of charge is not enough, so the release fires nothing.
            Shoot(hand, 0.5f);
            Assert.Empty(g.Shots);
            // A touchpad press held for one frame switches to the Unsafe mode and shows its
            // indicator.
            hand.Input.TouchpadDown = true;
            Host.Run();
            hand.Input.TouchpadDown = false;
            Assert.True(g.Firemode == DalteNo.Railgun.RailgunFiremode.Unsafe && g.UnsafeIndicator.activeSelf);
            Hold(hand, 2f);
            // After a 2 s unsafe hold the loop pitch is expected at 1.75, and the shot it fires at
            // a chamber velocity multiplier of 2.25.
            Assert.Equal(1.75f, g.ChargeLoopAudio.pitch, 3);
            Let(hand);
            Assert.Single(g.Shots);
            Assert.Equal(2.25f, g.Chamber.ChamberVelocityMultiplier, 3);
            // Reloads the chamber so the next long hold runs on a loaded gun.
            g.Chamber.Autochamber(FireArmRoundClass.Default);
            // Holding 3.1 s in Unsafe destroys the gun: g == null uses Object's equality, which
            // reports destroyed objects as null. The single "Boom" prefab is spawned and the hand
            // ends up empty.
            Hold(hand, 3.1f);
            Assert.True(g == null);
            Assert.Single(Spawned.All);
            Assert.Null(hand.CurrentInteractable);
        }

        [Fact]
        public void Epoch_ChargedReleaseFiresChargedBoltAndUsesOneCellRound()
        {
            FVRViveHand hand = Host.Scene();
            Epoch g = Host.Make<Epoch>();
            // The muzzle is offset 0.5 from the gun's origin.
            g.MuzzlePos = Host.Point(g.transform, 0.5f);
            // The two bolt prefabs are told apart by name. Fired copies carry the "(Clone)" suffix
            // checked below.
            g.ChargedBolt = Host.Make<BallisticProjectile>(null, "Charged").gameObject;
            g.UnchargedBolt = Host.Make<BallisticProjectile>(null, "Uncharged").gameObject;
            g.TriggerBreakPoint = 0.8f;
            g.MainChargeBars = g.OpticChargeBar = Host.Point(g.transform);
            g.ChargingParticles = P<ParticleSystem>(g);
            g.ChargedParticles = P<ParticleSystem>(g);
            g.FiringParticles = P<ParticleSystem>(g);
            g.ChargeLoopAudio = P<AudioSource>(g);
            // No self-destruct prefabs, so the self-destruct at the end spawns nothing.
            g.SelfDestructPrefabs = new GameObject[0];
            EpochMagazine cell = P<EpochMagazine>(g);
            // The cell holds a single round.
            cell.NumOfRoundsRemaining = 1;
            g.LoadMag(cell);
            Host.Grab(hand, Host.On(g));
            // The first charged shot is made with infinite ammo so it does not spend the cell's
            // round.
            GM.CurrentSceneSettings.IsAmmoInfinite = true;
            Shoot(hand, 1.1f);
            GM.CurrentSceneSettings.IsAmmoInfinite = false;
            // Shot trace: 0.5 s fires nothing, 1.1 s fires a charged bolt and spends the round,
            // and 3.1 s on an empty cell fires nothing and does not self-destruct. That leaves two
            // charged bolts, an empty cell and a live gun.
            Shoot(hand, 0.5f);
            Shoot(hand, 1.1f);
            Shoot(hand, 3.1f);
            Assert.Equal(new[] { "Charged(Clone)", "Charged(Clone)" }, BallisticProjectile.Fired.Select(f => f.Projectile.name));
            Assert.Equal(0, cell.NumOfRoundsRemaining);
            Assert.False(g == null);
            cell.NumOfRoundsRemaining = 1;
            Hold(hand, 1.1f);
            // Letting go mid-charge cancels it, so the release after grabbing again fires no third
            // bolt.
            g.EndInteraction(hand);
            Host.Grab(hand, g);
            Let(hand);
            Assert.Equal(2, BallisticProjectile.Fired.Count);
            // With a round in the cell, a 3.1 s hold destroys the gun and empties the hand.
            Hold(hand, 3.1f);
            Assert.True(g == null);
            Assert.Null(hand.CurrentInteractable);
        }

        static GR8RecoillessRifle GR8(out GR8TailLatch latch, out GR8ShellInsertEject handle)
        {
            GR8RecoillessRifle g = Host.Gun<GR8RecoillessRifle>(out FVRFireArmChamber c);
            // The rifle gets a Rigidbody in addition to the parts wired below.
            g.Add<Rigidbody>();
            g.Chamber = c;
            g.COM = Host.Point(g.transform);
            g.Trigger = Host.Point(g.transform);
            g.AudEvent_BackSound = new AudioEvent();
            latch = g.TailLatch = P<GR8TailLatch>(g);
            latch.CG = g;
            latch.BaseZeroDir = g.transform;
            latch.RotMax = 90f;
            // With this false the latch can be used without a restricting latch, while the second
            // GR8 test turns it on to check the gating.
            latch.DisablesUseWhenNotInGivenState = false;
            handle = g.ShellInsertEject = P<GR8ShellInsertEject>(g);
            handle.CG = g;
            handle.ChamberPoint_Back = Host.Point(g.transform);
            // The forward chamber point sits 0.1 ahead of the back one, matching the 0.1 chamber z
            // that the load test expects after sliding in.
            handle.ChamberPoint_Forward = Host.Point(g.transform, 0.1f);
            Host.On(g);
            return g;
        }

        // The hand turns the latch towards the angle and lets go.
        static void Turn(FVRViveHand hand, GR8TailLatch latch, float angle)
        {
            Host.Grab(hand, latch);
            // The target is forward rotated about y by the angle. Six frames let the latch follow,
            // and six more after release let it settle.
            hand.Input.Pos = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
            Host.Run(6);
            latch.EndInteraction(hand);
            Host.Run(6);
        }

        /// <summary>
        /// Holds the handle at z for the given number of frames without letting go. A longer frame
        /// count gives the hold that the pull-out tests need.
        /// </summary>
        static void Slide(FVRViveHand hand, FVRInteractiveObject handle, float z, int frames = 8)
        {
            Host.Grab(hand, handle);
            hand.Input.Pos = new Vector3(0f, 0f, z);
            Host.Run(frames);
        }

        [Fact]
        public void GR8RecoillessRifle_LoadsWithLatchOpenAndFiresWithItClosed()
        {
            FVRViveHand hand = Host.Scene(), off = hand.OtherHand;
            GR8RecoillessRifle g = GR8(out GR8TailLatch latch, out GR8ShellInsertEject handle);
            Host.Grab(hand, g);
            // The shell handle cannot be used until the latch is open.
            Assert.False(handle.IsInteractable());
            // The off hand turns the latch to 60 degrees of its 90 maximum, which opens it and
            // makes the chamber reachable.
            Turn(off, latch, 60f);
            Assert.Equal(GR8TailLatch.CGLatchState.Open, latch.LState);
            Assert.True(g.Chamber.IsAccessible && handle.IsInteractable());
            // Sliding to the forward point seats the shell (state In, chamber at z 0.1) and the
            // handle drops out of the hand.
            Slide(off, handle, 0.1f);
            Assert.Equal(GR8ShellInsertEject.ChamberSlideState.In, handle.CSState);
            Assert.Equal(0.1f, g.Chamber.transform.localPosition.z, 3);
            Assert.False(handle.IsHeld);
            // A pull with the latch open fires nothing. After turning back to 30 degrees the latch
            // closes and the same pull fires once.
            Host.Pull(hand);
            Assert.Empty(g.Shots);
            Turn(off, latch, 30f);
            Assert.Equal(GR8TailLatch.CGLatchState.Closed, latch.LState);
            Assert.False(g.Chamber.IsAccessible);
            Host.Pull(hand);
            Assert.Single(g.Shots);
            // The back sound is played as a gunshot-type sound.
            Assert.Equal(FVRPooledAudioType.GunShot, SM.Played.Single(p => p.Event == g.AudEvent_BackSound).Type);
        }

        [Fact]
        public void GR8ShellInsertEject_PullOutAfterHoldEjectsShellIntoHand()
        {
            FVRViveHand hand = Host.Scene();
            GR8RecoillessRifle g = GR8(out GR8TailLatch latch, out GR8ShellInsertEject handle);
            // A second latch restricts this one: it is only usable while the restricting latch is
            // Open.
            latch.RestrictingLatch = P<GR8TailLatch>(g);
            latch.DisablesUseWhenNotInGivenState = true;
            Assert.False(latch.IsInteractable());
            latch.RestrictingLatch.LState = GR8TailLatch.CGLatchState.Open;
            Assert.True(latch.IsInteractable());
            Turn(hand, latch, 90f);
            // The first slide seats the shell. The second holds it for 15 frames, and then moving
            // the hand back to zero over 8 frames pulls the shell out, empties the chamber and
            // leaves the round held in the hand.
            Slide(hand, handle, 0.1f);
            Slide(hand, handle, 0.1f, 15);
            hand.Input.Pos = Vector3.zero;
            Host.Run(8);
            Assert.Equal(GR8ShellInsertEject.ChamberSlideState.Out, handle.CSState);
            Assert.False(g.Chamber.IsFull);
            Assert.True(hand.CurrentInteractable is FVRFireArmRound r && r.IsHeld);
        }

        /// <summary>
        /// Builds a gun of type T with a chamber-moving slider whose track runs from the back point
        /// to 0.1 ahead of it.
        /// </summary>
        static ChamberShellInsertEject Slider<T>(out T gun) where T : FVRFireArm
        {
            gun = Host.Gun<T>(out FVRFireArmChamber c);
            ChamberShellInsertEject s = P<ChamberShellInsertEject>(gun);
            s.Chamber = c;
            s.ChamberPoint_Back = Host.Point(gun.transform);
            s.ChamberPoint_Forward = Host.Point(gun.transform, 0.1f);
            s.AudEvent_ShellIn = new AudioEvent();
            Host.On(gun);
            return s;
        }

        [Fact]
        public void ChamberShellInsertEject_OpenBreakActionSlidesShellInAndCaselessSnapsBackOnFire()
        {
            FVRViveHand hand = Host.Scene();
            ChamberShellInsertEject s = Slider(out BreakActionWeapon gun);
            // With a caseless shell, firing sends the slider back out.
            s.IsCaseless = true;
            Host.Run();
            // While the break action is latched the slider cannot be used. Clearing m_isLatched
            // and running one frame enables it.
            Assert.False(s.IsInteractable());
            gun.m_isLatched = false;
            Host.Run();
            Assert.True(s.IsInteractable());
            Slide(hand, s, 0.1f);
            Assert.Equal(CarlGustafShellInsertEject.ChamberSlideState.In, s.CSState);
            Assert.False(s.IsHeld);
            Assert.Equal(s.AudEvent_ShellIn, SM.Played.Last().Event);
            // Firing returns the slider to Out and the chamber to z 0.
            gun.Fire(s.Chamber, gun.MuzzlePos, true);
            Assert.Equal(CarlGustafShellInsertEject.ChamberSlideState.Out, s.CSState);
            Assert.Equal(0f, s.Chamber.transform.localPosition.z);
        }

        [Fact]
        public void ChamberShellInsertEject_SnapsToNearEndAndPullOutAfterHoldEjectsIntoHand()
        {
            FVRViveHand hand = Host.Scene();
            ChamberShellInsertEject s = Slider(out FVRFireArm gun);
            // Released at 0.07 of the 0.1 track, the shell snaps fully In within three frames.
            Slide(hand, s, 0.07f);
            s.EndInteraction(hand);
            Host.Run(3);
            Assert.Equal(CarlGustafShellInsertEject.ChamberSlideState.In, s.CSState);
            // A 15-frame hold then a pull to zero ejects the round into the hand. Afterwards the
            // slider reports that it cannot be used.
            Slide(hand, s, 0.1f, 15);
            hand.Input.Pos = Vector3.zero;
            Host.Run(8);
            Assert.True(hand.CurrentInteractable is FVRFireArmRound r && r.IsHeld);
            Assert.False(s.IsInteractable());
        }

        [Fact]
        public void SRMMagazine_FeedsCurrentTubeAndForegripTwistAdvancesIt()
        {
            FVRViveHand hand = Host.Scene();
            ClosedBoltWeapon gun = Host.Make<ClosedBoltWeapon>();
            gun.Bolt = P<ClosedBolt>(gun);
            // The bolt starts at the rear, so the magazine state decides whether it stays locked.
            gun.Bolt.CurPos = ClosedBolt.BoltPos.Rear;
            SRMMagazine mag = P<SRMMagazine>(gun);
            mag.Pivot = Host.Point(mag.transform);
            // Three tubes of two shells each. The six added rounds fill them.
            mag.Tubes = Enumerable.Range(0, 3).Select(i => new SRMMagazine.SRMTube { DisplayShell = new GameObject(), ShellsInTube = 2, RemainingShells = 2 }).ToArray();
            for (int i = 0; i < 6; i++)
            {
                mag.AddRound(FireArmRoundClass.Default, false, false);
            }
            gun.LoadMag(mag);
            SRMForegrip grip = Host.Grip<SRMForegrip>(gun);
            grip.Gun = gun;
            grip.RotateSound = new AudioEvent();
            Host.On(gun);
            // Two removals empty tube 0: its display shell hides, the magazine is not extractable
            // and the bolt locks.
            mag.RemoveRound(0);
            mag.RemoveRound(0);
            Host.Run();
            Assert.False(mag.Tubes[0].DisplayShell.activeSelf || mag.IsExtractable);
            Assert.True(gun.Bolt.IsBoltLocked());
            Host.Grab(hand, grip);
            // One frame at zero angular velocity, then 40 frames spinning at -20 about z, make one
            // twist of the foregrip.
            void Twist()
            {
                hand.Input.VelAngularWorld = Vector3.zero;
                Host.Run();
                hand.Input.VelAngularWorld = new Vector3(0f, 0f, -20f);
                Host.Run(40);
            }
            Twist();
            Assert.Equal(grip.RotateSound, SM.Played.Single().Event);
            // One twist plays the rotate sound once and turns the pivot to 120 degrees (a third of
            // a turn for three tubes). This moves to tube 1, which frees the magazine and the
            // bolt.
            Assert.Equal(120f, mag.Pivot.localEulerAngles.y, 1);
            Assert.Equal(1, mag.CurrentTube);
            Assert.True(mag.IsExtractable && !gun.Bolt.IsBoltLocked());
            // Removing one round takes it from tube 1, leaving 0, 1 and 2 shells in tubes 0 to 2.
            mag.RemoveRound(0);
            Host.Run();
            Assert.Equal(new[] { 0, 1, 2 }, mag.Tubes.Select(t => t.RemainingShells));
            // After two more twists the magazine is expected back on tube 1 at 120 degrees.
            Twist();
            Twist();
            Assert.Equal(1, mag.CurrentTube);
            Assert.Equal(120f, mag.Pivot.localEulerAngles.y, 1);
        }

        /// <summary>
        /// Builds a laser weapon with a 100-capacity cell holding the given fuel. Trigger pulls of
        /// 0.5 and above count as firing.
        /// </summary>
        static LaserWeapon Laser(float fuel, out LaserWeaponPowerCell cell)
        {
            LaserWeapon w = Host.Make<LaserWeapon>();
            w.AudEvent_Overheat = new AudioEvent();
            w.AudEvent_End = new[] { new AudioEvent() };
            w.PSys_Disengage = P<ParticleSystem>(w);
            w.TriggerFiringThreshold = 0.5f;
            cell = P<LaserWeaponPowerCell>(w);
            cell.MaximumEnergyCapacity = 100f;
            cell.FuelAmountLeft = fuel;
            w.LoadMag(cell);
            return w;
        }

        static LaserWeaponOverheatFix Fix(LaserWeapon w)
        {
            LaserWeaponOverheatFix f = P<LaserWeaponOverheatFix>(w);
            f.Weapon = w;
            f.OverheatPFX = P<ParticleSystem>(w);
            f.WarningParticles = new[] { P<ParticleSystem>(w) };
            f.WarningSounds = P<AudioSource>(w);
            return f;
        }

        [Fact]
        public void LaserWeaponOverheatFix_WarnsAsCellRunsLowAndEjectsItWhenOverheated()
        {
            Host.Scene();
            // 20 of 100 fuel is low enough to start the warnings: emission 15, volume 0.25, pitch
            // 1.25. At 10 fuel both volume and pitch rise by 0.125.
            LaserWeapon w = Laser(20f, out LaserWeaponPowerCell cell);
            LaserWeaponOverheatFix f = Fix(w);
            Host.On(w);
            Host.Run();
            Assert.True(f.WarningSounds.isPlaying && f.WarningParticles[0].isPlaying);
            Assert.Equal(15f, f.WarningParticles[0].emission.rateOverTime.constant, 3);
            Assert.Equal((0.25f, 1.25f), (f.WarningSounds.volume, f.WarningSounds.pitch));
            cell.FuelAmountLeft = 10f;
            Host.Run();
            Assert.Equal((0.375f, 1.375f), (f.WarningSounds.volume, f.WarningSounds.pitch));
            // At 0.3 fuel the weapon overheats. The cell is ejected and can no longer regenerate,
            // the overheat and end sounds play in that order, and the two particle systems emit 15
            // and 20.
            cell.FuelAmountLeft = 0.3f;
            Host.Run();
            Assert.Null(w.Magazine);
            Assert.False(cell.CanPassivelyRegenerate);
            Assert.Equal(new[] { w.AudEvent_Overheat, w.AudEvent_End[0] }, w.HandlingSounds.Select(s => s.Event));
            Assert.Equal((15, 20), (f.OverheatPFX.emitted, w.PSys_Disengage.emitted));
            // On the next frame the warning particles stop and the warning volume drops to 0.
            Host.Run();
            Assert.False(f.WarningParticles[0].isPlaying || f.WarningSounds.volume > 0f);
        }

        [Fact]
        public void LaserWeaponOverheatFix_WithHingeEjectsCellOnceHingeIsOpen()
        {
            Host.Scene();
            // At 50 of 100 fuel there is no overheat, so 30 frames leave the hinge closed.
            LaserWeapon w = Laser(50f, out LaserWeaponPowerCell cell);
            cell.CanPassivelyRegenerate = true;
            LaserWeaponOverheatFix f = Fix(w);
            f.UsesHinge = true;
            SimpleHinge h = f.Hinge = P<SimpleHinge>(w);
            h.Gun = w;
            h.Hinge = Host.Point(w.transform);
            h.ActiveIfClosed = h.ActiveIfOpened = new GameObject[0];
            Host.On(w);
            Host.Run(30);
            Assert.Equal(Flaregun.HingeState.Closed, h.m_hingeState);
            // With a hinge, overheating first starts opening it and keeps the cell in. The cell is
            // ejected once, by a single EjectMag call, after the hinge reaches Open.
            cell.FuelAmountLeft = 0.3f;
            Host.Run();
            Assert.Same(cell, w.Magazine);
            Assert.Equal(Flaregun.HingeState.Opening, h.m_hingeState);
            Host.Run(30);
            Assert.Equal(Flaregun.HingeState.Open, h.m_hingeState);
            Assert.Single(w.Calls, "EjectMag");
            Assert.Equal(2, w.HandlingSounds.Count);
        }

        [Fact]
        public void LaserWeaponPowerCellChargeBar_ScalesCoverAndBlocksRegenWhileFiringOrLow()
        {
            FVRViveHand hand = Host.Scene();
            // At 25 of 100 fuel with a 0.8 maximum, the cover is expected at y 0.4.
            LaserWeapon w = Laser(25f, out LaserWeaponPowerCell cell);
            LaserWeaponPowerCellChargeBar bar = P<LaserWeaponPowerCellChargeBar>(cell);
            bar.Cell = cell;
            bar.BarCover = Host.Point(cell.transform);
            bar.BarCoverYScaleMax = 0.8f;
            Host.On(w);
            Host.Run();
            Assert.Equal(0.4f, bar.BarCover.localScale.y, 3);
            Assert.True(cell.CanPassivelyRegenerate);
            Host.Grab(hand, w);
            // A pull of exactly 0.5 counts as firing and blocks regeneration, 0.4 does not, and
            // low fuel (0.3) blocks it again.
            hand.Input.TriggerFloat = 0.5f;
            Host.Run();
            Assert.False(cell.CanPassivelyRegenerate);
            hand.Input.TriggerFloat = 0.4f;
            Host.Run();
            Assert.True(cell.CanPassivelyRegenerate);
            cell.FuelAmountLeft = 0.3f;
            Host.Run();
            Assert.False(cell.CanPassivelyRegenerate);
        }

        // The gun a script watches, and another gun; each fires once.
        static void FireBoth(FVRFireArm gun, FVRFireArmChamber chamber)
        {
            FVRFireArm other = Host.On(Host.Gun<FVRFireArm>(out FVRFireArmChamber c));
            gun.Fire(chamber, gun.MuzzlePos, true);
            other.Fire(c, other.MuzzlePos, true);
        }

        [Fact]
        public void LightningBoltOnFire_OwnGunsShotTriggersBolt()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber c);
            LightningBoltOnFire l = P<LightningBoltOnFire>(gun);
            l.FireArm = gun;
            l.LightningBolt = P<LightningBoltScript>(gun);
            FireBoth(Host.On(gun), c);
            Assert.Equal(1, l.LightningBolt.TriggerCount);
        }

        [Fact]
        public void AnimationPlayOnFire_OwnGunsShotPlaysFiringState()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber c);
            AnimationPlayOnFire a = P<AnimationPlayOnFire>(gun);
            a.FireArm = gun;
            a.Animator = P<Animator>(gun);
            FireBoth(Host.On(gun), c);
            Assert.Equal(new[] { "GunFire" }, a.Animator.statesPlayed);
        }

        [Fact]
        public void BallisticProjLightningBolt_PinsTargetAtSpawnPoint()
        {
            Host.Scene();
            BallisticProjLightningBolt b = Host.Make<BallisticProjLightningBolt>();
            b.transform.position = new Vector3(1f, 2f, 3f);
            b.TransformToMove = new GameObject("Bolt");
            Host.On(b);
            Host.Run();
            // Moving both the projectile and the target to zero leaves the target back at the
            // spawn point (1, 2, 3) after one frame, so it stays pinned to where the projectile
            // first was.
            b.transform.position = b.TransformToMove.transform.position = Vector3.zero;
            Host.Run();
            Assert.Equal(new Vector3(1f, 2f, 3f), b.TransformToMove.transform.position);
        }

        [Fact]
        public void TriggerActivatedLaser_OnOnlyWhileHeldWithTriggerPulled()
        {
            FVRViveHand hand = Host.Scene();
            FVRPhysicalObject o = Host.Make<FVRPhysicalObject>();
            TriggerActivatedLaser t = o.Add<TriggerActivatedLaser>();
            t.Object = o;
            t.Laser = o.Add<LaserLight>();
            FVRAlternateGrip grip = Host.Grip<FVRAlternateGrip>(o);
            Host.On(o);
            // A trigger of 0.1 while nothing is held keeps the laser off.
            hand.Input.TriggerFloat = 0.1f;
            Host.Run();
            Assert.False(t.Laser.IsActive);
            Host.Grab(hand, o);
            Host.Run();
            Assert.True(t.Laser.IsActive);
            o.EndInteraction(hand);
            // Holding the object only by its alternate grip turns the laser off, while holding the
            // object itself with 0.1 trigger turns it on.
            Host.Grab(hand, grip);
            Host.Run();
            Assert.False(t.Laser.IsActive);
            grip.EndInteraction(hand);
            Host.Grab(hand, o);
            Host.Run();
            Assert.True(t.Laser.IsActive);
            // Dropping the trigger to 0.05 turns the laser off while the object is still held.
            hand.Input.TriggerFloat = 0.05f;
            Host.Run();
            Assert.False(t.Laser.IsActive);
        }

        [Fact]
        public void LAPDLaserAsAttachment_AwakeTurnsLaserOn()
        {
            Host.Scene();
            LAPDLaserAsAttachment a = Host.Make<LAPDLaserAsAttachment>();
            a.Laser = a.Add<LAPD2019Laser>();
            // Activation alone, with no hand or frame run, switches the laser on.
            Host.On(a);
            Assert.True(a.Laser.m_isOn);
        }
    }
}
