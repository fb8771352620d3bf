/*
 * Tests the rifle, machine gun and launcher part scripts that react to a firearm's top cover,
 * magazine, bolt or shots. Guns come from Host.Gun, usually with a chamber, and OpenBolt adds a
 * bolt and one fire selector mode for the open bolt parts. Several parts drive
 * ManipulateTransforms groups, and Observed reads the transform the first group watches, so tests
 * can see which barrel, bolt or dummy a part has pointed it at. Most tests alternate between
 * changing gun state, stepping Host.Run and checking active flags, transforms, magazines and the
 * logged calls, sounds, shots and recoils. Some parts act inside the Fire path itself, and their
 * tests assert right after gun.Fire without running a frame.
 */
using System.Linq;
using DalteNo;
using FistVR;
using OpenScripts2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Scripts.Tests
{
    // The rifles' parts outside Plugin.cs.
    public class RiflePartTests
    {
        /// <summary>
        /// Makes n child objects, with object i placed at z offset i, so each one is a distinct
        /// target.
        /// </summary>
        static GameObject[] Objects(Component parent, int n) =>
            Enumerable.Range(0, n).Select(i => Host.Point(parent.transform, i).gameObject).ToArray();

        /// <summary>
        /// Creates one child point for each given z value, in order, so tests can tell points apart
        /// by their local z.
        /// </summary>
        static Transform[] Points(Component parent, params float[] zs) =>
            zs.Select(z => Host.Point(parent.transform, z)).ToArray();

        // A ManipulateTransforms with one group moving the given transform.
        static ManipulateTransforms MT(Component parent, Transform moved = null)
        {
            var mt = Host.Make<ManipulateTransforms>(parent.transform);
            mt.TransformGroups = new[] { new ManipulateTransforms.TransformGroup {
                ManipulationDefinitions = new[] { new ManipulateTransforms.ManipulationDefinition { ManipulatedTransform = moved } } } };
            return mt;
        }

        /// <summary>
        /// MT makes exactly one group, so this reads what group 0 watches.
        /// </summary>
        static Transform Observed(ManipulateTransforms mt) => mt.TransformGroups[0].ObservedTransform;

        static OpenBoltReceiver OpenBolt(out FVRFireArmChamber chamber)
        {
            // Ties the chamber and a new bolt to the receiver, with one default selector mode so
            // the fire selector parts have a mode to write into.
            OpenBoltReceiver gun = Host.Gun<OpenBoltReceiver>(out chamber);
            gun.Chamber = chamber;
            gun.Bolt = Host.Make<OpenBoltReceiverBolt>(gun.transform);
            gun.Bolt.Receiver = gun;
            gun.FireSelector_Modes = new[] { new OpenBoltReceiver.FireSelectorMode() };
            return gun;
        }

        [Fact]
        public void StA52Patches_ShownExactlyWhileCoverUp()
        {
            Host.Scene();
            ClosedBoltWeapon gun = Host.Gun<ClosedBoltWeapon>(out _);
            var patches = Host.Make<StA52Patches>(gun.transform);
            patches.Weapon = gun;
            patches.GOs = Objects(gun, 2);
            Host.On(gun);
            // With the cover down at start, every patch is hidden.
            Host.Run();
            Assert.All(patches.GOs, g => Assert.False(g.activeSelf));
            gun.IsTopCoverUp = true;
            Host.Run();
            Assert.All(patches.GOs, g => Assert.True(g.activeSelf));
        }

        [Fact]
        public void TopCoverPlus_ShownExactlyWhileCoverUp()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out _);
            var plus = Host.Make<TopCoverPlus>(gun.transform);
            plus.Gun = gun;
            plus.SetActiveIfTopCoverUp = Objects(gun, 2);
            gun.IsTopCoverUp = true;
            // One object starts hidden while the cover is up, so the first run must switch it on
            // rather than leave it as it is.
            plus.SetActiveIfTopCoverUp[0].SetActive(false);
            Host.On(gun);
            Host.Run();
            Assert.All(plus.SetActiveIfTopCoverUp, g => Assert.True(g.activeSelf));
            gun.IsTopCoverUp = false;
            Host.Run();
            Assert.All(plus.SetActiveIfTopCoverUp, g => Assert.False(g.activeSelf));
        }

        [Fact]
        public void TopCoverMagCutoff_CoverUpDropInOnly()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out _);
            Host.Make<TopCoverMagCutoff>(gun.transform).Firearm = gun;
            Host.On(gun);
            Host.Run();
            // A three-round magazine is loaded after the part is running.
            FVRFireArmMagazine mag = Host.Mag(gun, 3);
            gun.IsTopCoverUp = true;
            Host.Run();
            // Cover up: the magazine cannot be pulled out but can be dropped in from above. Cover
            // down reverses both flags.
            Assert.Equal((false, true), (mag.IsExtractable, mag.IsDropInLoadable));
            gun.IsTopCoverUp = false;
            Host.Run();
            Assert.Equal((true, false), (mag.IsExtractable, mag.IsDropInLoadable));
        }

        [Fact]
        public void DisableIfCurrentMagIsBeltBox_HiddenOnlyForBeltBox()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out _);
            var d = Host.Make<DisableIfCurrentMagIsBeltBox>(gun.transform);
            d.Firearm = gun;
            d.GameObjectToDisable = Objects(gun, 1)[0];
            Host.On(gun);
            Host.Run();
            Assert.True(d.GameObjectToDisable.activeSelf);
            // Loading a belt box hides the object; the next Host.Mag load, which is not a belt
            // box, shows it again.
            Host.Mag(gun, 3).IsBeltBox = true;
            Host.Run();
            Assert.False(d.GameObjectToDisable.activeSelf);
            Host.Mag(gun, 3);
            Host.Run();
            Assert.True(d.GameObjectToDisable.activeSelf);
        }

        [Fact]
        public void MagazineBeltBoxFlap_AngleFromMagazineState()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out _);
            FVRFireArmMagazine mag = Host.Make<FVRFireArmMagazine>(gun.transform);
            var flap = Host.Make<MagazineBeltBoxFlap>(mag.transform);
            flap.Magazine = mag;
            flap.Flap = Host.Point(mag.transform);
            flap.AngleUnattached = new Vector3(40f, 0f, 0f);
            flap.AngleAttached = new Vector3(5f, 0f, 0f);
            Host.On(gun);
            Host.Run();
            // Without a gun holding it, the flap rests at its unattached angle of 40. After
            // LoadMag it moves to the attached angle of 5.
            Assert.Equal(40f, flap.Flap.localEulerAngles.x, 3);
            gun.LoadMag(mag);
            Host.Run();
            Assert.Equal(5f, flap.Flap.localEulerAngles.x, 3);
        }

        [Fact]
        public void HammergewehrHelper_SwapsSetsAfterEachShot()
        {
            Host.Scene();
            var gun = Host.Gun<DoubleBarreledClosedBoltWeapon>(out FVRFireArmChamber chamber);
            gun.Chamber = chamber;
            gun.Chamber2 = Host.Chamber(gun);
            gun.Bolt = Host.Make<ClosedBolt>(gun.transform);
            gun.SecondMuzzle = Host.Point(gun.transform, 0.6f);
            // Own points at z 1 to 6 become the gun's first and second round positions. The
            // helper's own set of ten points sits at z 11 to 20.
            Transform[] own = Points(gun, 1f, 2f, 3f, 4f, 5f, 6f);
            (gun.RoundPos_Ejecting, gun.RoundPos_Ejection, gun.RoundPos_MagazinePos) = (own[0], own[1], own[2]);
            (gun.RoundPos_Ejecting2, gun.RoundPos_Ejection2, gun.RoundPos_MagazinePos2) = (own[3], own[4], own[5]);
            var h = Host.Make<HammergewehrHelper>(gun.transform);
            h.Gun = gun;
            (h.MT1, h.MT2, h.DummyTransform) = (MT(gun), MT(gun), Objects(gun, 1)[0]);
            Transform[] other = Points(gun, 11f, 12f, 13f, 14f, 15f, 16f, 17f, 18f, 19f, 20f);
            (h.Muzzle1, h.Muzzle2, h.ChamberPoint1, h.ChamberPoint2) = (other[0], other[1], other[2], other[3]);
            (h.RoundPos_Ejecting1, h.RoundPos_Ejection1, h.RoundPos_MagazinePos1) = (other[4], other[5], other[6]);
            (h.RoundPos_Ejecting2, h.RoundPos_Ejection2, h.RoundPos_MagazinePos2) = (other[7], other[8], other[9]);
            h.EjectionSpeed = Vector3.up;
            // Lists the ten gun transforms the helper is expected to move, in the same order as
            // its ten points in other: both muzzles, both chambers, then the six round positions.
            Transform[] moved = new[] { gun.MuzzlePos, gun.SecondMuzzle, gun.Chamber.transform, gun.Chamber2.transform }.Concat(own).ToArray();
            float[] before = moved.Select(t => t.localPosition.z).ToArray();
            Host.On(gun);
            Host.Run();
            // The first frame makes one call on the bolt and points the first group at the bolt.
            Assert.Single(gun.Bolt.Calls);
            Assert.Same(gun.Bolt.transform, Observed(h.MT1));

            // After one shot, every moved transform sits at its helper point and both ejection
            // speeds are the helper's. The groups also swap: the second watches the bolt and the
            // first watches the dummy.
            gun.Fire(chamber, gun.MuzzlePos, true);
            Host.Run();
            Assert.Equal(other.Select(t => t.localPosition.z), moved.Select(t => t.localPosition.z));
            Assert.Equal((Vector3.up, Vector3.up), (gun.EjectionSpeed, gun.EjectionSpeed2));
            Assert.Same(gun.Bolt.transform, Observed(h.MT2));
            Assert.Same(h.DummyTransform.transform, Observed(h.MT1));

            // A second shot puts every transform back at its starting z, the first ejection speed
            // is no longer the helper's, and the first group points at the bolt again.
            gun.Fire(chamber, gun.MuzzlePos, true);
            Host.Run();
            Assert.Equal(before, moved.Select(t => t.localPosition.z));
            Assert.NotEqual(Vector3.up, gun.EjectionSpeed);
            Assert.Same(gun.Bolt.transform, Observed(h.MT1));
            // Three muzzle refreshes happen across the start-up frame and the two shots.
            Assert.Equal(3, gun.Calls.Count(c => c == "UpdateCurrentMuzzle"));
        }

        [Fact]
        public void DoubleBarrelClosedBoltWeaponBoltRelease_OtherHandReleases()
        {
            FVRViveHand hand = Host.Scene();
            var gun = Host.Gun<DoubleBarreledClosedBoltWeapon>(out _);
            gun.Bolt = Host.Make<ClosedBolt>(gun.transform);
            var release = Host.Make<DoubleBarrelClosedBoltWeaponBoltRelease>(gun.transform);
            release.Weapon = gun;
            Host.On(gun);
            Host.Grab(hand, gun);
            gun.Bolt.LockBolt();
            // A poke from the hand holding the gun leaves the bolt locked; only the other hand
            // releases it.
            release.Poke(hand);
            Assert.True(gun.Bolt.IsBoltLocked());
            release.Poke(hand.OtherHand);
            Assert.False(gun.Bolt.IsBoltLocked());
        }

        [Fact]
        public void DoubleBarrelToggleLocks_EachOwnShotSwapsBarrels()
        {
            Host.Scene();
            ClosedBoltWeapon gun = Host.Gun<ClosedBoltWeapon>(out FVRFireArmChamber chamber);
            gun.Bolt = Host.Make<ClosedBolt>(gun.transform);
            FVRFireArm other = Host.On(Host.Gun<FVRFireArm>(out _));
            var t = Host.Make<DoubleBarrelToggleLocks>(gun.transform);
            t.Gun = gun;
            (t.MT1, t.MT2, t.DummyTransform) = (MT(gun), MT(gun), Objects(gun, 1)[0]);
            (t.Muzzle1, t.Muzzle2) = (Host.Point(gun.transform, 1f), Host.Point(gun.transform, 2f));
            Host.On(gun);
            // Shots from another gun must not touch this part, so the first group is still unset.
            other.Fire(null, other.MuzzlePos, true);
            Assert.Null(Observed(t.MT1));
            // Each own shot swaps muzzle and groups. The first shot moves to muzzle 2 with the
            // second group on the bolt; the second shot returns to muzzle 1 with the first group
            // on the bolt.
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.Equal(2f, gun.MuzzlePos.localPosition.z);
            Assert.Same(gun.Bolt.transform, Observed(t.MT2));
            Assert.Same(t.DummyTransform.transform, Observed(t.MT1));
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.Equal(1f, gun.MuzzlePos.localPosition.z);
            Assert.Same(gun.Bolt.transform, Observed(t.MT1));
            Assert.Same(t.DummyTransform.transform, Observed(t.MT2));
            // One gun call is logged per own shot.
            Assert.Equal(2, gun.Calls.Count);
        }

        [Fact]
        public void AdvancedFireSelector_StepsModesAndBlastJumps()
        {
            FVRViveHand hand = Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out FVRFireArmChamber chamber);
            var sel = Host.Make<AdvancedFireSelector>(gun.transform);
            sel.Gun = gun;
            sel.TextObject = sel.Add<Text>();
            // SEMI changes the bolt spring and sets a burst of 1. JUMP writes mode type 1 and
            // blast jumps by 0.5 on each shot.
            sel.Firemodes = new[] {
                new AdvancedFireSelector.AdvancedFiremode { DisplayText = "SEMI", SuperBurstAmount = 1, ChangesBoltSpeed = true, ForwardRearwardStiffness = new Vector3(1f, 2f, 3f) },
                new AdvancedFireSelector.AdvancedFiremode { DisplayText = "JUMP", Firemode = (OpenBoltReceiver.FireSelectorModeType)1, BlastJumpOnFire = true, BlastJumpAmnt = 0.5f } };
            Host.On(gun);
            Host.Grab(hand, gun);
            Host.Run();
            // The third component of ForwardRearwardStiffness, 3, becomes the bolt spring
            // stiffness.
            Assert.Equal(("SEMI", 1, 3f), (sel.TextObject.text, gun.SuperBurstAmount, gun.Bolt.BoltSpringStiffness));
            gun.Fire(chamber, gun.MuzzlePos, true);
            // SEMI must not blast jump.
            Assert.Empty(GM.CurrentMovementManager.Blasts);

            hand.IsInStreamlinedMode = true;
            // In streamlined mode, pressing and then releasing AX steps to the next mode.
            hand.Input.AXButtonDown = true;
            Host.Run();
            hand.Input.AXButtonDown = false;
            Host.Run();
            // JUMP leaves the stiffness at the 3 set by SEMI and shows a burst of 7. Its mode type
            // is written into the receiver's only selector mode, and one FireSelector sound plays.
            Assert.Equal(("JUMP", 7, 3f), (sel.TextObject.text, gun.SuperBurstAmount, gun.Bolt.BoltSpringStiffness));
            Assert.Equal(1, (int)gun.FireSelector_Modes[0].ModeType);
            Assert.Equal(FirearmAudioEventType.FireSelector, gun.AudioEvents.Single());
            gun.Fire(chamber, gun.MuzzlePos, true);
            // A JUMP shot records one blast of strength 0.5 along -z.
            Assert.Equal((new Vector3(0f, 0f, -1f), 0.5f, true), GM.CurrentMovementManager.Blasts.Single());

            hand.IsInStreamlinedMode = false;
            // Outside streamlined mode, a left touchpad press leads back to SEMI.
            hand.Input.TouchpadDown = true;
            hand.Input.TouchpadAxes = Vector2.left;
            Host.Run();
            Assert.Equal("SEMI", sel.TextObject.text);
        }

        [Fact]
        public void VickersKMagazineRelease_OpenLatchEjectsOnShotUntilNewMag()
        {
            FVRViveHand hand = Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out FVRFireArmChamber chamber);
            var v = Host.Make<VickersKMagazineRelease>(gun.transform);
            v.Gun = gun;
            v.MagGrabTrigger = Objects(gun, 1)[0];
            (v.Latch, v.Catch) = (Host.Point(gun.transform), Host.Point(gun.transform));
            Host.Mag(gun, 5);
            Host.On(gun);
            Host.Run();
            // With the latch shut, a shot keeps the magazine in and the magazine grab trigger
            // stays hidden.
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.NotNull(gun.Magazine);
            Assert.False(v.MagGrabTrigger.activeSelf);

            // Opening the latch turns it to 330 (minus 30) degrees, moves the catch back 0.0075,
            // shows the grab trigger and plays one handling sound. The next shot then drops the
            // magazine.
            v.SimpleInteraction(hand);
            Host.Run();
            Assert.Equal(330f, v.Latch.localEulerAngles.x, 3);
            Assert.Equal(-0.0075f, v.Catch.localPosition.z, 5);
            Assert.True(v.MagGrabTrigger.activeSelf);
            Assert.Single(gun.HandlingSounds);
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.Null(gun.Magazine);

            // A frame after the drop, a new magazine closes the latch again, so the shot after
            // that keeps it.
            Host.Run();
            Host.Mag(gun, 5);
            Host.Run();
            Assert.Equal(0f, v.Latch.localEulerAngles.x, 3);
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.NotNull(gun.Magazine);
        }

        [Fact]
        public void OpenBoltFakeChamberDisplay_ShownWhileBoltBackAndMagHasRounds()
        {
            Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out _);
            var d = Host.Make<OpenBoltFakeChamberDisplay>(gun.transform);
            (d.Gun, d.Bolt, d.DisplayRound) = (gun, gun.Bolt, Objects(gun, 1)[0]);
            FVRFireArmMagazine mag = Host.Mag(gun, 1);
            Host.On(gun);
            // Sets the bolt position, runs a frame and reports whether the display round is shown.
            bool Shown(OpenBoltReceiverBolt.BoltPos pos)
            {
                gun.Bolt.CurPos = pos;
                Host.Run();
                return d.DisplayRound.activeSelf;
            }
            Assert.False(Shown(OpenBoltReceiverBolt.BoltPos.Forward));
            Assert.False(Shown(OpenBoltReceiverBolt.BoltPos.ForwardToMid));
            // Only the rear bolt position with a round in the magazine shows it.
            Assert.True(Shown(OpenBoltReceiverBolt.BoltPos.Rear));
            // Emptying the one-round magazine hides it, and so does removing the magazine
            // afterwards.
            mag.RemoveRound(0);
            Assert.False(Shown(OpenBoltReceiverBolt.BoltPos.Rear));
            gun.EjectMag();
            Assert.False(Shown(OpenBoltReceiverBolt.BoltPos.Rear));
        }

        [Fact]
        public void StAX3MovingPart_PosesFollowBoltAndMagReleasesOncePerTurn()
        {
            FVRViveHand hand = Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out _);
            var m = Host.Make<StAX3MovingPart>(gun.transform);
            m.Bolt = gun.Bolt;
            m.Parts = new[] {
                new StAX3MovingPart.StAX3Part { Part = Host.Point(gun.transform), EndPose = new Vector3(20f, 0f, 0f), IsRotate = true },
                new StAX3MovingPart.StAX3Part { Part = Host.Point(gun.transform), StartPose = Vector3.up, EndPose = Vector3.right } };
            Host.Mag(gun, 5);
            Host.On(gun);
            // Holding the bolt puts the parts at their end poses: 20 degrees about x for the
            // rotating part, and local position right for the moving part.
            Host.Grab(hand, gun.Bolt);
            Host.Run();
            Assert.Equal(20f, m.Parts[0].Part.localEulerAngles.x, 3);
            Assert.Equal(Vector3.right, m.Parts[1].Part.localPosition);
            Assert.NotNull(gun.Magazine);

            // Turning the held bolt to 30 ejects the magazine once. A magazine loaded afterwards,
            // while the bolt stays at 30, is kept.
            gun.Bolt.m_currentBoltRot = 30f;
            Host.Run();
            Host.Mag(gun, 5);
            Host.Run();
            Assert.NotNull(gun.Magazine);
            gun.Bolt.EndInteraction(hand);
            // Released and turned back to 0, the parts return to their start poses: 0 degrees and
            // up.
            gun.Bolt.m_currentBoltRot = 0f;
            Host.Run();
            Assert.Equal(0f, m.Parts[0].Part.localEulerAngles.x, 3);
            Assert.Equal(Vector3.up, m.Parts[1].Part.localPosition);
            // A fresh turn to 30 ejects the magazine again, the second EjectMag of the test.
            gun.Bolt.m_currentBoltRot = 30f;
            Host.Run();
            Assert.Null(gun.Magazine);
            Assert.Equal(2, gun.Calls.Count(c => c == "EjectMag"));
        }

        [Fact]
        public void FliegerfaustExtraMuzzles_TwoVolleysOfFour()
        {
            Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out FVRFireArmChamber chamber);
            var f = Host.Make<FliegerfaustExtraMuzzles>(gun.transform);
            f.Gun = gun;
            f.Muzzles1 = Points(gun, 1f, 2f, 3f, 4f);
            f.Muzzles2 = Points(gun, 5f, 6f, 7f, 8f);
            f.ProjectilePrefab = Host.Make<BallisticProjectile>().gameObject;
            Host.On(gun);
            // The first shot fires four projectiles at muzzles z 1 to 4 straight away.
            gun.Fire(chamber, gun.MuzzlePos, true);
            Host.Run(2);
            gun.Fire(chamber, gun.MuzzlePos, true);
            // Only those first four have fired, and no recoil is logged, when the second shot's
            // round is cleared. Five frames later, four more come from muzzles z 5 to 8.
            chamber.SetRound(null);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, BallisticProjectile.Fired.Select(p => p.Projectile.transform.position.z));
            Assert.Empty(gun.Recoils);
            Host.Run(5);
            Assert.Equal(new[] { 5f, 6f, 7f, 8f }, BallisticProjectile.Fired.Skip(4).Select(p => p.Projectile.transform.position.z));
            // Every projectile is attributed to the gun. One half-strength recoil is logged across
            // both volleys, and the gun makes one muzzle smoke call and one gunshot audio call.
            Assert.All(BallisticProjectile.Fired, p => Assert.Same(gun, p.Firearm));
            Assert.Equal(0.5f, gun.Recoils.Single().Multiplier);
            Assert.Equal(new[] { "FireMuzzleSmoke", "PlayAudioGunShot" }, gun.Calls);
        }

        [Fact]
        public void MicroMissiles_SwapsLauncherModeAndRefills()
        {
            FVRViveHand hand = Host.Scene();
            OpenBoltReceiver gun = OpenBolt(out _);
            var mm = Host.Make<MicroMissiles>(gun.transform);
            mm.Gun = gun;
            gun.TriggerFiringThreshold = 0.8f;
            mm.LauncherMuzzle = Host.Point(gun.transform, 2f);
            mm.LauncherMag = Host.Make<FVRFireArmMagazine>(gun.transform);
            mm.Launcher = Host.Point(gun.transform);
            mm.LauncherYUp = 0.2f;
            (mm.MagTrigger, mm.BeltGrabTrigger) = (Objects(gun, 1)[0], Objects(gun, 1)[0]);
            mm.DD = gun.Add<FVRFirearmBeltDisplayData>();
            mm.DD.Firearm = gun;
            FVRFireArmMagazine box = Host.Mag(gun, 50);
            box.BeltGrabTrigger = Host.Point(box.transform);
            Transform muzzle = gun.MuzzlePos;
            Host.On(gun);
            Host.Grab(hand, gun);
            hand.IsInStreamlinedMode = true;
            // Presses B/Y for one frame, releases it, and lets 30 frames pass so the swap can
            // finish.
            void Swap() { hand.Input.BYButtonDown = true; Host.Run(); hand.Input.BYButtonDown = false; Host.Run(30); }

            Swap();
            // In launcher mode the gun's magazine and muzzle are the launcher's, the launcher is
            // raised to LauncherYUp 0.2, and both grab triggers are hidden.
            Assert.Equal((mm.LauncherMag, mm.LauncherMuzzle), (gun.Magazine, gun.MuzzlePos));
            Assert.Equal(0.2f, mm.Launcher.localPosition.y, 2);
            Assert.False(mm.MagTrigger.activeSelf || box.BeltGrabTrigger.gameObject.activeSelf);
            // Over 300 frames the launcher magazine refills to six rounds.
            Host.Run(300);
            Assert.Equal(6, mm.LauncherMag.m_numRounds);

            Swap();
            // Swapping back restores the belt box, the original muzzle, the lowered launcher, both
            // triggers and the box connection. Each swap made one bolt call.
            Assert.Equal((box, muzzle), (gun.Magazine, gun.MuzzlePos));
            Assert.Equal(0f, mm.Launcher.localPosition.y, 2);
            Assert.True(mm.MagTrigger.activeSelf && box.BeltGrabTrigger.gameObject.activeSelf && gun.ConnectedToBox);
            Assert.Equal(2, gun.Bolt.Calls.Count);
            // Once the box is ejected, two swaps leave the gun with no magazine: neither the
            // launcher magazine nor the ejected box ends up loaded.
            gun.EjectMag();
            Swap();
            Swap();
            Assert.Null(gun.Magazine);
        }

        [Fact]
        public void WaltherToggleLockHandle_GroupWatchesBoltWhileHeld()
        {
            FVRViveHand hand = Host.Scene();
            TubeFedShotgun gun = Host.Gun<TubeFedShotgun>(out _);
            var w = Host.Make<WaltherToggleLockHandle>(gun.transform);
            w.Bolt = Host.Make<TubeFedShotgunBolt>(gun.transform);
            w.MT = MT(gun);
            Host.On(gun);
            Host.Run();
            // While the bolt is not held, the group watches the handle's own transform. Holding
            // the bolt switches it to the bolt, and releasing switches it back.
            Assert.Same(w.transform, Observed(w.MT));
            Host.Grab(hand, w.Bolt);
            Host.Run();
            Assert.Same(w.Bolt.transform, Observed(w.MT));
            w.Bolt.EndInteraction(hand);
            Host.Run();
            Assert.Same(w.transform, Observed(w.MT));
        }

        [Fact]
        public void FirearmMultipleReciprocatingBarrels_NextBarrelAndMuzzleEachShot()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber chamber);
            var r = Host.Make<FirearmMultipleReciprocatingBarrels>(gun.transform);
            r.Gun = gun;
            r.Muzzles = Points(gun, 1f, 2f, 3f);
            r.Barrels = Points(gun, 0f, 0f, 0f);
            r.MT = MT(gun, r.Barrels[0]);
            Host.On(gun);
            // Each shot moves the group's transform to the next barrel (1, 2, then back to 0) and
            // the muzzle to the one after that barrel, so barrel i pairs with muzzle (i + 1) % 3.
            foreach (int i in new[] { 1, 2, 0 })
            {
                gun.Fire(chamber, gun.MuzzlePos, true);
                Assert.Same(r.Barrels[i], r.MT.TransformGroups[0].ManipulationDefinitions[0].ManipulatedTransform);
                Assert.Equal(r.Muzzles[(i + 1) % 3].localPosition, gun.MuzzlePos.localPosition);
            }
        }

        [Fact]
        public void BoltActionRifleFireSecondChamber_FiresFullSecondChamberWithRecoil()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber chamber);
            // Both stabilized flags are set so the logged recoil can be checked against them.
            gun.TwoHandStabilized = gun.ForegripStabilized = true;
            var s = Host.Make<BoltActionRifleFireSecondChamber>(gun.transform);
            s.Gun = gun;
            s.Chamber = Host.Chamber(gun);
            s.MuzzlePoint = Host.Point(gun.transform, 1f);
            Host.On(gun);
            // Two calls log three shots: the first also fires the second chamber from MuzzlePoint,
            // and the second does not, since that chamber is then empty.
            gun.Fire(chamber, gun.MuzzlePos, true);
            gun.Fire(chamber, gun.MuzzlePos, true);
            Assert.Equal(new[] { gun.MuzzlePos, s.MuzzlePoint, gun.MuzzlePos }, gun.Shots.Select(x => x.Muzzle));
            Assert.Same(s.Chamber, gun.Shots[1].Chamber);
            // Only one recoil is logged over both shots, at multiplier 1.
            Assert.Equal((true, true, false, 1f), gun.Recoils.Single());
            Assert.False(s.Chamber.IsFull);
        }

        [Fact]
        public void LeverActionTwinMag_FeedsFromMag1ThenMag2()
        {
            Host.Scene();
            LeverActionFirearm gun = Host.Gun<LeverActionFirearm>(out _);
            var t = Host.Make<LeverActionTwinMag>(gun.transform);
            t.Gun = gun;
            (t.Mag1, t.Mag2) = (Host.Make<FVRFireArmMagazine>(gun.transform), Host.Make<FVRFireArmMagazine>(gun.transform));
            // Only the first magazine gets a round, so it feeds first.
            t.Mag1.AddRound(FireArmRoundClass.Default, false, false);
            Transform[] p = Points(gun, 1f, 2f, 3f, 4f);
            (t.LowerPathForward1, t.LowerPathRearward1, t.LowerPathForward2, t.LowerPathRearward2) = (p[0], p[1], p[2], p[3]);
            Host.On(gun);
            Host.Run();
            // While Mag1 has rounds, the gun uses it and the first pair of lower path points. Once
            // it is empty, the second magazine and its path points take over.
            Assert.Equal((t.Mag1, p[0], p[1]), (gun.Magazine, gun.ReceiverLowerPathForward, gun.ReceiverLowerPathRearward));
            t.Mag1.RemoveRound(0);
            Host.Run();
            Assert.Equal((t.Mag2, p[2], p[3]), (gun.Magazine, gun.ReceiverLowerPathForward, gun.ReceiverLowerPathRearward));
        }
    }
}
