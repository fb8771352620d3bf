/*
 * Tests for the break-action, tube-fed, modular and special shotgun scripts. Each test starts with
 * Host.Scene and builds a gun from Host helpers plus the small builders here. The script's fields
 * are set before Host.On, and the script is then driven by direct calls such as EnablePart,
 * SimpleInteraction or SendMessage. It can also be driven by hand input over frames stepped with
 * Host.Run. Tap and Drag package the common input patterns: a one-frame touchpad press, and a
 * two-frame hand move along z. Assertions read gun state and the sounds recorded in AudioEvents,
 * HandlingSounds and SM.Played. Loop tests call Host.Scene again for each case, so no case sees
 * objects from the one before.
 */
using System.Collections.Generic;
using System.Linq;
using DalteNo;
using FistVR;
using ModularWorkshop;
using UnityEngine;
using Xunit;
using Ev = FistVR.FirearmAudioEventType;
using Bolt = FistVR.TubeFedShotgunBolt.BoltPos;
using Faux = DalteNo.TubeFedShotgunFakeAutoMagSwitcher.FauxMag;
using Mode = FistVR.TubeFedShotgun.ShotgunMode;

namespace Scripts.Tests
{
    public class ShotgunTests
    {
        /// <summary>
        /// Two touchpad directions. Which one a script reacts to is up to that script; several
        /// tests tap the ignored direction first to prove it does nothing.
        /// </summary>
        static readonly Vector2 Down = new Vector2(0f, -1f), Left = new Vector2(-1f, 0f);

        // One frame with the touchpad pressed at axes.
        static void Tap(FVRViveHand hand, Vector2 axes)
        {
            hand.Input.TouchpadAxes = axes;
            hand.Input.TouchpadDown = true;
            Host.Run();
            // The press flag is cleared after the frame so the next frame does not see a second
            // press.
            hand.Input.TouchpadDown = false;
        }

        // Two frames with the hand at z: the held part follows it, then sees where it is.
        static void Drag(FVRViveHand hand, float z)
        {
            hand.Input.Pos = new Vector3(0f, 0f, z);
            // Two frames are needed: the held part follows the hand in the first and reacts to its
            // new place in the second.
            Host.Run(2);
        }

        /// <summary>
        /// Creates a child point of the parent at local offset z.
        /// </summary>
        static Transform P(Component parent, float z = 0f) => Host.Point(parent.transform, z);

        static GameObject Obj(Component parent) => P(parent).gameObject;

        /// <summary>
        /// Wraps a chamber in a barrel entry; other barrel fields keep their defaults unless set
        /// afterwards.
        /// </summary>
        static BreakActionWeapon.BreakActionBarrel Barrel(FVRFireArmChamber c) => new BreakActionWeapon.BreakActionBarrel { Chamber = c };

        static BreakActionMainHandFireSelector Selector(FVRViveHand hand)
        {
            var gun = Host.Make<BreakActionWeapon>();
            gun.Triggers = new[] { P(gun) };
            // The single-barrel trigger travel is 10. The multi-fire state is expected to report
            // 20, and switching back restores 10.
            gun.TriggerPulled = 10f;
            var sel = Host.Make<BreakActionMainHandFireSelector>(gun.transform);
            sel.Weapon = gun;
            sel.SelectorSwitch = P(gun);
            sel.PosMultiFire = Vector3.down;
            sel.RotEngaged = new Vector3(0f, 0f, 30f);
            sel.ShowOnSingle = Obj(gun);
            sel.ShowOnMulti = Obj(gun);
            sel.SwapsTrigger = true;
            sel.SecondTrigger = P(gun);
            Host.On(gun);
            Host.Grab(hand, gun);
            return sel;
        }

        [Fact]
        public void BreakActionMainHandFireSelector_SwapsBarrelsSelectorAndTrigger()
        {
            var hand = Host.Scene();
            var sel = Selector(hand);
            var gun = sel.Weapon;
            var first = gun.Triggers[0];
            // Left changes nothing. Down switches to fire-all-barrels, which moves the selector to
            // PosMultiFire, uses SecondTrigger as Triggers[0], and shows the multi indicator while
            // hiding the single one.
            Tap(hand, Left);
            Assert.False(gun.FireAllBarrels);
            Tap(hand, Down);
            Assert.Equal((true, Vector3.down, sel.SecondTrigger, 20f, false, true), (gun.FireAllBarrels, sel.SelectorSwitch.localPosition, gun.Triggers[0], gun.TriggerPulled, sel.ShowOnSingle.activeSelf, sel.ShowOnMulti.activeSelf));
            // In streamlined mode the AX button switches back, restoring the first trigger, travel
            // 10, the zero position and the single indicator.
            hand.IsInStreamlinedMode = hand.Input.AXButtonDown = true;
            Host.Run();
            Assert.Equal((false, Vector3.zero, first, 10f, true, false), (gun.FireAllBarrels, sel.SelectorSwitch.localPosition, gun.Triggers[0], gun.TriggerPulled, sel.ShowOnSingle.activeSelf, sel.ShowOnMulti.activeSelf));
            // With IsRot set, the toggle rotates the switch by RotEngaged (z 30) instead of moving
            // it. The Left tap made no sound, so three toggles give three selector events.
            sel.IsRot = true;
            Tap(hand, Down);
            Assert.Equal(30f, sel.SelectorSwitch.localEulerAngles.z, 3);
            Assert.Equal(new[] { Ev.FireSelector, Ev.FireSelector, Ev.FireSelector }, gun.AudioEvents);
        }

