/*
 * Exercises grenade, bomb and turret add-ons through the Host test helpers. Each test wires a
 * component's fields by hand, activates it with Host.On, advances frames with Host.Run, and then
 * reads text, particle and audio state, the SM.Played sound log and the Spawned list. Static
 * builders such as Pinless, Capped, Mod, Pinned and Particles return fully wired objects, which
 * single tests adjust. Spawns flattens the spawn history to one comparable string. The asserted
 * timings all take a default Host.Run frame as 0.02 s, so fifty frames count as one second of
 * fuse.
 */
using System.Collections.Generic;
using System.Linq;
using DalteNo;
using FistVR;
using GarlaTro.GrenadeMod;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Scripts.Tests
{
    /// <summary>
    /// The assertions read SM.Played and Spawned.All as if they hold only what the current test
    /// produced, so Assert.Single and exact spawn strings depend on that.
    /// </summary>
    public class GrenadeTests
    {
        /// <summary>
        /// Every explosive here uses this one-entry SpawnOnSplode list. Its prefab is named Boom
        /// and carries an Explosion, so Spawns() shows "Boom" once it goes off, and the explosion's
        /// IFF can be read back from Spawned.All.
        /// </summary>
        static List<GameObject> Boom() => new List<GameObject> { Host.Prefab("Boom").AddComponent<Explosion>().gameObject };

        /// <summary>
        /// Unity names instances with a "(Clone)" suffix, and this strips it, so a result such as
        /// "Cap,Stage,Boom" records both what spawned and in what order. When nothing has spawned,
        /// it yields an empty string.
        /// </summary>
        static string Spawns() => string.Join(",", Spawned.All.Select(s => s.name.Replace("(Clone)", "")));

        /// <summary>
        /// Creates a T through Host.Make under c's transform. Readouts, particle systems, triggers
        /// and audio sources are all made this way.
        /// </summary>
        static T Child<T>(Component c) where T : Component => Host.Make<T>(c.transform);

        /// <summary>
        /// Tests take this count at different moments and compare the differences to show fuse
        /// pulses speeding up.
        /// </summary>
        static int Pulses(AudioEvent ev) => SM.Played.Count(p => p.Event == ev);

        /// <summary>
        /// A rigid surface gets a Rigidbody, so a grenade sticking to it is joined with a
        /// FixedJoint. A plain wall has none, so sticking parents the grenade to it instead, as the
        /// sticky tests check.
        /// </summary>
        static Collider Wall(bool rigid)
        {
            GameObject go = rigid ? new GameObject("Crate", typeof(Rigidbody)) : new GameObject("Wall");
            return go.AddComponent<BoxCollider>();
        }

        // The engine's report of `mine` touching `surface`.
        static void Hit(Component who, Collider mine, Collider surface)
        {
            // The contact names mine as thisCollider, so the receiver sees its own sticky collider
            // as the touching part. The point is the collider's own position and the normal is
            // fixed to up.
            ContactPoint p = new ContactPoint { point = mine.transform.position, normal = Vector3.up, thisCollider = mine, otherCollider = surface };
            // SendMessage invokes OnCollisionEnter on each component of the object, which stands
            // in for the physics engine's callback.
            who.SendMessage("OnCollisionEnter", new Collision { collider = surface, contacts = new[] { p } });
        }

        /// <summary>
        /// Builds an unactivated grenade with fuse choices of 2 s and 4 s, so one cycle from the
        /// start moves the readout to "4.0s". Both pose overrides are child points, which gives the
        /// hand-pose test transforms to rotate.
        /// </summary>
        static PinlessGrenade Pinless()
        {
            PinlessGrenade g = Host.Make<PinlessGrenade>();
            g.Add<Rigidbody>();
            g.ReadoutText = Child<Text>(g);
            g.FusePSystem = Child<ParticleSystem>(g);
            g.FuzeTimes = new[] { 2f, 4f };
            g.ActivatedSound = new AudioEvent();
            g.FusePulseSound = new AudioEvent();
            g.SpawnOnSplode = Boom();
            g.PoseOverride = Host.Point(g.transform);
            g.PoseOverride_Touch = Host.Point(g.transform);
            return g;
        }

        [Fact]
        public void PinlessGrenade_HeldInputCyclesFuseArmsAndGoesOffWithHoldersIff()
        {
            FVRViveHand hand = Host.Scene();
            // Set before arming so the explosion's IFF can be compared with the holder's value of
            // 3.
            GM.CurrentPlayerBody.PlayerIFF = 3;
            PinlessGrenade g = Host.On(Pinless());
            Host.Grab(hand, g);
            // Touchpad down with axes straight up is the fuse-cycle input outside streamlined
            // mode; one frame advances one step.
            hand.Input.TouchpadDown = true;
            hand.Input.TouchpadAxes = Vector2.up;
            Host.Run();
            Assert.Equal("4.0s", g.ReadoutText.text);
            hand.Input.TouchpadDown = false;
            // In streamlined mode the arming input comes from the A/X button, not the touchpad.
            hand.IsInStreamlinedMode = hand.Input.AXButtonPressed = true;
            Host.Run();
            Assert.Single(SM.Played, p => p.Event == g.ActivatedSound);
            Host.Run(50);
            int early = Pulses(g.FusePulseSound);
            Host.Run(95);
            int mid = Pulses(g.FusePulseSound);
            Host.Run(50);
            // Pulses in the final 50 frames must outnumber those in the first 50, so the pulse
            // interval shrinks as the fuse runs down.
            Assert.True(Pulses(g.FusePulseSound) - mid > early);
            List<float> pitch = SM.Played.Where(p => p.Event == g.FusePulseSound).Select(p => p.Pitch.x).ToList();
            // Comparing the list with its sorted copy fails on any drop in pitch between
            // consecutive pulses.
            Assert.Equal(pitch.OrderBy(x => x), pitch);
            // Pitch starts at about 1 and ends above 2, so the rise spans the whole fuse.
            Assert.True(pitch[0] < 1.01f && pitch.Last() > 2f);
            Host.Run(10);
            // After 205 frames, past the 4 s fuse, exactly one Boom has spawned.
            Assert.Equal("Boom", Spawns());
            Assert.Equal(3, Spawned.All[0].GetComponent<Explosion>().IFF);
            // Unity's overloaded == makes a destroyed component compare equal to null, so this
            // checks that the grenade removed itself and that the hand let go.
            Assert.True(g == null && hand.CurrentInteractable == null);
        }

        [Fact]
        public void PinlessGrenadeArmingTrigger_ArmsOrCyclesFuseWhileUnarmed_DamageSetsOffArmed()
        {
            FVRViveHand hand = Host.Scene();
            PinlessGrenade g = Pinless();
            // Two triggers share one grenade. IsFuseChangeTrigger marks the second as the fuse
            // selector, and the first arms.
            PinlessGrenadeArmingTrigger arm = Child<PinlessGrenadeArmingTrigger>(g), fuse = Child<PinlessGrenadeArmingTrigger>(g);
            arm.Grenade = fuse.Grenade = g;
            fuse.IsFuseChangeTrigger = g.ExplodesIfDamaged = true;
            Host.On(g);
            fuse.SimpleInteraction(hand);
            Assert.Equal("4.0s", g.ReadoutText.text);
            // Damage while unarmed must not set it off; the final spawn list holds a single Boom.
            g.Damage(new Damage());
            Host.Run();
            arm.SimpleInteraction(hand);
            Host.Run(5);
            fuse.SimpleInteraction(hand);
            // Five frames after arming, the 4 s fuse has counted down to 3.9 s. Touching the fuse
            // trigger no longer cycles the choice, so the readout shows time left.
            Assert.Equal("3.9s", g.ReadoutText.text);
            g.Damage(new Damage());
            Host.Run();
            Assert.Equal("Boom", Spawns());
        }

        [Fact]
        public void PinlessGrenade_FuseOnSpawnRandomFuseEngagesSmokeAndStays()
        {
            Host.Scene();
            PinlessGrenade g = Pinless();
            // FuseOnSpawn arms at activation, which logs ActivatedSound with no input at all.
            g.FuseOnSpawn = true;
            // With UseBetterVarTimeFuse off, the fuse comes from DefaultFuse, here 1 to 1.2 s.
            g.UseBetterVarTimeFuse = false;
            g.DefaultFuse = new Vector2(1f, 1.2f);
            g.SmokeEmitter = Child<SmokeSolidEmitter>(g);
            Host.On(g);
            Assert.Single(SM.Played, p => p.Event == g.ActivatedSound);
            Host.Run(45);
            // At 45 frames (0.9 s) the fuse cannot have run out, so the smoke is not yet engaged.
            Assert.False(g.SmokeEmitter.Engaged);
            Host.Run(20);
            // At 65 frames (1.3 s) every fuse in the 1–1.2 s range has expired, and the smoke
            // emitter is running.
            Assert.True(g.SmokeEmitter.Engaged);
            Host.Run(20);
            // Even after Boom has spawned, a grenade with a smoke emitter is still in the scene.
            Assert.True(g != null);
            Assert.Equal("Boom", Spawns());
        }

        [Fact]
        public void PinlessGrenade_ImpactFuseGoesOffOnCollisionOnlyAfterFastFlight()
        {
            Host.Scene();
            PinlessGrenade g = Pinless();
            g.FuseOnSpawn = g.HasImpactFuse = true;
            // Launched at 10 m/s along z so the impact fuse sees a fast flight.
            Host.On(g).RootRigidbody.velocity = new Vector3(0f, 0f, 10f);
            Host.Run(40);
            // This first contact, 40 frames in, carries an empty Collision and must not detonate.
            g.SendMessage("OnCollisionEnter", new Collision());
            Host.Run(150);
            // The empty string shows that neither the first contact nor any timed fuse set it off
            // in the 190 frames so far.
            Assert.Equal("", Spawns());
            g.SendMessage("OnCollisionEnter", new Collision());
            Host.Run();
            // A later contact detonates it at once and the grenade destroys itself.
            Assert.Equal("Boom", Spawns());
            Assert.True(g == null);
        }

        [Fact]
        public void PinlessGrenade_LeftHandMirrorsPoseOnceAndRightHandRestoresIt()
        {
            FVRViveHand hand = Host.Scene();
            PinlessGrenade g = Pinless();
            g.PoseOverride.localRotation = Quaternion.Euler(0f, 30f, 0f);
            Host.On(g);
            // Grabbing and releasing with the other hand twice checks that the pose is mirrored
            // once and not flipped back on the second grab.
            for (int i = 0; i < 2; i++)
            {
                Host.Grab(hand.OtherHand, g);
                g.EndInteraction(hand.OtherHand);
                // The 30° yaw mirrored to -30° has forward (sin -30°, 0, cos -30°) = (-0.5, 0,
                // 0.866). Vector3 == compares within a small tolerance, so the float literal
                // matches.
                Assert.True(g.PoseOverride.forward == new Vector3(-0.5f, 0f, 0.8660254f));
            }
            Host.Grab(hand, g);
            // A grab with the main hand restores +30°, whose forward is (0.5, 0, 0.866).
            Assert.True(g.PoseOverride.forward == new Vector3(0.5f, 0f, 0.8660254f));
        }

        /// <summary>
        /// Builds a capped sticky grenade with a 2 s fuse. The effect thresholds are compared with
        /// the time left: one detonation stage at 1.1 s, particles at 1.5 s and the armed sound
        /// loop at 1 s. The cap trigger comes back through out so tests can pull it.
        /// </summary>
        static CappedStickyGrenade Capped(out CSGCapTrigger cap)
        {
            CappedStickyGrenade g = Host.Make<CappedStickyGrenade>();
            g.grenadeRigidbody = g.Add<Rigidbody>();
            g.stickyCollider = Child<SphereCollider>(g);
            g.stickyLayers = 1;
            g.stickSounds = new AudioEvent();
            g.ArmedSound = new AudioEvent();
            g.FuseTime = 2f;
            g.SpawnOnSplode = Boom();
            g.UsesStagedDetonation = true;
            g.DetonationStages = new[] { new CappedStickyGrenade.CSGDetonationStage { PrefabToSpawn = new[] { Host.Prefab("Stage") }, FireWhenFuseHits = 1.1f } };
            g.UsesCapSystem = true;
            // The dummy cap is a child the tests expect to be hidden when the cap is pulled, while
            // CapPrefab spawns at CapPrefabSpawnPos.
            g.DummyCap = Host.Point(g.transform).gameObject;
            g.CapPrefab = Host.Prefab("Cap");
            g.CapPrefabSpawnPos = Host.Point(g.transform, 0.1f);
            g.UsesArmedPfx = g.PlaysSoundWhileArmed = true;
            g.Pfx = new[] { Child<ParticleSystem>(g) };
            g.ActivateParticlesWhenFuseHits = 1.5f;
            g.ArmedSounds = Child<AudioSource>(g);
            g.ActivateSoundsWhenFuseHits = 1f;
            cap = Child<CSGCapTrigger>(g);
            cap.Grenade = g;
            return g;
        }

        [Fact]
        public void CappedStickyGrenade_CapArmsAndFuseRunsEffectsAndStagesToExplosion()
        {
            FVRViveHand hand = Host.Scene();
            GM.CurrentPlayerBody.PlayerIFF = 2;
            CappedStickyGrenade g = Host.On(Capped(out CSGCapTrigger cap));
            Host.Grab(hand, g);
            // The other hand pulls the cap while the main hand holds the grenade.
            cap.SimpleInteraction(hand.OtherHand);
            Assert.False(g.DummyCap.activeSelf);
            Assert.Equal("Cap", Spawns());
            Assert.True(Spawned.All[0].transform.position == g.CapPrefabSpawnPos.position);
            Assert.Single(SM.Played, p => p.Event == g.ArmedSound);
            // At 30 frames 1.4 s is left. That is below the 1.5 s particle threshold but above the
            // 1 s sound and 1.1 s stage thresholds, so only the particles run.
            Host.Run(30);
            Assert.True(g.Pfx[0].isPlaying && !g.ArmedSounds.isPlaying);
            Assert.Equal("Cap", Spawns());
            // At 60 frames 0.8 s is left, so the sound loop has started and Stage has spawned.
            Host.Run(30);
            Assert.True(g.ArmedSounds.isPlaying);
            Assert.Equal("Cap,Stage", Spawns());
            // By 110 frames the 2 s fuse is spent and Boom follows. It carries the player's IFF of
            // 2, and the particles stop.
            Host.Run(50);
            Assert.Equal("Cap,Stage,Boom", Spawns());
            Assert.Equal(2, Spawned.All[2].GetComponent<Explosion>().IFF);
            Assert.False(g.Pfx[0].isPlaying);
            Assert.True(g == null && hand.CurrentInteractable == null);
        }

        [Fact]
        public void CappedStickyGrenade_WithArmedEffectsOffGoesOffWithoutThem()
        {
            FVRViveHand hand = Host.Scene();
            CappedStickyGrenade g = Capped(out CSGCapTrigger cap);
            // With both armed effects off and ArmedSounds null, the particles stay stopped. The
            // sequence still reaches Cap, Stage and Boom.
            g.UsesArmedPfx = g.PlaysSoundWhileArmed = false;
            g.ArmedSounds = null;
            Host.On(g);
            cap.SimpleInteraction(hand);
            Host.Run(30);
            Assert.False(g.Pfx[0].isPlaying);
            Host.Run(80);
            Assert.Equal("Cap,Stage,Boom", Spawns());
        }

        [Fact]
        public void CappedStickyGrenade_SticksArmedAndLetsGoOnPickUpOrWhenSurfaceGoes()
        {
            FVRViveHand hand = Host.Scene();
            CappedStickyGrenade g = Host.On(Capped(out CSGCapTrigger cap));
            Collider wall = Wall(false), crate = Wall(true);
            // Grab, hold one frame, release, then run 30 frames; a stuck grenade is freed by this,
            // as the null parent check after the second throw shows.
            void Throw() { Host.Grab(hand, g); Host.Run(); g.EndInteraction(hand); Host.Run(30); }
            // Contact before the cap is pulled leaves it unparented, so sticking requires arming.
            Hit(g, g.stickyCollider, wall);
            Assert.Null(g.transform.parent);
            cap.SimpleInteraction(hand);
            g.grenadeRigidbody.velocity = new Vector3(0f, 0f, 5f);
            Throw();
            Hit(g, g.stickyCollider, wall);
            // The grenade sits under an intermediate transform whose parent is the wall, not under
            // the wall directly.
            Assert.Equal(wall.transform, g.transform.parent.parent);
            // A grenade stuck to a static surface is made kinematic.
            Assert.True(g.grenadeRigidbody.isKinematic);
            Throw();
            Assert.Null(g.transform.parent);
            Hit(g, g.stickyCollider, crate);
            // On a surface with a Rigidbody, it attaches through a FixedJoint instead of
            // parenting.
            Assert.Equal(crate.attachedRigidbody, g.GetComponent<FixedJoint>().connectedBody);
            Object.Destroy(wall.gameObject);
            Host.Run();
            // Destroying the wall it was stuck to earlier leaves the current joint alone.
            Assert.NotNull(g.GetComponent<FixedJoint>());
            Object.Destroy(crate.gameObject);
            Host.Run();
            // Removing the crate removes the joint and restores gravity.
            Assert.Null(g.GetComponent<FixedJoint>());
            Assert.True(g.grenadeRigidbody.useGravity);
            // Only one stickSounds entry is logged across both sticks.
            Assert.Single(SM.Played, p => p.Event == g.stickSounds);
        }

        /// <summary>
        /// Builds an unactivated PinnedGrenade with a GrenadeMod on the same object. Its one ring
        /// is both registered in m_rings and assigned to pinnedGrenadeRing. It has one clip each
        /// for sticking, cooking and fast throw, and an inactive child as the pin-pull effect, so
        /// its activation is visible.
        /// </summary>
        static GrenadeMod Mod(out PinnedGrenade pin)
        {
            pin = Host.Make<PinnedGrenade>();
            GrenadeMod m = pin.Add<GrenadeMod>();
            m.grenadeGameObject = pin.gameObject;
            m.grenadeRigidbody = pin.Add<Rigidbody>();
            pin.Add<BoxCollider>();
            m.stickyCollider = Child<SphereCollider>(pin);
            m.stickyLayers = 1;
            pin.m_rings.Add(m.pinnedGrenadeRing = Child<PinnedGrenadeRing>(pin));
            m.stickSoundSource = Child<AudioSource>(pin);
            m.cookingAudioSource = Child<AudioSource>(pin);
            m.fastThrowAudioSource = Child<AudioSource>(pin);
            m.stickSounds = new[] { new AudioClip() };
            m.cookingClips = new[] { new AudioClip() };
            m.fastThrowClips = new[] { new AudioClip() };
            m.pinPullEffectPrefab = Host.Point(pin.transform).gameObject;
            m.pinPullEffectPrefab.SetActive(false);
            return m;
        }

        [Fact]
        public void GrenadeMod_PinPullCooksReleasesLeverEndsMeleeThenFastThrowSound()
        {
            FVRViveHand hand = Host.Scene();
            // Both flags are set on the prefab before instantiation, so each copy starts with
            // them.
            Mod(out PinnedGrenade prefab).activateLeverOnPinPull = prefab.MP.IsMeleeWeapon = true;
            PinnedGrenade pin = Host.On(Object.Instantiate(prefab, Vector3.zero, Quaternion.identity));
            // A second live copy from the same prefab; the assertions read only the first.
            Host.On(Object.Instantiate(prefab, Vector3.zero, Quaternion.identity));
            GrenadeMod m = pin.GetComponent<GrenadeMod>();
            Host.Run();
            // One frame after activation, the IsMeleeWeapon flag set on the prefab has been
            // cleared.
            Assert.False(pin.MP.IsMeleeWeapon);
            Host.Grab(hand, pin);
            Host.Run();
            Assert.True(pin.MP.IsMeleeWeapon);
            m.pinnedGrenadeRing.PopOutRoutine();
            Host.Run();
            Assert.False(pin.MP.IsMeleeWeapon);
            // With activateLeverOnPinPull, popping the ring also releases the lever and shows the
            // pin-pull effect.
            Assert.True(pin.m_isLeverReleased && m.pinPullEffectPrefab.activeSelf);
            Host.Run(45);
            Assert.False(m.cookingAudioSource.isPlaying);
            Host.Run(5);
            // The cooking clip starts between 45 and 50 frames after the pin is pulled.
            Assert.True(m.cookingAudioSource.isPlaying && m.cookingAudioSource.clip == m.cookingClips[0]);
            m.grenadeRigidbody.velocity = new Vector3(0f, 0f, 15f);
            pin.EndInteraction(hand);
            Host.Run(3);
            // Released at 15 m/s, the grenade plays each fast-throw clip as a one-shot within
            // three frames.
            Assert.Equal(m.fastThrowClips, m.fastThrowAudioSource.oneShots);
        }

        [Fact]
        public void GrenadeMod_SticksOncePinIsOutAndLeavesOldSurfaceOnPickUp()
        {
            FVRViveHand hand = Host.Scene();
            GrenadeMod m = Mod(out PinnedGrenade pin);
            // With no cooking source, the sticking path still works.
            m.cookingAudioSource = null;
            Host.On(pin);
            Collider wall = Wall(false), crate = Wall(true);
            void Throw() { Host.Grab(hand, pin); Host.Run(); pin.EndInteraction(hand); Host.Run(30); }
            Hit(m, m.stickyCollider, wall);
            Assert.Null(m.transform.parent);
            m.pinnedGrenadeRing.PopOutRoutine();
            m.grenadeRigidbody.velocity = new Vector3(0f, 0f, 5f);
            Throw();
            Hit(m, m.stickyCollider, wall);
            Assert.Equal(wall.transform, m.transform.parent.parent);
            // The stick sound is not playing after the wall stick; it is playing only after the
            // crate contact.
            Assert.False(m.stickSoundSource.isPlaying);
            Throw();
            Assert.Null(m.transform.parent);
            Hit(m, m.stickyCollider, crate);
            Assert.True(m.stickSoundSource.isPlaying);
            Object.Destroy(wall.gameObject);
            Host.Run();
            // After the wall is destroyed, the grenade stays jointed to the crate it stuck to
            // last.
            Assert.Equal(crate.attachedRigidbody, m.GetComponent<FixedJoint>().connectedBody);
            Object.Destroy(crate.gameObject);
            Host.Run();
            Assert.Null(m.GetComponent<FixedJoint>());
            // Once the crate is gone, the joint is removed, the body mass reads 1 and the sticky
            // collider's layer reads 0.
            Assert.Equal((1f, 0), (m.grenadeRigidbody.mass, m.stickyCollider.gameObject.layer));
        }

        /// <summary>
        /// Builds a PinnedGrenade with one ring and fuse refire values from 0.4 down to 0.02. Tests
        /// add their own readout, particle or arming parts before activating it.
        /// </summary>
        static PinnedGrenade Pinned()
        {
            PinnedGrenade g = Host.Make<PinnedGrenade>();
            g.m_fuse_StartRefire = 0.4f;
            g.m_fuse_EndRefire = 0.02f;
            g.AudEvent_FusePulse = new AudioEvent();
            g.FusePSystem = Child<ParticleSystem>(g);
            g.m_rings.Add(Child<PinnedGrenadeRing>(g));
            return g;
        }

        [Fact]
        public void GrenadeFuseTimeReadout_CyclesFuseUntilLeverThenShowsFuseLeftAndQuickerTicks()
        {
            FVRViveHand hand = Host.Scene();
            PinnedGrenade g = Pinned();
            GrenadeFuseTimeReadout r = Child<GrenadeFuseTimeReadout>(g);
            r.Grenade = g;
            r.Text = Child<Text>(g);
            r.FuzeTimes = new[] { 3f, 5f };
            Host.On(g);
            Host.Grab(hand, g);
            hand.Input.TouchpadDown = true;
            hand.Input.TouchpadAxes = Vector2.up;
            Host.Run();
            // With FuzeTimes of 3 and 5, the first held frame moves to 5, and both the text and
            // m_fuseTime follow.
            Assert.Equal(("5.0s", 5f), (r.Text.text, g.m_fuseTime));
            Host.Run();
            // The next held frame wraps back to 3.
            Assert.Equal(("3.0s", 3f), (r.Text.text, g.m_fuseTime));
            hand.Input.TouchpadDown = false;
            g.m_rings[0].PopOutRoutine();
            Host.Run();
            g.EndInteraction(hand);
            Host.Run(50);
            // The ring pops, then the grenade is released; 51 frames later 3 s has run down to
            // 1.98 s, shown as "2.0s".
            Assert.Equal("2.0s", r.Text.text);
            int slow = Pulses(g.AudEvent_FusePulse);
            Host.Run(101);
            // After 101 more frames the time is spent, and the grenade has gone off.
            Assert.Equal(("0.0s", true), (r.Text.text, g.m_hasSploded));
            // Pulses in those last 101 frames must exceed twice those in the first 50.
            Assert.True(Pulses(g.AudEvent_FusePulse) - slow > 2 * slow);
            Assert.True(SM.Played[0].Pitch.x < 1.01f && SM.Played.Last().Pitch.x > 2f);
        }

        /// <summary>
        /// Starts the particles and armed sound before activation, with a fixed 1 s fuse. The test
        /// can then show the component stopping them while the grenade is unarmed. Activation
        /// happens here, so the test sets ReleaseLeverOnPinPull afterwards.
        /// </summary>
        static GrenadeParticlesIfArmed Particles()
        {
            PinnedGrenade g = Pinned();
            GrenadeParticlesIfArmed p = Child<GrenadeParticlesIfArmed>(g);
            p.Grenade = g;
            p.Particles = new[] { Child<ParticleSystem>(g) };
            p.ArmedSounds = Child<AudioSource>(g);
            p.Particles[0].Play();
            p.ArmedSounds.Play();
            g.DefaultFuse = new Vector2(1f, 1f);
            Host.On(g);
            return p;
        }

        [Theory, InlineData(true), InlineData(false)]
        public void GrenadeParticlesIfArmed_EffectsRunFromLeverToExplosion(bool leverOnPin)
        {
            FVRViveHand hand = Host.Scene();
            GrenadeParticlesIfArmed p = Particles();
            p.ReleaseLeverOnPinPull = leverOnPin;
            Host.Grab(hand, p.Grenade);
            Host.Run();
            // Held and unarmed, both effects have been stopped.
            Assert.False(p.Particles[0].isPlaying || p.ArmedSounds.isPlaying);
            p.Grenade.m_rings[0].PopOutRoutine();
            Host.Run(2);
            // Popping the ring releases the lever and starts the particles within two frames only
            // when ReleaseLeverOnPinPull is true.
            Assert.Equal(leverOnPin, p.Grenade.m_isLeverReleased && p.Particles[0].isPlaying);
            p.Grenade.EndInteraction(hand);
            Host.Run(45);
            // Either way, the effects run once the grenade has been let go.
            Assert.True(p.Particles[0].isPlaying && p.ArmedSounds.isPlaying);
            Host.Run(6);
            // Six frames later the 1 s fuse has run out and both effects stop.
            Assert.False(p.Particles[0].isPlaying || p.ArmedSounds.isPlaying);
        }

        [Fact]
        public void GrenadeTouchpadArm_HeldDownOnTouchpadOrAxPopsRingsAndReleasesLever()
        {
            FVRViveHand hand = Host.Scene();
            PinnedGrenade[] g = { Pinned(), Pinned() };
            foreach (PinnedGrenade x in g)
            {
                // Each grenade gets a touchpad-arm child and two more rings, for three in all.
                Child<GrenadeTouchpadArm>(x).Grenade = x;
                x.m_rings.Add(Child<PinnedGrenadeRing>(x));
                x.m_rings.Add(Child<PinnedGrenadeRing>(x));
                Host.On(x);
            }
            // Armed means the lever is released and every ring's pin has detached.
            bool Armed(int i) => g[i].m_isLeverReleased && g[i].m_rings.All(r => r.HasPinDetached());
            // The main hand presses the touchpad, and the other hand is in streamlined mode with
            // A/X held before it holds anything.
            hand.Input.TouchpadPressed = hand.OtherHand.IsInStreamlinedMode = hand.OtherHand.Input.AXButtonPressed = true;
            hand.Input.TouchpadAxes = Vector2.up;
            Host.Grab(hand, g[0]);
            Host.Run();
            // Touchpad up does not arm, and the other hand arms nothing while empty.
            Assert.False(Armed(0) || g[1].m_isLeverReleased);
            hand.Input.TouchpadAxes = Vector2.down;
            Host.Grab(hand.OtherHand, g[1]);
            Host.Run();
            // Touchpad down arms the first grenade. The second arms on the frame after the other
            // hand grabs it, because A/X was already held.
            Assert.True(Armed(0) && Armed(1));
        }

        [Fact]
        public void PortableHellbomb_TriggerArmsCountdownThenExplosionAndBombGoes()
        {
            FVRViveHand hand = Host.Scene();
            PortableHellbomb b = Host.Make<PortableHellbomb>();
            b.FuseTime = 3f;
            b.Animator = b.Add<Animator>();
            b.ExplosionPrefabs = Boom().ToArray();
            b.TextPrintouts = new[] { Child<Text>(b) };
            b.SetActiveIfArmed = new[] { Host.Point(b.transform).gameObject };
            b.SetActiveIfArmed[0].SetActive(false);
            b.ArmedSound = new AudioEvent();
            PortableHellbombArmingTrigger t = Child<PortableHellbombArmingTrigger>(b);
            t.Hellbomb = b;
            Host.On(b);
            // The trigger is touched twice with a frame between, and only one ArmedSound is
            // logged.
            t.SimpleInteraction(hand);
            Host.Run();
            t.SimpleInteraction(hand);
            // Armed: the animator played "animation", the armed object is shown and the printout
            // reads the 3 s fuse.
            Assert.Equal(("animation", true, "3"), (b.Animator.playedState, b.SetActiveIfArmed[0].activeSelf, b.TextPrintouts[0].text));
            Host.Run(50);
            Assert.Equal("2", b.TextPrintouts[0].text);
            Host.Run(100);
            // After 150 more frames the printout reads "0", Boom has spawned and the bomb has
            // destroyed itself.
            Assert.Equal(("0", "Boom"), (b.TextPrintouts[0].text, Spawns()));
            Assert.True(b == null);
            Assert.Single(SM.Played, p => p.Event == b.ArmedSound);
        }

        [Fact]
        public void DemonadeProximityDetonate_ExplodesPartsOnTheirContactLayerOnlyAfterDelay()
        {
            Host.Scene();
            DemonadeProximityDetonate d = Host.Make<DemonadeProximityDetonate>();
            d.ActivationDelay = 0.5f;
            d.Demonade = d.Add<MF2_Demonade>();
            d.DemonadeBouncy = d.Add<DemonadeBouncySounds>();
            d.Demonade.ExplodeOnContactLayerName = "Enemy";
            d.DemonadeBouncy.ExplodeOnContactLayerName = "Player";
            Host.On(d);
            (int, int) Touch(string layer)
            {
                Collider c = Wall(false);
                c.gameObject.layer = LayerMask.NameToLayer(layer);
                d.SendMessage("OnTriggerEnter", c);
                return (d.Demonade.ExplodeCount, d.DemonadeBouncy.ExplodeCount);
            }
            Host.Run(20);
            // At 0.4 s, under the 0.5 s ActivationDelay, contacts are ignored.
            Assert.Equal((0, 0), Touch("Enemy"));
            Host.Run(10);
            Assert.Equal((1, 0), Touch("Enemy"));
            Assert.Equal((1, 1), Touch("Player"));
            // Each part explodes only for its own layer name, so a Default contact triggers
            // neither.
            Assert.Equal((1, 1), Touch("Default"));
        }

        [Fact]
        public void StickyGrenadeProjectileAddon_StickSwapsFlightSoundForEffectsThenExplodes()
        {
            Host.Scene();
            StickyGrenadeProjectileAddon a = Host.Make<StickyGrenadeProjectileAddon>();
            a.Stickybomb = a.Add<MF2_StickyBomb>();
            a.Demonade = a.Add<MF2_Demonade>();
            a.PSystem = a.Add<ParticleSystem>();
            a.AudioSource = a.Add<AudioSource>();
            a.StickSound = new AudioEvent();
            a.ExplodeDelay = 0.5f;
            a.PSystem.Play();
            Host.On(a);
            Host.Run(10);
            // Ten frames in, the flight audio plays and the particle system has been stopped.
            Assert.True(a.AudioSource.isPlaying && !a.PSystem.isPlaying);
            a.SendMessage("OnCollisionEnter", new Collision());
            Host.Run();
            // The collision swaps these: audio stops, particles start and StickSound is logged.
            Assert.True(!a.AudioSource.isPlaying && a.PSystem.isPlaying);
            Host.Run(20);
            Assert.Equal(0, a.Demonade.ExplodeCount);
            Host.Run(10);
            // No explosion 21 frames after the collision (0.42 s) but one by 31 frames (0.62 s),
            // bracketing the 0.5 s ExplodeDelay.
            Assert.NotEqual(0, a.Demonade.ExplodeCount);
            Assert.Single(SM.Played, p => p.Event == a.StickSound);
        }

        [Fact]
        public void SmokeSolidEmitterTimeDelay_EngagesEmittersAfterDelay()
        {
            Host.Scene();
            SmokeSolidEmitterTimeDelay s = Host.Make<SmokeSolidEmitterTimeDelay>();
            s.TimeDelay = 0.5f;
            s.Emitters = new[] { Child<SmokeSolidEmitter>(s), Child<SmokeSolidEmitter>(s) };
            Host.On(s);
            Host.Run(20);
            Assert.DoesNotContain(s.Emitters, e => e.Engaged);
            Host.Run(10);
            // Both emitters engage between 0.4 s and 0.6 s, bracketing the 0.5 s TimeDelay.
            Assert.All(s.Emitters, e => Assert.True(e.Engaged));
        }

        [Fact]
        public void PrefabSpawnerRandomDirection_SpawnsNumToSpawnOneAFrameThenGoes()
        {
            Host.Scene();
            PrefabSpawnerRandomDirection s = Host.Make<PrefabSpawnerRandomDirection>();
            s.Prefab = Host.Prefab("Shard");
            s.NumToSpawn = 3;
            Host.On(s);
            Host.Run();
            // One Shard after the first frame.
            Assert.Single(Spawned.All);
            Host.Run(9);
            Assert.Equal("Shard,Shard,Shard", Spawns());
            Assert.True(s == null);
            // Three shards after ten frames, then the spawner removes itself. Each copy has a
            // different rotation.
            Assert.Equal(3, Spawned.All.Select(c => c.transform.rotation).Distinct().Count());
        }

        [Fact]
        public void TurretSelfDestruct_SmokesAfterItsTimeAndKillsTurretAtMaxLifetime()
        {
            Host.Scene();
            TurretSelfDestruct t = Host.Make<TurretSelfDestruct>();
            t.Turret = t.Add<AutoMeater>();
            t.SmokeParticleSystem = Host.Point(t.transform);
            t.MaxLifetime = 1f;
            t.LifetimeToStartSmoking = 0.5f;
            Host.On(t);
            Host.Run(20);
            // At 0.4 s the smoke object is still inactive; it turns on by 0.9 s, past
            // LifetimeToStartSmoking of 0.5 s.
            Assert.False(t.SmokeParticleSystem.gameObject.activeSelf);
            Host.Run(25);
            Assert.True(t.SmokeParticleSystem.gameObject.activeSelf);
            Assert.Equal(0, t.Turret.KillMeCount);
            Host.Run(10);
            // KillMe is called between 0.9 s and 1.1 s, bracketing MaxLifetime of 1 s.
            Assert.NotEqual(0, t.Turret.KillMeCount);
        }

        [Fact]
        public void TurretSpinnyBarrels_SpinFasterWhileFiringWithLoopAndSpinDownSounds()
        {
            Host.Scene();
            TurretSpinnyBarrels s = Host.Make<TurretSpinnyBarrels>();
            s.Turret = s.Add<AutoMeater>();
            s.SpinnyThing = Host.Point(s.transform).gameObject;
            s.SpinRate = s.SpinRateSameAsAbove = 5f;
            s.FiringSpinRate = 20f;
            s.DirectionOfSpin = TurretSpinnyBarrels.Axis.Z;
            s.SpinningSounds = s.Add<AudioSource>();
            s.StopSpinningSounds = new AudioEvent();
            Host.On(s);
            // Returns the cumulative local z angle after the given frames; the asserts compare it
            // to three decimals.
            float Spin(int frames)
            {
                Host.Run(frames);
                return s.SpinnyThing.transform.localEulerAngles.z;
            }
            Assert.Equal(10f, Spin(2), 3);
            s.Turret.m_state = AutoMeater.AutoMeaterState.Firing;
            // The Firing state changes how much the angle advances over the next two frames
            // compared with idle.
            Assert.Equal(35f, Spin(2), 3);
            // The spinning loop starts once while firing.
            Assert.True(s.SpinningSounds.isPlaying && s.SpinningSounds.plays == 1);
            s.Turret.m_state = AutoMeater.AutoMeaterState.Misfire;
            Assert.Equal(60f, Spin(2), 3);
            Assert.False(s.SpinningSounds.isPlaying);
            // Leaving Firing for Misfire stops the loop and logs StopSpinningSounds once.
            Assert.Single(SM.Played, p => p.Event == s.StopSpinningSounds);
        }
    }
}
