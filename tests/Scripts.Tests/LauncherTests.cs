/*
 * These tests build the Commando, SimpleHinge, SimpleLauncherSafety and Guycot scripts on fresh
 * Host scenes, hold the guns, and drive them with trigger pulls, taps, flicks and direct calls.
 * Two builders return an active, held gun after an optional setup callback that runs while the
 * object is still inactive. A Hinge helper adds one object shown when closed and one shown when
 * open. Assertions read recorded shots, recoils, audio events, played sounds, chamber flags and
 * transform poses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalteNo;
using FistVR;
using OpenScripts2;
using UnityEngine;
using Xunit;
using A = FistVR.FirearmAudioEventType;
using H = FistVR.Flaregun.HingeState;

namespace Scripts.Tests
{
    public class LauncherTests
    {
        // A held Commando, finished by setup, with loaded chambers each with its own muzzle.
        static Commando Commando(FVRViveHand hand, Action<Commando> setup, params bool[] loaded)
        {
            Commando gun = Host.Make<Commando>();
            gun.CommandoChambers = loaded.Select(l => Host.Chamber(gun, l)).ToArray();
            // Each muzzle sits at local z equal to its index, so a shot can be matched to the
            // muzzle of its own chamber.
            gun.CommandoMuzzles = loaded.Select((l, i) => Host.Point(gun.transform, i)).ToArray();
            gun.SecondFireSoundPosition = gun.transform;
            // The per-chamber object system stays off unless setup turns it on. Setup runs before
            // On, so its fields are in place when the gun wakes.
            gun.UseEnableDisablePerChamberSystem = false;
            setup?.Invoke(gun);
            Host.On(gun);
            Host.Grab(hand, gun);
            return gun;
        }

        static SimpleHinge Hinge(FVRFireArm gun)
        {
            // The hinge goes on the gun's own object and stays inactive until the caller activates
            // the gun. One object is shown when closed and one when open, so tests can check which
            // side is shown.
            SimpleHinge h = gun.Add<SimpleHinge>();
            h.Gun = gun;
            h.Hinge = Host.Point(gun.transform);
            h.ActiveIfClosed = new[] { new GameObject() };
            h.ActiveIfOpened = new[] { new GameObject() };
            return h;
        }

        [Fact]
        public void Commando_FiresChambersInOrderAndWrapsToZero()
        {
            FVRViveHand hand = Host.Scene();
            // With infinite ammo the chambers stay full after firing, so the index keeps cycling
            // through every chamber.
            GM.CurrentSceneSettings.IsAmmoInfinite = true;
            Commando gun = Commando(hand, null, true, true, true);
            for (int i = 0; i < 4; i++)
            {
                Host.Pull(hand);
            }
            // Four pulls over three chambers fire 0, 1 and 2, then wrap to 0, leaving the index at
            // 1. Each shot adds one recoil and one played sound, and Calls ends with eight
            // entries.
            int[] order = { 0, 1, 2, 0 };
            Assert.Equal(order.Select(i => gun.CommandoChambers[i]), gun.Shots.Select(s => s.Chamber));
            Assert.Equal(order.Select(i => gun.CommandoMuzzles[i]), gun.Shots.Select(s => s.Muzzle));
            Assert.Equal(1, gun.CurrentChamber);
            Assert.Equal((4, 4, 8), (gun.Recoils.Count, SM.Played.Count, gun.Calls.Count));
            Assert.All(gun.CommandoChambers, c => Assert.True(c.IsFull && !c.IsSpent));
        }

        [Fact]
        public void Commando_DeletesCartridgesSwitchesObjectsDiesEmpty()
        {
            FVRViveHand hand = Host.Scene();
            // Spent-side objects start hidden and live-side ones shown. Firing a chamber should
            // flip only the pair at its index.
            GameObject[] spent = { new GameObject(), new GameObject() }, live = { new GameObject(), new GameObject() };
            Array.ForEach(spent, o => o.SetActive(false));
            Commando gun = Commando(hand, g =>
            {
                g.UseEnableDisablePerChamberSystem = g.DestroyWhenEmpty = true;
                g.EnableIfCorrespondingChamberIsSpent = spent;
                g.DisableIfCorrespondingChamberIsSpent = live;
                g.KillDelay = 1f;
            }, true, true);
            // Without infinite ammo, chamber 0 fires and is left empty.
            Host.Pull(hand);
            Assert.False(gun.CommandoChambers[0].IsFull);
            Assert.Equal(new[] { true, false }, spent.Select(o => o.activeSelf));
            Assert.Equal(new[] { false, true }, live.Select(o => o.activeSelf));
            // The second pull empties the last chamber. With KillDelay 1 and 0.02 s frames, the
            // gun still exists after 40 frames (0.8 s) and is destroyed after 15 more (1.1 s).
            // Unity's == null reads true for a destroyed object.
            Host.Pull(hand);
            Host.Run(40);
            Assert.False(gun == null);
            Host.Run(15);
            Assert.True(gun == null);
        }

        [Fact]
        public void Commando_EmptyChamberMovesOnUnlessPartOutOfPlace()
        {
            FVRViveHand hand = Host.Scene();
            MovableObjectPart part = null;
            Commando gun = Commando(hand, g =>
            {
                // The part is a child of the gun, so it wakes together with the gun.
                part = Host.Make<MovableObjectPart>(g.transform);
                g.UsesMovingPartSystem = true;
                g.MovingParts = new[] { new Commando.CommandoMovingPart { ObjectPart = part } };
            }, false, true);
            // Chamber 0 is empty, so the first pull only moves the index to 1. With the part in
            // state 1 the next pull leaves the index at 1. Back at default, chamber 1 fires and
            // the index wraps to 0.
            Host.Pull(hand);
            Assert.Equal(1, gun.CurrentChamber);
            part.State = (MovableObjectPart.E_State)1;
            Host.Pull(hand);
            Assert.Equal(1, gun.CurrentChamber);
            part.State = default;
            Host.Pull(hand);
            Assert.Equal(gun.CommandoChambers[1], gun.Shots.Single().Chamber);
            Assert.Equal(0, gun.CurrentChamber);
        }

        [Fact]
        public void Commando_SaveAndLoad()
        {
            FVRViveHand hand = Host.Scene();
            // Only the first of two chambers is loaded, so the round list holds one entry. Once
            // that round is spent no live round is left, and the list becomes null.
            Commando gun = Commando(hand, null, true, false);
            Assert.Equal(gun.CommandoChambers, gun.FChambers);
            Assert.Equal(new[] { FireArmRoundClass.Default }, gun.GetChamberRoundList());
            gun.CommandoChambers[0].IsSpent = true;
            Assert.Null(gun.GetChamberRoundList());
            // A single-entry list is expected to leave both chambers full and unspent.
            gun.SetLoadedChambers(new List<FireArmRoundClass> { FireArmRoundClass.Default });
            Assert.All(gun.CommandoChambers, c => Assert.True(c.IsFull && !c.IsSpent));
        }

        [Fact]
        public void CommandoSpeedloaderTrigger_LoadsOpenGunFromOwnBullets()
        {
            FVRViveHand hand = Host.Scene();
            CommandoSpeedloaderInsertTrigger insert = null;
            Commando gun = Commando(hand, g =>
            {
                // The insert trigger is a box collider on a child of the gun. Of the four
                // chambers, only the second starts loaded.
                insert = Host.Make<BoxCollider>(g.transform).Add<CommandoSpeedloaderInsertTrigger>();
                insert.Weapon = g;
                insert.Hinge = Hinge(g);
            }, false, true, false, false);
            FVRFireArmMagazine loader = Host.Make<FVRFireArmMagazine>();
            // The loader has four display bullets at z 0 to 3 but holds only two rounds.
            loader.DisplayBullets = Enumerable.Range(0, 4).Select(i => Host.Point(loader.transform, i).gameObject).ToArray();
            loader.AddRound(FireArmRoundClass.Default, false, false);
            loader.AddRound(FireArmRoundClass.Default, false, false);
            Host.On(loader).Add<CommandoSpeedloaderTrigger>().Loader = loader;
            // SendMessage calls the loader object's trigger handler by name with the insert's
            // collider, so no physics step is needed.
            Action touch = () => loader.SendMessage("OnTriggerEnter", insert.GetComponent<Collider>());
            // These touches must not load: first with the hinge still closed, then once it is open
            // but with a different round type, then while the loader counts as attached to the
            // gun, where it keeps both rounds.
            touch();
            insert.Hinge.Unlatch();
            Host.Run(30);
            loader.RoundType = (FireArmRoundType)1;
            touch();
            loader.RoundType = gun.RoundType;
            loader.FireArm = gun;
            touch();
            Assert.Equal(2, loader.m_numRounds);
            loader.FireArm = null;
            // The last touch fills the empty chambers 0 and 2 from the display bullets of the same
            // index and skips loaded chamber 1. It runs out of rounds before chamber 3, and
            // records one ShutterClosed event per round.
            touch();
            Assert.Equal(new[] { true, true, true, false }, gun.CommandoChambers.Select(c => c.IsFull));
            Assert.Equal(loader.DisplayBullets[0].transform.position, gun.CommandoChambers[0].LoadedFrom);
            Assert.Equal(loader.DisplayBullets[2].transform.position, gun.CommandoChambers[2].LoadedFrom);
            Assert.Equal(2, gun.AudioEvents.Count(a => a == A.ShutterClosed));
        }

        [Fact]
        public void SimpleHinge_ButtonsSwingItAndLauncherFollows()
        {
            FVRViveHand hand = Host.Scene();
            SimpleLauncher gun = Host.Gun<SimpleLauncher>(out FVRFireArmChamber chamber);
            gun.Chamber = chamber;
            // The single chamber holds a spent case, which the open hinge can drop.
            chamber.IsSpent = true;
            SimpleHinge h = Hinge(gun);
            ParticleSystem ps = h.PSysPlayWhenOpen = gun.Add<ParticleSystem>();
            h.MakeChamberInaccessableWhenClosed = h.DoesFlaregunGravityEject = true;
            h.ButtonStreamlined = SimpleHinge.StreamlinedButton.BY;
            Host.On(gun);
            Host.Grab(hand, gun);
            // Touchpad up opens the hinge outside streamlined mode, and 30 frames let it swing to
            // 35 degrees.
            Host.Tap(hand, new HandInput { TouchpadDown = true, TouchpadAxes = Vector2.up });
            Host.Run(30);
            Assert.Equal(35f, h.Hinge.localEulerAngles.x, 3);
            Assert.True(chamber.IsAccessible && chamber.IsFull && ps.isPlaying && h.ActiveIfOpened[0].activeSelf);
            Assert.False(gun.HasTrigger || h.ActiveIfClosed[0].activeSelf);
            // Pitching -90 about X points the muzzle straight up, so gravity eject drops the case
            // on the next frame. The only audio event recorded is AdditionalGrip.
            gun.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            Host.Run();
            Assert.False(chamber.IsFull);
            Assert.Equal(A.AdditionalGrip, gun.AudioEvents.Single());
            // In streamlined mode, BY closes the hinge and reverses every open-side effect. By
            // then SM has played two sounds.
            hand.IsInStreamlinedMode = true;
            Host.Tap(hand, new HandInput { BYButtonDown = true });
            Host.Run(30);
            Assert.True(gun.HasTrigger && h.ActiveIfClosed[0].activeSelf);
            Assert.False(chamber.IsAccessible || ps.isPlaying || h.ActiveIfOpened[0].activeSelf);
            Assert.Equal(2, SM.Played.Count);
        }

        [Fact]
        public void SimpleHinge_FlicksSlapAndMagazine()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArm gun = Host.Make<FVRFireArm>();
            FVRFireArmMagazine first = Host.Mag(gun, 1);
            SimpleHinge h = Hinge(gun);
            h.EjectMagOnOpen = h.UseHeatsinkLogicMode = h.PreventMagFromFeedingWhenOpen = h.IsSlappable = true;
            h.SlapPoint = Host.Point(gun.transform, 0.2f);
            Host.On(gun);
            Host.Grab(hand, gun);
            // Each flick is one frame of angular velocity about X, then 30 frames to settle: +20
            // opens the hinge and -20 closes it.
            void Flick(float v)
            {
                Host.Tap(hand, new HandInput { VelAngularWorld = new Vector3(v, 0f, 0f) });
                Host.Run(30);
            }
            // Opening ejects the first magazine. A second magazine seated while open is made not
            // extractable on the next frame, and closing makes it extractable again.
            Flick(20f);
            Assert.Null(first.FireArm);
            FVRFireArmMagazine second = Host.Mag(gun, 1);
            second.IsExtractable = true;
            Host.Run();
            Assert.False(second.IsExtractable);
            Flick(-20f);
            Assert.Equal(H.Closed, h.m_hingeState);
            Assert.True(second.IsExtractable);
            // On this opening the test expects the second magazine to stay seated.
            Flick(20f);
            Assert.Same(second, gun.Magazine);
            // The off hand is left at the slap point with forward velocity 2, which starts the
            // hinge closing.
            hand.OtherHand.Input = new HandInput { Pos = h.SlapPoint.position, VelLinearWorld = Vector3.forward * 2f };
            Host.Run();
            Assert.Equal(H.Closing, h.m_hingeState);
        }

        [Fact]
        public void SimpleHinge_OpenCommandoHoldsFireAndDropsCases()
        {
            FVRViveHand hand = Host.Scene();
            SimpleHinge h = null;
            Commando gun = Commando(hand, g => (h = Hinge(g)).DoesFlaregunGravityEject = true, true, true);
            // The second chamber holds a spent case and the first a live round.
            gun.CommandoChambers[1].IsSpent = true;
            h.Unlatch();
            Host.Run(30);
            // While the hinge is open a pull fires nothing. Pointed up, only the spent case falls
            // and the live round stays in chamber 0.
            Host.Pull(hand);
            Assert.Empty(gun.Shots);
            gun.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
            Host.Run();
            Assert.Equal(new[] { true, false }, gun.CommandoChambers.Select(c => c.IsFull));
            // Once latched and closed, one pull fires one shot.
            h.Latch();
            Host.Run(30);
            Host.Pull(hand);
            Assert.Single(gun.Shots);
        }

        [Fact]
        public void SimpleLauncherSafety_TogglesSafetyAndTrigger()
        {
            FVRViveHand hand = Host.Scene();
            SimpleLauncher gun = Host.Make<SimpleLauncher>();
            SimpleLauncherSafety s = gun.Add<SimpleLauncherSafety>();
            s.Launcher = gun;
            s.Safety = Host.Point(gun.transform);
            // The safety turns between 0 and 30 degrees on X, and the trigger travels rearward up
            // to 20.
            s.SafetyOnSafetyOff = new Vector2(0f, 30f);
            s.Trigger = Host.Point(gun.transform);
            s.Trigger_RearwardValue = 20f;
            Host.On(gun);
            Host.Grab(hand, gun);
            // Touchpad left turns the safety off and gives the launcher its trigger. The half pull
            // in the same frame puts the trigger at 0.5 * 20 = 10.
            Host.Tap(hand, new HandInput { TouchpadDown = true, TouchpadAxes = Vector2.left, TriggerFloat = 0.5f });
            Assert.True(gun.HasTrigger);
            Assert.Equal(30f, s.Safety.localEulerAngles.x, 3);
            Assert.Equal(10f, s.Trigger.localEulerAngles.x, 3);
            // Streamlined BY turns the safety back on, which takes the trigger away and returns
            // the safety to 0.
            hand.IsInStreamlinedMode = true;
            Host.Tap(hand, new HandInput { BYButtonDown = true });
            Assert.False(gun.HasTrigger);
            Assert.Equal(0f, s.Safety.localEulerAngles.x, 3);
            // The third tap is made while holding an alternate grip instead of the gun. Across all
            // three taps, the test expects two audio events.
            gun.EndInteraction(hand);
            Host.Grab(hand, Host.Grip<FVRAlternateGrip>(gun));
            Host.Tap(hand, new HandInput { BYButtonDown = true });
            Assert.Equal(2, gun.AudioEvents.Count);
        }

        // A held Guycot: loaded chambers, chain slots posed 1 apart along z.
        static Guycot Guycot(FVRViveHand hand, Action<Guycot> setup = null)
        {
            // Twelve loaded chambers, with bucket and linkage slots whose poses lie one unit apart
            // along z, from 0 to 11.
            const int n = 12;
            Guycot gun = Host.Make<Guycot>();
            Transform P(float z = 0f) => Host.Point(gun.transform, z);
            Transform[] Slots() => Enumerable.Range(0, n).Select(i => P()).ToArray();
            gun.Chambers = Enumerable.Range(0, n).Select(i => Host.Chamber(gun)).ToArray();
            gun.Bucket = Slots();
            gun.Linkage = Slots();
            gun.BucketLocalPos = gun.LinkageLocalPos = Enumerable.Range(0, n).Select(i => new Vector3(0f, 0f, i)).ToArray();
            gun.BucketLocalRot = gun.LinkageLocalRot = Enumerable.Repeat(Quaternion.identity, n).ToArray();
            gun.Trigger = P();
            gun.FiringPin = P();
            gun.Safety = P();
            gun.LoadingGate = P();
            gun.LoadingGateClosed = P();
            // The open gate pose is 0.1 along z from the closed one.
            gun.LoadingGateOpen = P(0.1f);
            // Trigger and pin travel 1 unit along z, and the safety reads 30 degrees when off.
            gun.TriggerRearward = gun.PinRearward = 1f;
            gun.SafetyOff = 30f;
            setup?.Invoke(gun);
            Host.On(gun);
            Host.Grab(hand, gun);
            return gun;
        }

        static GuycotTrigger Part(Guycot gun)
        {
            // The test sets which role this part plays, such as safety, loading gate or cover
            // toggle.
            GuycotTrigger t = Host.Make<GuycotTrigger>(gun.transform);
            t.Gun = gun;
            return t;
        }

        [Fact]
        public void Guycot_PullAdvancesChainAndFiresNext()
        {
            FVRViveHand hand = Host.Scene();
            Guycot gun = Guycot(hand);
            // Each value is held for one frame.
            void Pull(params float[] values)
            {
                foreach (float v in values)
                {
                    hand.Input.TriggerFloat = v;
                    Host.Run();
                }
            }
            // A pull of 0.425 moves trigger and pin halfway, to z 0.5.
            Pull(0.425f);
            Assert.Equal(0.5f, gun.Trigger.localPosition.z, 3);
            Assert.Equal(0.5f, gun.FiringPin.localPosition.z, 3);
            // Two full pulls, a drop to 0.5 and another full pull give a single shot. It is taken
            // from chamber 1 rather than 0, and chamber 1 is left empty.
            Pull(0.9f, 0.9f, 0.5f, 0.9f);
            Assert.Equal(gun.Chambers[1], gun.Shots.Single().Chamber);
            Assert.False(gun.Chambers[1].IsFull);
            // Easing off to 0.3 and back to 0.425 moves the chain halfway, with bucket 0 at z 0.5
            // between slot poses 0 and 1. The next full pull then fires chamber 2.
            Pull(0.3f, 0.425f);
            Assert.Equal(0.5f, gun.Bucket[0].localPosition.z, 3);
            Pull(0.9f);
            Assert.Equal(new[] { gun.Chambers[1], gun.Chambers[2] }, gun.Shots.Select(s => s.Chamber));
            Assert.Equal(2, gun.Recoils.Count);
            Assert.Equal(new[] { A.HammerHit, A.TriggerReset, A.HammerHit }, gun.AudioEvents);
        }

        [Fact]
        public void GuycotTrigger_TogglesSafetyGateAndCover()
        {
            FVRViveHand hand = Host.Scene();
            GuycotTrigger safety = null, gate = null, cover = null;
            Guycot gun = Guycot(hand, g =>
            {
                (safety = Part(g)).IsSafety = true;
                (gate = Part(g)).IsLoadingGate = true;
                (cover = Part(g)).IsCoverToggle = true;
                // The cover toggle shows and hides this object.
                cover.Cover = new GameObject("Cover");
            });
            // The first toggle puts the safety on, so a pull fires nothing, yet the chamber index
            // reads 1.
            safety.SimpleInteraction(hand);
            Host.Pull(hand);
            Assert.Empty(gun.Shots);
            Assert.Equal(1, gun.ChamberIndex);
            // Opening the gate moves it to its open pose and leaves only chamber 3 reachable.
            gate.SimpleInteraction(hand);
            Host.Run();
            Assert.Equal(gun.LoadingGateOpen.localPosition, gun.LoadingGate.localPosition);
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 12).Where(i => gun.Chambers[i].IsAccessible));
            cover.SimpleInteraction(hand);
            Assert.False(cover.Cover.activeSelf);
            cover.SimpleInteraction(hand);
            Assert.True(cover.Cover.activeSelf);
            // A second toggle turns the safety off, to the 30 degree SafetyOff pose.
            safety.SimpleInteraction(hand);
            Assert.Equal(30f, gun.Safety.localEulerAngles.x, 3);
            Assert.Equal(new[] { A.Safety, A.HammerHit, A.BreachOpen, A.TriggerReset, A.Safety }, gun.AudioEvents);
        }
    }
}