        static BreakActionPullableLatch Latch(FVRViveHand hand, bool ejector, bool latched)
        {
            var gun = Host.Make<BreakActionWeapon>();
            gun.m_isLatched = latched;
            gun.Barrels = new[] { Barrel(Host.Chamber(gun)) };
            var latch = Host.Make<BreakActionPullableLatch>(gun.transform);
            latch.Weapon = gun;
            latch.Point_Fore = P(gun);
            latch.Point_Rear = P(gun, -0.1f);
            latch.IsCartridgeEjector = ejector;
            Host.On(gun);
            Host.Grab(hand, latch);
            return latch;
        }

        [Fact]
        public void BreakActionPullableLatch_EjectsFromOpenGunOrUnlatchesAndSpringsBack()
        {
            // The cases are ejector on an open gun, ejector on a latched gun, and a plain latch on
            // a latched gun.
            foreach ((bool ejector, bool latched) in new[] { (true, false), (true, true), (false, true) })
            {
                var hand = Host.Scene();
                var latch = Latch(hand, ejector, latched);
                var gun = latch.Weapon;
                // Once the latch is set up, the gun reports both EjectsOnOpen and HasLatchButton.
                Assert.True(gun.EjectsOnOpen && gun.HasLatchButton);
                Drag(hand, -0.05f);
                // Half the travel (-0.05) unlatches only in the plain-latch case.
                Assert.Equal(!ejector, gun.IsExternallyUnlatched);
                Drag(hand, -0.1f);
                // Full travel empties the chamber only for an ejector on an open gun; a latched
                // gun keeps its shell.
                Assert.Equal(!ejector || latched, gun.Barrels[0].Chamber.IsFull);
                latch.EndInteraction(hand);
                // Six frames after release the latch has sprung back to z 0. It is no longer
                // unlatched, and only the ejector-on-latched case stays latched.
                Host.Run(6);
                Assert.Equal(0f, latch.transform.localPosition.z, 4);
                Assert.Equal((false, ejector && latched), (gun.IsExternallyUnlatched, gun.IsLatched));
                // Ejector latches play HandleBack then HandleForward; the plain latch plays
                // BipodClosed then HandleForwardEmpty.
                Assert.Equal(ejector ? new[] { Ev.HandleBack, Ev.HandleForward } : new[] { Ev.BipodClosed, Ev.HandleForwardEmpty }, gun.AudioEvents);
            }
        }

        // An open gun with three empty barrels and its loader slot; a free loader with two rounds.
        static (BreakActionSpeedloaderTrigger, Collider, BreakActionWeapon) Speedloader()
        {
            var gun = Host.Make<BreakActionWeapon>();
            gun.m_isLatched = false;
            // All three chambers start empty. Loader display bullet i sits at z i + 1, so each
            // loaded chamber's LoadedFrom.z shows which bullet fed it.
            gun.Barrels = Enumerable.Range(0, 3).Select(i => Barrel(Host.Chamber(gun, false))).ToArray();
            var slot = Host.Make<BreakActionSpeedloaderInsertTrigger>(gun.transform);
            slot.Weapon = gun;
            var loader = Host.Make<FVRFireArmMagazine>();
            loader.DisplayBullets = gun.Barrels.Select((b, i) => P(loader, i + 1).gameObject).ToArray();
            for (int i = 0; i < 2; i++)
            {
                loader.AddRound(FireArmRoundClass.Default, false, false);
            }
            var trig = Host.Make<BreakActionSpeedloaderTrigger>(loader.transform);
            trig.Loader = loader;
            Host.On(gun);
            Host.On(loader);
            // The box collider on the insert slot is the collider a successful load enters with.
            return (trig, slot.Add<BoxCollider>(), gun);
        }

