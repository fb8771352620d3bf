/*
 * Tests for handling add-ons on firearms, magazines, rounds and held objects, built with the same
 * Host helpers. Each test wires a component, activates it and drives frames and hand input. It
 * then checks transforms, active flags, particle and audio state, and the SM.Played and Spawned
 * logs. Several tests walk through inputs that must be ignored before the one that acts: not held,
 * wrong direction, too small a deflection, or the wrong button for the mode.
 */
using System.Collections.Generic;
using System.Linq;
using DalteNo;
using FistVR;
using Sellelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Scripts.Tests
{
    public class HandlingTests
    {
        // One frame with a touchpad press at axes, or a B/Y press.
        static void Press(FVRViveHand hand, Vector2 axes, bool by = false)
        {
            hand.Input.TouchpadAxes = axes;
            hand.Input.TouchpadDown = !by;
            hand.Input.BYButtonDown = by;
            Host.Run();
            // Clearing both flags after the frame keeps a press from carrying into the next
            // Host.Run, so consecutive presses are separate.
            hand.Input.TouchpadDown = hand.Input.BYButtonDown = false;
        }

        /// <summary>
        /// Makes an inactive child point, used as a toggle target that starts in the opposite state
        /// from an active sibling.
        /// </summary>
        static GameObject Off(Component parent)
        {
            GameObject g = Host.Point(parent.transform).gameObject;
            g.SetActive(false);
            return g;
        }

        [Fact]
        public void GripSafety_PosesSafetyForHeldAndNotHeld()
        {
            FVRViveHand hand = Host.Scene();
            FVRPhysicalObject gun = Host.Make<FVRPhysicalObject>();
            GripSafety rot = gun.Add<GripSafety>(), pos = gun.Add<GripSafety>();
            foreach (GripSafety s in new[] { rot, pos })
            {
                s.Object = gun;
                s.Safety = Host.Point(gun.transform);
                s.SafetyUnheld = new Vector3(10f, 0f, 0f);
                s.SafetyHeld = new Vector3(0f, 20f, 0f);
            }
            // rot applies the vectors as Euler angles; pos, with IsRotation off, applies them as a
            // local position.
            pos.IsRotation = false;
            Host.On(gun);
            Host.Run();
            Assert.Equal(10f, rot.Safety.localEulerAngles.x, 3);
            Assert.Equal(pos.SafetyUnheld, pos.Safety.localPosition);
            Host.Grab(hand, gun);
            Host.Run();
            Assert.Equal(20f, rot.Safety.localEulerAngles.y, 3);
            // The rotating safety never moves from the origin.
            Assert.Equal(Vector3.zero, rot.Safety.localPosition);
            Assert.Equal(pos.SafetyHeld, pos.Safety.localPosition);
        }

        [Fact]
        public void SimpleObjectToggler_FlipsEachObjectWithItsSound()
        {
            FVRViveHand hand = Host.Scene();
            SimpleObjectToggler t = Host.Make<SimpleObjectToggler>();
            t.GOs = new[] { Host.Point(t.transform).gameObject, Off(t) };
            t.Sound = new AudioEvent();
            Host.On(t).SimpleInteraction(hand);
            // One interaction flips each object, active to inactive and inactive to active, and
            // logs Sound once per object.
            Assert.Equal(new[] { false, true }, t.GOs.Select(g => g.activeSelf));
            Assert.Equal(2, SM.Played.Count(p => p.Event == t.Sound));
        }

        [Fact]
        public void FirearmMainHandObjectToggler_HeldInputTogglesAllItems()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArm gun = Host.Make<FVRFireArm>();
            FirearmMainHandObjectToggler t = gun.Add<FirearmMainHandObjectToggler>();
            t.Weapon = gun;
            t.ItemsToToggle = new[] { Off(gun), Host.Point(gun.transform).gameObject };
            t.AudEvent_OnClip = new AudioEvent();
            t.AudEvent_OffClip = new AudioEvent();
            Host.On(gun);
            // Ignored: this press comes before the gun is held.
            Press(hand, Vector2.left);
            Host.Grab(hand, gun);
            Press(hand, Vector2.right);
            Press(hand, Vector2.left * 0.1f);
            Press(hand, Vector2.left, true);
            // Right, a 0.1 deflection to the left, and B/Y outside streamlined mode are all
            // ignored.
            Assert.Empty(SM.Played);
            Press(hand, Vector2.left);
            // The items start mixed, one off and one on, and all end up on, so the toggle sets one
            // shared state rather than flipping each item.
            Assert.All(t.ItemsToToggle, g => Assert.True(g.activeSelf));
            hand.IsInStreamlinedMode = true;
            // In streamlined mode, B/Y toggles all items off.
            Press(hand, Vector2.zero, true);
            Assert.All(t.ItemsToToggle, g => Assert.False(g.activeSelf));
            Assert.Equal(new[] { t.AudEvent_OnClip, t.AudEvent_OffClip }, SM.Played.Select(p => p.Event));
            t.OnOff = false;
            Press(hand, Vector2.left);
            // With OnOff false, a valid press plays no sound.
            Assert.Equal(2, SM.Played.Count);
        }

        [Fact]
        public void FirearmFlyOutOfHand_ThrowsUnsupportedGunOnShot()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber chamber);
            Rigidbody rb = gun.Add<Rigidbody>();
            FirearmFlyOutOfHand fly = gun.Add<FirearmFlyOutOfHand>();
            fly.Gun = gun;
            fly.Chamber = chamber;
            Host.On(gun);
            Host.Grab(hand, gun);
            // Each tuple sets two-hand stabilization, foregrip stabilization and the trigger
            // value, then a round is chambered and fired.
            foreach ((bool two, bool fore, float trigger) in new[] { (true, false, 1f), (false, true, 1f), (false, false, 0.5f), (false, false, 1f) })
            {
                gun.TwoHandStabilized = two;
                gun.ForegripStabilized = fore;
                hand.Input.TriggerFloat = trigger;
                chamber.Autochamber(FireArmRoundClass.Default);
                Host.Run();
                // The gun must still be held before each shot, so the supported and half-trigger
                // shots did not throw it.
                Assert.True(gun.IsHeld);
                chamber.Fire();
                Host.Run();
            }
            Assert.False(gun.IsHeld);
            Assert.Null(hand.CurrentInteractable);
            // The unsupported full-trigger shot throws it: the hand is empty, and the body moves
            // up and toward negative z at more than 20 each.
            Assert.True(rb.velocity.y > 20f && rb.velocity.z < -20f);
        }

        [Fact]
        public void FirearmEjectAndDeleteMagOnEmpty_EjectsEmptyMagAndDeletesIfSet()
        {
            Host.Scene();
            foreach (bool delete in new[] { false, true })
            {
                FVRFireArm gun = Host.Make<FVRFireArm>();
                FirearmEjectAndDeleteMagOnEmpty e = gun.Add<FirearmEjectAndDeleteMagOnEmpty>();
                e.Firearm = gun;
                e.DeleteMagazineEntirely = delete;
                FVRFireArmMagazine mag = Host.Mag(gun, 1);
                Host.On(gun);
                Host.Run();
                Assert.Same(mag, gun.Magazine);
                mag.RemoveRound(0);
                Host.Run();
                Assert.Null(gun.Magazine);
                // Removing the last round ejects the magazine on the next frame, and it is
                // destroyed only when DeleteMagazineEntirely is set.
                Assert.Equal(delete, mag == null);
            }
        }

        [Fact]
        public void MagazineDeleteIfEmpty_DestroysMagEmptiedInGun()
        {
            Host.Scene();
            FVRFireArmMagazine loose = Host.Make<FVRFireArmMagazine>();
            loose.Add<MagazineDeleteIfEmpty>().Magazine = loose;
            FVRFireArm gun = Host.Make<FVRFireArm>();
            FVRFireArmMagazine mag = Host.Mag(gun, 1);
            mag.Add<MagazineDeleteIfEmpty>().Magazine = mag;
            Host.On(loose);
            Host.On(gun);
            Host.Run();
            Assert.Same(mag, gun.Magazine);
            mag.RemoveRound(0);
            Host.Run();
            Assert.Null(gun.Magazine);
            Assert.True(mag == null);
            // Only the magazine emptied inside the gun is destroyed; the loose one, never in a
            // gun, survives.
            Assert.False(loose == null);
        }

        [Fact]
        public void MagazineSmoothRotatingBit_SnapsThenEasesToRoundsMissing()
        {
            Host.Scene();
            FVRFireArmMagazine mag = Host.Make<FVRFireArmMagazine>();
            mag.m_capacity = 10;
            mag.m_numRounds = 5;
            MagazineSmoothRotatingBit bit = mag.Add<MagazineSmoothRotatingBit>();
            bit.Mag = mag;
            bit.RotBit = Host.Point(mag.transform);
            bit.RotAxis = FVRPhysicalObject.Axis.Z;
            Host.On(mag);
            Host.Run(1, 0.01f);
            // 5 of 10 rounds missing times 36° per round gives 180°, reached on the first frame.
            Assert.Equal(180f, bit.RotBit.localEulerAngles.z, 2);
            mag.m_numRounds = 4;
            Host.Run(1, 0.01f);
            // With one more round gone the target is 216°, and one 0.01 s frame moves 7.2° toward
            // it.
            Assert.Equal(187.2f, bit.RotBit.localEulerAngles.z, 2);
            Host.Run(10, 0.01f);
            // Ten more frames reach the target.
            Assert.Equal(216f, bit.RotBit.localEulerAngles.z, 2);
        }

        [Fact]
        public void ParticleEffectsOnMagEject_EmitsOnceWhenMagLeaves()
        {
            Host.Scene();
            FVRFireArm gun = Host.Make<FVRFireArm>();
            Host.Mag(gun, 1);
            ParticleEffectsOnMagEject p = gun.Add<ParticleEffectsOnMagEject>();
            p.Gun = gun;
            p.NumParticles = 7;
            p.PSystems = new[] { Host.Make<ParticleSystem>(gun.transform), Host.Make<ParticleSystem>(gun.transform) };
            Host.On(gun);
            Host.Run();
            Assert.All(p.PSystems, ps => Assert.Equal(0, ps.emitted));
            gun.EjectMag();
            Host.Run(2);
            // After EjectMag each system has emitted exactly NumParticles (7) over two frames, not
            // once per frame.
            Assert.All(p.PSystems, ps => Assert.Equal(7, ps.emitted));
        }

        [Fact]
        public void ChamberDependentParticlesAndSounds_PlayWhileChamberFull()
        {
            Host.Scene();
            FVRFireArm gun = Host.Gun<FVRFireArm>(out FVRFireArmChamber chamber);
            ChamberDependentParticlesAndSounds c = gun.Add<ChamberDependentParticlesAndSounds>();
            c.ChamberToRead = chamber;
            c.ParticlesToEnable = gun.Add<ParticleSystem>();
            c.SoundsToEnable = gun.Add<AudioSource>();
            Host.On(gun);
            Host.Run();
            chamber.Fire();
            Host.Run();
            // After firing, with the round not yet ejected, particles and sound play, and the
            // sound started once.
            Assert.True(c.ParticlesToEnable.isPlaying && c.SoundsToEnable.isPlaying);
            Assert.Equal(1, c.SoundsToEnable.plays);
            chamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero);
            Host.Run();
            // Ejecting the round stops both.
            Assert.False(c.ParticlesToEnable.isPlaying || c.SoundsToEnable.isPlaying);
        }

        // A sound source 686 m (2 s of travel) from the player.
        static PlayAudioEventOnAwakeConfigurableDelay Sound(bool delay, bool travels, bool repeats = false)
        {
            PlayAudioEventOnAwakeConfigurableDelay s = Host.Make<PlayAudioEventOnAwakeConfigurableDelay>();
            s.transform.position = new Vector3(0f, 0f, 686f);
            s.AudioEvent = new AudioEvent();
            s.HasDelay = delay;
            s.LengthOfDelay = 1.5f;
            s.TravelsAtSpeedOfSound = travels;
            s.IsRepeating = repeats;
            s.RepeatDelay = 0.1f;
            return Host.On(s);
        }

        [Fact]
        public void PlayAudioEventOnAwakeConfigurableDelay_PlaysOnceAtStartWithItsDelay()
        {
            Host.Scene();
            var sounds = new[] { Sound(false, false), Sound(true, true), Sound(false, true) };
            Host.Run(3);
            Assert.Equal(sounds.Select(s => s.AudioEvent), SM.Played.Select(p => p.Event));
            // HasDelay alone gives 1.5 s, and HasDelay wins over travel time when both are set.
            // Travel alone gives the 2 s of distance. Each sound plays once in three frames.
            Assert.Equal(new[] { 0f, 1.5f, 2f }, SM.Played.Select(p => p.Delay));
        }

        [Fact]
        public void PlayAudioEventOnAwakeConfigurableDelay_RepeatsWithTravelTimeFromPlayerNow()
        {
            Host.Scene();
            Sound(false, true, true);
            // A RepeatDelay of 0.1 s with 0.05 s frames repeats every two frames.
            Host.Run(2, 0.05f);
            GM.CurrentPlayerRoot.position = new Vector3(0f, 0f, 343f);
            Host.Run(3, 0.05f);
            // The first two plays use 2 s of travel. After the player moves to z 343 the next uses
            // 1 s, so the distance is measured at each play.
            Assert.Equal(new[] { 2f, 2f, 1f }, SM.Played.Select(p => p.Delay));
        }

        [Fact]
        public void ProjectileModeSwitchWithSounds_HeldInputSwapsRoundMode()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArmRound round = Host.Make<FVRFireArmRound>();
            ProjectileModeSwitchWithSounds p = round.Add<ProjectileModeSwitchWithSounds>();
            p.ParentRound = round;
            p.ModeName = new List<string> { "A", "B" };
            p.ModeClass = new List<FireArmRoundClass> { FireArmRoundClass.Default, (FireArmRoundClass)1 };
            p.AltObjWrapper = new List<FVRObject> { new FVRObject(), new FVRObject() };
            p.Canvas = Host.Point(round.transform).gameObject;
            p.DisplayText = p.Canvas.AddComponent<Text>();
            p.AudioEvent = new AudioEvent();
            Host.On(round);
            Host.Run();
            // The canvas stays hidden until the round is held.
            Assert.False(p.Canvas.activeSelf);
            Host.Grab(hand, round);
            Press(hand, Vector2.left);
            Press(hand, Vector2.right, true);
            Assert.True(p.Canvas.activeSelf);
            // Touchpad left and B/Y outside streamlined mode change nothing and play no sound.
            Assert.Empty(SM.Played);
            Press(hand, Vector2.right);
            Assert.Equal("B", p.DisplayText.text);
            Assert.Equal((FireArmRoundClass)1, round.RoundClass);
            // Touchpad right selects mode B. The text, RoundClass and ObjectWrapper all come from
            // index 1.
            Assert.Same(p.AltObjWrapper[1], round.ObjectWrapper);
            hand.IsInStreamlinedMode = true;
            Press(hand, Vector2.zero, true);
            // In streamlined mode B/Y advances again, wrapping back to A.
            Assert.Equal("A", p.DisplayText.text);
            Assert.Equal(2, SM.Played.Count(s => s.Event == p.AudioEvent));
        }

        [Fact]
        public void Miniskulls_HeldInputCyclesFacePoses()
        {
            FVRViveHand hand = Host.Scene();
            Miniskulls m = Host.Make<Miniskulls>();
            m.Head = m.Add<MeshRenderer>();
            m.Head.sharedMaterials = new[] { new Material(), new Material(), new Material() };
            m.Poses = new[] { 0f, 0.5f }.Select(o => new Miniskulls.MiniskullsPose { EyesMatOffset = new Vector2(o, 0f), MouthMatOffset = new Vector2(0f, o) }).ToArray();
            Host.On(m);
            Host.Grab(hand, m);
            Press(hand, Vector2.up);
            Assert.Equal(new Vector2(0.5f, 0f), m.Head.materials[2].mainTextureOffset);
            // Touchpad up moves to pose 1: the eyes offset goes to material 2 and the mouth offset
            // to material 1.
            Assert.Equal(new Vector2(0f, 0.5f), m.Head.materials[1].mainTextureOffset);
            hand.IsInStreamlinedMode = true;
            Press(hand, Vector2.up);
            Press(hand, Vector2.zero, true);
            // In streamlined mode touchpad up is ignored and B/Y advances, wrapping to pose 0.
            Assert.Equal(Vector2.zero, m.Head.materials[2].mainTextureOffset);
        }

        [Fact]
        public void PixelGunMedkit_SpawnsHealCloudThenCoolsDown()
        {
            FVRViveHand hand = Host.Scene();
            PixelGunMedkit kit = Host.Make<PixelGunMedkit>();
            kit.transform.position = Vector3.one;
            kit.CooldownText = kit.Add<Text>();
            kit.CooldownDuration = 0.1f;
            kit.HealSound = new AudioEvent();
            kit.HealCloudPrefab = Host.Prefab("Cloud");
            Host.On(kit);
            Press(hand, Vector2.up);
            Host.Grab(hand, kit);
            Press(hand, Vector2.down);
            // Up before the kit is held, and down while held, spawn nothing.
            Assert.Empty(Spawned.All);
            Press(hand, Vector2.up);
            Assert.Equal(new[] { Vector3.one }, Spawned.All.Select(c => c.transform.position));
            Assert.Equal(FVRPooledAudioType.Extinguisher, SM.Played.Single(s => s.Event == kit.HealSound).Type);
            // Up while held spawns Cloud at the kit's position and logs HealSound with the
            // Extinguisher pool type. The readout shows the 0.1 s cooldown.
            Assert.Equal("0.1", kit.CooldownText.text);
            Press(hand, Vector2.up);
            // A press during the cooldown spawns nothing.
            Assert.Single(Spawned.All);
            Host.Run(5);
            // Five frames later the cooldown text is cleared to null.
            Assert.Null(kit.CooldownText.text);
            Press(hand, Vector2.up);
            // A press after the cooldown spawns a second cloud.
            Assert.Equal(2, Spawned.All.Count);
        }
    }
}