        [Fact]
        public void BreakActionSpeedloaderTrigger_LoadsEachEmptyBarrelFromItsOwnBullet()
        {
            // Cases 0 to 4 each break one condition: a latched gun, a different round type, a
            // loader held by a firearm, a loader in a quickbelt slot, and a collider that is not
            // the slot. Case 5 meets them all.
            for (int k = 0; k < 6; k++)
            {
                Host.Scene();
                var (trig, slot, gun) = Speedloader();
                // Barrel 1 is filled beforehand, so a load must skip it.
                gun.Barrels[1].Chamber.Autochamber(FireArmRoundClass.Default);
                gun.m_isLatched = k == 0;
                trig.Loader.RoundType = k == 1 ? (FireArmRoundType)1 : gun.RoundType;
                trig.Loader.FireArm = k == 2 ? gun : null;
                trig.Loader.QuickbeltSlot = k == 3 ? Host.Make<FVRQuickBeltSlot>() : null;
                // SendMessage calls the trigger handler directly with the chosen collider, so no
                // physics step is needed.
                trig.SendMessage("OnTriggerEnter", k == 4 ? gun.Add<BoxCollider>() : slot);
                bool loads = k == 5;
                Assert.Equal(new[] { loads, true, loads }, gun.Barrels.Select(b => b.Chamber.IsFull));
                // In case 5, barrels 0 and 2 take the bullets at z 1 and 3, and barrel 1 keeps
                // LoadedFrom.z 0. Both rounds are used (2 becomes 0), with one ShutterClosed per
                // loaded barrel.
                Assert.Equal(loads ? new[] { 1f, 0f, 3f } : new[] { 0f, 0f, 0f }, gun.Barrels.Select(b => b.Chamber.LoadedFrom.z));
                Assert.Equal((loads ? 0 : 2, loads ? 2 : 0), (trig.Loader.m_numRounds, gun.AudioEvents.Count(e => e == Ev.ShutterClosed)));
            }
        }

        [Fact]
        public void BreakActionToggleChokeForend_ScalesSpreadAndSwitchesIndicators()
        {
            var hand = Host.Scene();
            var gun = Host.Make<BreakActionWeapon>();
            var choke = Host.Make<BreakActionToggleChokeForend>(gun.transform);
            choke.Gun = gun;
            choke.Grip = Host.Grip<FVRAlternateGrip>(gun);
            choke.ActiveIndicator = Obj(gun);
            choke.InactiveIndicator = Obj(gun);
            // Only the first chamber holds a round; the second is empty.
            choke.Chambers = new[] { Host.Chamber(gun), Host.Chamber(gun, false) };
            choke.BaseSpread = 1f;
            choke.ChokeEnableClip = new AudioEvent();
            choke.ChokeDisableClip = new AudioEvent();
            var round = choke.Chambers[0].m_round;
            round.ProjectileSpread = 1f;
            Host.On(gun);
            Host.Grab(hand, choke.Grip);
            Tap(hand, Down);
            // The extra frames let the choke apply its spread after the Down tap on the grip.
            Host.Run(2);
            // Engaged, the spread is halved: base 1 becomes 0.5, with the active indicator shown.
            Assert.Equal((0.5f, true, false), (round.ProjectileSpread, choke.ActiveIndicator.activeSelf, choke.InactiveIndicator.activeSelf));
            hand.IsInStreamlinedMode = hand.Input.AXButtonDown = true;
            Host.Run();
            // The AX button in streamlined mode disengages it, restoring spread 1 and the inactive
            // indicator. The enable and disable clips each play once, in that order.
            Assert.Equal((1f, false, true), (round.ProjectileSpread, choke.ActiveIndicator.activeSelf, choke.InactiveIndicator.activeSelf));
            Assert.Equal(new[] { choke.ChokeEnableClip, choke.ChokeDisableClip }, gun.HandlingSounds.Select(s => s.Event));
        }

        [Fact]
        public void ModularBreakActionLever_SwapsLatchAndRestoresIt()
        {
            Host.Scene();
            var gun = Host.Make<BreakActionWeapon>();
            var latch = gun.Latch = P(gun);
            gun.MaxRotExtent = 30f;
            var lever = Host.Make<ModularBreakActionLever>(gun.transform);
            lever.Latch = P(lever);
            lever.MaxRotExtent = 60f;
            Host.On(gun);
            // Enabling the lever puts its latch on the gun with axis Y and extent 60.
            lever.EnablePart();
            Assert.Equal((lever.Latch, FVRPhysicalObject.Axis.Y, 60f), (gun.Latch, gun.LatchAxis, gun.MaxRotExtent));
            // Disabling restores the gun's own latch, axis X and extent 30, which were captured
            // before EnablePart.
            lever.DisablePart();
            Assert.Equal((latch, FVRPhysicalObject.Axis.X, 30f), (gun.Latch, gun.LatchAxis, gun.MaxRotExtent));
        }

        /// <summary>
        /// Gives each of the n gas effects its own particle system under the gun.
        /// </summary>
        static GasOutEffect[] Gas(Component gun, int n) =>
            Enumerable.Range(0, n).Select(i => new GasOutEffect { PSystem = Host.Make<ParticleSystem>(gun.transform) }).ToArray();

        [Fact]
        public void ModularBreakActionWeaponBarrels_ReplacesAndRestoresBarrelSetup()
        {
            Host.Scene();
            var gun = Host.Make<BreakActionWeapon>();
            gun.HingeLimit = 45f;
            gun.HingeEjectLimit = 40f;
            gun.Hinge = gun.Add<HingeJoint>();
            gun.ObjectWrapper = new FVRObject();
            gun.MuzzleEffects = new[] { new MuzzleEffect() };
            gun.GasOutEffects = Gas(gun, 2);
            gun.FChambers.Add(Host.Chamber(gun));
            var part = Host.Make<ModularBreakActionWeaponBarrels>(gun.transform);
            var barrel = Barrel(Host.Make<FVRFireArmChamber>(part.transform));
            barrel.Muzzle = P(part);
            barrel.GasOutIndexBreach = 1;
            part.Barrels = new[] { barrel };
            part.ChangesBreakOpenAngle = part.UsesManuallyCockedHammers = part.ChangesMuzzleState = part.ChangesMuzzleFire = true;
            part.RoundType = (FireArmRoundType)1;
            part.MuzzleState = (FVRFireArm.MuzzleState)1;
            part.MuzzleFire = (MuzzleEffectEntry)1;
            part.MuzzleFireValuesToReplace = new[] { 0 };
            Host.On(gun);
            // Enabling installs the part's barrels. The barrel chamber replaces FChambers and gets
            // the gun as its firearm.
            part.EnablePart();
            Assert.Equal((part.Barrels, barrel.Chamber, gun), (gun.Barrels, gun.FChambers.Single(), barrel.Chamber.Firearm));
            // With ChangesBreakOpenAngle set, hinge limit 45, eject limit 40 and the spring target
            // become 30, 25 and 30.
            Assert.Equal((30f, 25f, 30f, true), (gun.HingeLimit, gun.HingeEjectLimit, gun.Hinge.spring.targetPosition, gun.UsesManuallyCockedHammers));
            // Round type, wrapper round type, default muzzle state and the entry of
            // MuzzleEffects[0] (the index listed in MuzzleFireValuesToReplace) all become 1.
            Assert.Equal((1, 1, 1, 1), ((int)gun.RoundType, (int)gun.ObjectWrapper.RoundType, (int)gun.DefaultMuzzleState, (int)gun.MuzzleEffects[0].Entry));
            // GasOutIndexBreach 1 parents gas effect 1 to the barrel chamber; effect 0 goes to the
            // barrel muzzle.
            Assert.Equal((barrel.Muzzle, barrel.Chamber.transform), (gun.GasOutEffects[0].Parent, gun.GasOutEffects[1].Parent));
            part.DisablePart();
            Assert.Equal((null, 0, 0, 0), (gun.Barrels, gun.FChambers.Count, (int)gun.DefaultMuzzleState, (int)gun.MuzzleEffects[0].Entry));
            // DisablePart returns the hinge values to 45, 40 and 45 and turns off manually cocked
            // hammers.
            Assert.Equal((45f, 40f, 45f, false), (gun.HingeLimit, gun.HingeEjectLimit, gun.Hinge.spring.targetPosition, gun.UsesManuallyCockedHammers));
        }

        [Fact]
        public void ModularBreakActionWeaponGasTweak_ShowsOnlyCurrentBarrelsGas()
        {
            Host.Scene();
            var gun = Host.Make<ModularBreakActionWeapon>();
            gun.Barrels = new[] { Barrel(null) };
            // Four effects carry particle systems and a fifth has none. Only the first four are
            // checked.
            gun.GasOutEffects = Gas(gun, 4).Append(new GasOutEffect()).ToArray();
            gun.Add<ModularBreakActionWeaponGasTweak>().Weapon = gun;
            Host.On(gun);
            Host.Run();
            // With one barrel, effects 0 and 1 are shown and 2 and 3 are hidden.
            Assert.Equal(new[] { true, true, false, false }, gun.GasOutEffects.Take(4).Select(g => g.PSystem.gameObject.activeSelf));
            gun.Barrels = new[] { Barrel(null), Barrel(null) };
            Host.Run();
            // With two barrels, all four are shown.
            Assert.True(gun.GasOutEffects.Take(4).All(g => g.PSystem.gameObject.activeSelf));
        }

        [Fact]
        public void ModularShotgunFireModePart_CopiesFireAllBarrels()
        {
            Host.Scene();
            var breakGun = Host.Make<ModularBreakActionWeapon>();
            var tubeGun = Host.Make<ModularTubeFedMultiBarrelShotgun>();
            // The same part type is enabled on a break-action gun and on a tube-fed multi-barrel
            // gun, and both must take FireAllBarrels.
            foreach (FVRFireArm gun in new FVRFireArm[] { breakGun, tubeGun })
            {
                var part = Host.Make<ModularShotgunFireModePart>(gun.transform);
                part.FireAllBarrels = true;
                Host.On(gun);
                part.EnablePart();
            }
            Assert.True(breakGun.FireAllBarrels && tubeGun.FireAllBarrels);
        }

        [Fact]
        public void TubeFedMultiBarrelShotgunFireSelector_TogglesFireAllBarrels()
        {
            var hand = Host.Scene();
            var gun = Host.Make<TubeFedMultiBarrelShotgun>();
            var sel = Host.Make<TubeFedMultiBarrelShotgunFireSelector>(gun.transform);
            sel.Gun = gun;
            sel.Selector = P(gun);
            sel.XRotEnabled = 30f;
            Host.On(gun);
            // Each press toggles FireAllBarrels and rotates the selector to XRotEnabled (30) or
            // back to 0, with one FireSelector event.
            sel.SimpleInteraction(hand);
            Assert.Equal((true, 30f), (gun.FireAllBarrels, sel.Selector.localEulerAngles.x));
            sel.SimpleInteraction(hand);
            Assert.Equal((false, 0f), (gun.FireAllBarrels, sel.Selector.localEulerAngles.x));
            Assert.Equal(new[] { Ev.FireSelector, Ev.FireSelector }, gun.AudioEvents);
        }

        [Fact]
        public void TubeFedShotgunAutoMagSwitcher2_FeedsLeftThenRightWhenLeftFull()
        {
            var hand = Host.Scene();
            var gun = Host.Make<TubeFedShotgun>();
            var sw = gun.Add<TubeFedShotgunAutoMagSwitcher2>();
            sw.Gun = gun;
            sw.Switch = P(gun);
            sw.RotLeftRight = new Vector2(10f, 20f);
            // The left tube starts full (2 of 2) and the right tube starts empty (0 of 2).
            sw.MagL = Host.Mag(gun, 2, 2);
            sw.MagR = Host.Mag(gun, 0, 2);
            sw.LowerPathForwardL = P(gun);
            sw.LowerPathForwardR = P(gun);
            Host.On(gun);
            void Fed(bool right)
            {
                Host.Run();
                // Feeding a tube means it is the gun's magazine with its lower-path point in use.
                // The switch angle shows the side: z 10 for left, 20 for right.
                Assert.Equal(right ? (sw.MagR, sw.LowerPathForwardR) : (sw.MagL, sw.LowerPathForwardL), (gun.Magazine, gun.RoundPos_LowerPath_Forward));
                Assert.Equal(right ? 20f : 10f, sw.Switch.localEulerAngles.z, 3);
            }
            Host.Grab(hand, gun);
            Fed(false);
            // A round held in the other hand, with the left tube full, moves the feed to the right
            // tube.
            Host.Grab(hand.OtherHand, Host.On(Host.Make<FVRFireArmRound>()));
            Fed(true);
            // With one round taken from the left tube, the next frame feeds left again.
            sw.MagL.RemoveRound(0);
            Fed(false);
            // After the right tube gains a round, the next frame feeds right.
            sw.MagR.AddRound(FireArmRoundClass.Default, false, false);
            Fed(true);
        }

        static TubeFedShotgun Shotgun(bool loaded)
        {
            var gun = Host.Gun<TubeFedShotgun>(out FVRFireArmChamber chamber, loaded);
            gun.Chamber = chamber;
            gun.Bolt = Host.Make<TubeFedShotgunBolt>(gun.transform);
            gun.HasHandle = true;
            gun.Handle = Host.Make<TubeFedShotgunHandle>(gun.transform);
            return gun;
        }

        static void Is(TubeFedShotgun gun, Mode mode)
        {
            Host.Run();
            // Runs one frame, then checks that the mode and the handle lock agree: the handle is
            // locked only in Automatic.
            Assert.Equal((mode, mode == Mode.Automatic), (gun.Mode, gun.Handle.m_isHandleLocked));
        }

        [Fact]
        public void TubeFedShotgunAutoModeSwitch_AutomaticWhileChamberedPumpWhenEmpty()
        {
            // Runs once for a tube-fed gun and once for a magazine-fed gun.
            foreach (bool magFed in new[] { false, true })
            {
                Host.Scene();
                var gun = Shotgun(false);
                var mag = Host.Mag(gun, 1);
                gun.Mode = Mode.Automatic;
                // The gun starts in Automatic with a locked handle, so the first check proves that
                // an empty chamber forces pump mode.
                gun.Handle.m_isHandleLocked = true;
                var sw = gun.Add<TubeFedShotgunAutoModeSwitch>();
                sw.Gun = gun;
                sw.IsMagFed = magFed;
                Host.On(gun);
                Is(gun, Mode.PumpMode);
                gun.Chamber.Autochamber(FireArmRoundClass.Default);
                // A chambered round with the bolt at the rear still gives pump mode; only bolt
                // forward switches to Automatic.
                gun.Bolt.CurPos = Bolt.Rear;
                Is(gun, Mode.PumpMode);
                gun.Bolt.CurPos = Bolt.Forward;
                Is(gun, Mode.Automatic);
                gun.Chamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero);
                // After ejecting the chambered round, the magazine-fed gun stays Automatic while
                // its magazine holds a round, and the tube-fed gun drops to pump.
                Is(gun, magFed ? Mode.Automatic : Mode.PumpMode);
                mag.RemoveRound(0);
                // Once the magazine is also empty, both variants use pump mode.
                Is(gun, Mode.PumpMode);
            }
        }

        [Fact]
        public void TubeFedShotgunFakeAutoMagSwitcher_RightTubeUnderEightRounds()
        {
            Host.Scene();
            var gun = Host.Make<TubeFedShotgun>();
            gun.RoundPos_LowerPath_Forward = P(gun);
            gun.RoundPos_LowerPath_Rearward = P(gun);
            var sw = gun.Add<TubeFedShotgunFakeAutoMagSwitcher>();
            sw.Shotgun = gun;
            sw.Magazine = Host.Mag(gun, 7);
            sw.Trig = Host.Make<FVRFireArmMagazineReloadTrigger>(gun.transform);
            sw.Switch = P(gun);
            sw.FauxMags = new List<Faux>();
            // Fake magazine 0 uses points at z 1, 2 and 3, and fake magazine 1 uses z 4, 5 and 6.
            for (int z = 1; z < 7; z += 3)
            {
                sw.FauxMags.Add(new Faux { LowerPathForward = P(gun, z), LowerPathRearward = P(gun, z + 1), TrigPoint = P(gun, z + 2) });
            }
            Host.On(gun);
            void Fed(float z, float rot)
            {
                Host.Run();
                // The gun's two lower-path points and the reload trigger all move to the chosen
                // fake magazine's points.
                Assert.Equal(new[] { z, z + 1, z + 2 }, new[] { gun.RoundPos_LowerPath_Forward, gun.RoundPos_LowerPath_Rearward, sw.Trig.transform }.Select(t => t.position.z));
                Assert.Equal(rot, sw.Switch.localEulerAngles.z, 3);
            }
            // At 7 rounds fake magazine 1 (z 4) is used, with the switch at 344, which is -16 in
            // the 0 to 360 range.
            Fed(4f, 344f);
            sw.Magazine.AddRound(FireArmRoundClass.Default, false, false);
            // At 8 rounds it moves to fake magazine 0 (z 1), with the switch at 16.
            Fed(1f, 16f);
        }

        [Fact]
        public void TubeFedShotgunFireSelector_TogglesSlamFire()
        {
            var hand = Host.Scene();
            var gun = Host.Make<TubeFedShotgun>();
            var sel = gun.Add<TubeFedShotgunFireSelector>();
            sel.Shotgun = gun;
            sel.Switch = P(gun);
            sel.RotAuto = new Vector3(0f, 0f, 40f);
            Host.On(gun);
            Host.Grab(hand, gun);
            // Down does nothing; Left turns slam fire on and rotates the switch to RotAuto's z of
            // 40.
            Tap(hand, Down);
            Assert.False(gun.UsesSlamFireTrigger);
            Tap(hand, Left);
            Assert.Equal((true, 40f), (gun.UsesSlamFireTrigger, sel.Switch.localEulerAngles.z));
            // In streamlined mode BY turns slam fire off and returns the switch to 0. Only the two
            // real toggles make sounds.
            hand.IsInStreamlinedMode = hand.Input.BYButtonDown = true;
            Host.Run();
            Assert.Equal((false, 0f), (gun.UsesSlamFireTrigger, sel.Switch.localEulerAngles.z));
            Assert.Equal(new[] { Ev.FireSelector, Ev.FireSelector }, gun.AudioEvents);
        }

        [Fact]
        public void TubeFedShotgunMagazineCutoff_HoldsButtonWhilePumpHandPresses()
        {
            var hand = Host.Scene();
            var gun = Shotgun(false);
            Host.Mag(gun, 2);
            var cut = gun.Add<TubeFedShotgunMagazineCutoff>();
            cut.Shotgun = gun;
            cut.Button = P(gun);
            // ButtonLocalY holds the released y (0) and the pressed y (-0.01).
            cut.ButtonLocalY = new Vector2(0f, -0.01f);
            Host.On(gun);
            void Pressed(bool pressed)
            {
                Host.Run();
                Assert.Equal((!pressed, pressed ? -0.01f : 0f), (gun.Magazine.IsExtractable, cut.Button.localPosition.y));
            }
            Host.Grab(hand, gun.Handle);
            hand.Input.TouchpadAxes = Down;
            // Touching Down on the pump handle without pressing leaves the magazine extractable
            // and the button up.
            Pressed(false);
            hand.Input.TouchpadPressed = true;
            // A press on the handle holds the cutoff: the magazine cannot be extracted and the
            // button sits at -0.01.
            Pressed(true);
            gun.Handle.EndInteraction(hand);
            // Releasing the handle lets the button back up and makes the magazine extractable
            // again.
            Pressed(false);
        }

        [Fact]
        public void TubeFedShotgunVisualForeRelease_ShowsPressedWhileHeldDown()
        {
            var hand = Host.Scene();
            var gun = Host.Make<TubeFedShotgun>();
            var fr = gun.Add<TubeFedShotgunVisualForeRelease>();
            fr.Shotgun = gun;
            fr.ForeRelease = P(gun);
            fr.Angles = new Vector2(0f, 20f);
            Host.On(gun);
            Host.Grab(hand, gun);
            hand.Input.TouchpadPressed = true;
            hand.Input.TouchpadAxes = Vector2.up;
            Host.Run();
            // The lever still shows 20 after the gun is let go, so the pressed state from the last
            // held frame stays in place.
            gun.EndInteraction(hand);
            Host.Run();
            Assert.Equal(20f, fr.ForeRelease.localEulerAngles.x, 3);
            Host.Grab(hand, gun);
            hand.Input.TouchpadPressed = false;
            Host.Run();
            // Grabbing again without pressing returns it to 0.
            Assert.Equal(0f, fr.ForeRelease.localEulerAngles.x, 3);
        }

        // The combat shotgun held in a hand, with a loaded shell and the launcher or the burst mod attached.
        static DoomCombatShotgun Doom(FVRViveHand hand, bool burst)
        {
            var gun = Shotgun(true);
            var round = gun.Chamber.m_round;
            round.ProjectileSpread = 0.3f;
            round.NumProjectiles = 8;
            round.BallisticProjectilePrefab = new GameObject("Pellet");
            var doom = gun.Add<DoomCombatShotgun>();
            doom.Shotgun = gun;
            doom.MountL = Host.Make<FVRFireArmAttachmentMount>(gun.transform);
            doom.MountB = Host.Make<FVRFireArmAttachmentMount>(gun.transform);
            (burst ? doom.MountB : doom.MountL).AttachmentsList.Add(Host.Make<FVRFireArmAttachment>(gun.transform));
            doom.EnableSound = new AudioEvent();
            doom.RechargeSound = new AudioEvent();
            doom.ChargeSound = new AudioEvent();
            doom.BurstOffSound = new AudioEvent();
            doom.GrenadeProjPrefab = new GameObject("Grenade");
            // Cooldown and charge time are 0.1, which the later multi-frame runs are long enough
            // to cover.
            doom.Cooldown = doom.ChargeTime = 0.1f;
            doom.Indicators = new[] { Obj(gun) };
            // The indicator starts hidden so the burst test can see it turn on.
            doom.Indicators[0].SetActive(false);
            Host.On(gun);
            Host.Grab(hand, gun);
            return doom;
        }

        [Fact]
        public void DoomCombatShotgun_LauncherLoadsGrenadeThenRestoresShellAfterCooldown()
        {
            var hand = Host.Scene();
            var doom = Doom(hand, false);
            var gun = doom.Shotgun;
            var round = gun.Chamber.m_round;
            var pellet = round.BallisticProjectilePrefab;
            // The spread is set to 0 so the restored shell can be compared after the grenade swap.
            round.ProjectileSpread = 0f;
            gun.Chamber.SetRound(null);
            Host.Run();
            Tap(hand, Down);
            // With no round chambered, the Down tap loads nothing, but the filled MountL already
            // hides MountB.
            Assert.False(doom.MountB.gameObject.activeSelf);
            gun.Chamber.SetRound(round);
            Host.Run();
            Tap(hand, Down);
            // With the round back in place, the tap turns the shell into a grenade: one projectile
            // using the grenade prefab.
            Assert.Equal((0f, 1, doom.GrenadeProjPrefab), (round.ProjectileSpread, round.NumProjectiles, round.BallisticProjectilePrefab));
            gun.Bolt.CurPos = Bolt.Rear;
            gun.Fire(gun.Chamber, gun.MuzzlePos, true);
            Host.Run();
            // Firing with the bolt at the rear also makes the grenade the round's
            // ProjectilePrefab.
            Assert.Same(doom.GrenadeProjPrefab, round.ProjectilePrefab);
            gun.Chamber.SetRound(null);
            gun.Bolt.CurPos = Bolt.Forward;
            Host.Run();
            gun.Chamber.SetRound(round);
            Tap(hand, Down);
            // After the chamber was emptied with the bolt forward and the same round put back, the
            // tap restores 8 pellets and the pellet prefab in both prefab fields.
            Assert.Equal((0f, 8, pellet, pellet), (round.ProjectileSpread, round.NumProjectiles, round.BallisticProjectilePrefab, round.ProjectilePrefab));
            Host.Run(10);
            // After ten frames of cooldown, the recorded sounds are recharge, enable, recharge.
            Assert.Equal(new[] { doom.RechargeSound, doom.EnableSound, doom.RechargeSound }, SM.Played.Select(p => p.Event));
            doom.MountL.AttachmentsList.Clear();
            Host.Run();
            // With the launcher attachment removed, MountB is shown again.
            Assert.True(doom.MountB.gameObject.activeSelf);
        }

        [Fact]
        public void DoomCombatShotgun_BurstChargesThenFiresThreeInAutomatic()
        {
            var hand = Host.Scene();
            var doom = Doom(hand, true);
            var gun = doom.Shotgun;
            Tap(hand, Down);
            // In the burst build, the Down tap hides MountL and lights the indicator.
            Assert.Equal((false, true), (doom.MountL.gameObject.activeSelf, doom.Indicators[0].activeSelf));
            // Right after the tap, the gun is still in pump mode; five frames of charging are
            // needed first.
            Is(gun, Mode.PumpMode);
            Host.Run(5);
            for (int i = 0; i < 3; i++)
            {
                Is(gun, Mode.Automatic);
                gun.Fire(gun.Chamber, gun.MuzzlePos, true);
            }
            // After three shots in Automatic, the gun goes back to pump mode and the indicator
            // goes out.
            Is(gun, Mode.PumpMode);
            Assert.False(doom.Indicators[0].activeSelf);
            Assert.Equal(new[] { doom.ChargeSound, doom.BurstOffSound }, SM.Played.Select(p => p.Event));
        }

        // The hand takes the cylinder grip, twists it fast once and waits for the wind.
        static void Twist(FVRViveHand hand, BeckerShotgun gun)
        {
            Host.Grab(hand, gun.GetComponentInChildren<BeckerShotgunCylinderTrigger>());
            hand.Input.VelAngularWorld = new Vector3(0f, 0f, 10f);
            // Two frames of fast spin about z, then five still frames, give the cylinder time to
            // wind.
            Host.Run(2);
            hand.Input.VelAngularWorld = Vector3.zero;
            Host.Run(5);
        }

        [Fact]
        public void BeckerShotgun_WoundAndCockedTriggerFiresEjectsAndRecocks()
        {
            var hand = Host.Scene();
            var gun = Host.Make<BeckerShotgun>();
            gun.MuzzlePos = P(gun, 0.5f);
            gun.Cylinder = P(gun);
            // Seven chambers from Host.Chamber. Chamber 0 fires first and chamber 1 is exposed.
            var c = gun.Chambers = Enumerable.Range(0, 7).Select(i => Host.Chamber(gun)).ToArray();
            gun.FiringChamber = c[0];
            gun.ExposedChamber = c[1];
            // Winding and unwinding rates are both 600.
            gun.WindingRate = gun.UnwindingRate = 600f;
            gun.Safety = P(gun);
            gun.EjectionPosition = P(gun);
            var barrel = gun.Barrel = Host.Make<BeckerShotgunBarrel>(gun.transform);
            barrel.Becker = gun;
            barrel.ForwardPoint = P(gun);
            barrel.RearwardPoint = P(gun, -0.1f);
            Host.Make<BeckerShotgunCylinderTrigger>(gun.transform).Becker = gun;
            var rod = Host.Make<BeckerShotgunEjectorRod>(gun.transform);
            rod.Becker = gun;
            rod.ForwardPoint = P(gun);
            rod.RearwardPoint = P(gun, -0.05f);
            Host.On(gun);
            Host.Grab(hand, barrel);
            // The barrel is pulled back 0.1 and let go before the cylinder is twisted.
            Drag(hand, -0.1f);
            barrel.EndInteraction(hand);
            Twist(hand.OtherHand, gun);
            Host.Grab(hand, gun);
            // One twist sets winding stage 1 and advances the firing and exposed chambers by one
            // each. It also locks the barrel and makes it non-interactable.
            Assert.Equal((1, c[1], c[2], true, false), (gun.WindingStage, gun.FiringChamber, gun.ExposedChamber, barrel.IsLocked, barrel.IsInteractable()));
            Assert.Equal(60f, gun.Cylinder.localEulerAngles.z, 2);
            // The first trigger pull fires nothing; the gun stays locked.
            Host.Pull(hand);
            Assert.True(barrel.IsLocked);
            // Tapping Left plays the Safety event, and the next pull fires.
            Tap(hand, Left);
            Host.Pull(hand);
            Host.Run(10);
            // The shot comes from c[1], which is now spent, with one recoil. Stage 0 and the
            // exposed chamber back at c[1] follow it.
            Assert.Equal((c[1], true, 1, false), (gun.Shots.Single().Chamber, c[1].IsSpent, gun.Recoils.Count, c[2].IsFull));
            Assert.Equal(new[] { "FireMuzzleSmoke", "PlayAudioGunShot" }, gun.Calls);
            Assert.Equal((true, 0, c[1]), (barrel.IsLocked, gun.WindingStage, gun.ExposedChamber));
            Host.Grab(hand.OtherHand, rod);
            // Drawing the ejector rod back 0.05 empties the spent c[1].
            Drag(hand.OtherHand, -0.05f);
            Assert.False(c[1].IsFull);
            Twist(hand.OtherHand, gun);
            Host.Pull(hand);
            Host.Run(10);
            // After a second twist and pull, the shot count stays at one, the stage is 0, and the
            // barrel is unlocked.
            Assert.Equal((1, 0, false), (gun.Shots.Count, gun.WindingStage, barrel.IsLocked));
            Assert.Equal(new[] { Ev.BoltSlideBackHeld, Ev.Safety, Ev.BoltSlideForward, Ev.HammerHit, Ev.BoltSlideBackHeld, Ev.BipodOpen, Ev.HandleBack, Ev.BoltSlideForward, Ev.HammerHit }, gun.AudioEvents);
        }
    }
}
