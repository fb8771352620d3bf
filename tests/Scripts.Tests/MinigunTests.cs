/*
 * Exercises the minigun add-on scripts, plus a few related firearm and projectile scripts, against
 * the Host scene. Each test builds its objects with Host.Make, sets the script's references by
 * hand, activates the root with Host.On and then steps frames with Host.Run. The two-argument form
 * of Host.Run takes a frame count and a time step. Assertions then read back transforms, material
 * floats, audio sources and the call and sound logs that the firearm classes keep.
 */
using System.Linq;
using DalteNo;
using FistVR;
using OpenScripts2;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class MinigunTests
    {
        /// <summary>
        /// Builds a minigun with a box parented under it and sets the box's round count before
        /// LoadMag, so the gun starts with that many rounds. The box is handed back through the out
        /// parameter so tests can change its count directly.
        /// </summary>
        static Minigun Minigun(int rounds, out MinigunBox box)
        {
            Minigun g = Host.Make<Minigun>();
            box = Host.Make<MinigunBox>(g.transform);
            box.NumBulletsLeft = rounds;
            g.LoadMag(box);
            return g;
        }

        /// <summary>
        /// Gives the component a MeshRenderer with its own new material, so a script's emission
        /// writes can be read back through that material.
        /// </summary>
        static Renderer Glowing(Component c)
        {
            Renderer r = c.Add<MeshRenderer>();
            r.sharedMaterial = new Material();
            return r;
        }

        [Fact]
        public void MinigunBoxExtra_HidesBeltWhenEmptyAndTurnsIndicatorWithRoundsUsed()
        {
            Host.Scene();
            MinigunBox box = Host.Make<MinigunBox>();
            box.NumBulletsLeft = 2000;
            MinigunBoxExtra x = box.Add<MinigunBoxExtra>();
            x.Mag = box;
            x.Bullets = Host.Point(box.transform).gameObject;
            x.Rotate = Host.Point(box.transform);
            Host.On(box);
            Host.Run();
            // With 500 of 2000 left, 1500 rounds (three quarters) are used, and the next check
            // expects that as 270 degrees of indicator turn.
            box.NumBulletsLeft = 500;
            Host.Run();
            Assert.Equal(270f, x.Rotate.localEulerAngles.z, 2);
            Assert.True(x.Bullets.activeSelf);
            // At zero rounds the belt object must be switched off.
            box.NumBulletsLeft = 0;
            Host.Run();
            Assert.False(x.Bullets.activeSelf);
        }

        [Fact]
        public void MinigunExtraBarrelVisual_FollowsForeRotationAndGlowsWithHeat()
        {
            Host.Scene();
            Minigun g = Host.Make<Minigun>();
            MinigunExtraBarrelVisual v = g.Add<MinigunExtraBarrelVisual>();
            v.Minigun = g;
            v.Barrel = Host.Point(g.transform);
            v.BarrelRend = Glowing(g);
            Host.On(g);
            // Fore rotation 30 should be copied straight to the barrel's z angle, while heat 0.5
            // is expected to come out as emission weight 0.25.
            g.m_foreRot = 30f;
            g.m_heat = 0.5f;
            Host.Run();
            Assert.Equal(30f, v.Barrel.localEulerAngles.z, 2);
            Assert.Equal(0.25f, v.BarrelRend.material.GetFloat("_EmissionWeight"));
        }

        [Fact]
        public void MinigunMultipleMuzzles_EachRoundUsedMovesToNextMuzzleAndWraps()
        {
            Host.Scene();
            Minigun g = Minigun(100, out MinigunBox box);
            MinigunMultipleMuzzles m = g.Add<MinigunMultipleMuzzles>();
            m.Minigun = g;
            m.Muzzles = new[] { Host.Point(g.transform), Host.Point(g.transform), Host.Point(g.transform) };
            g.MuzzlePos = m.Muzzles[0];
            // The first run records the starting round count before any rounds are taken.
            Host.On(g);
            Host.Run();
            Transform[] used = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                // Frames 0 to 2 each take one round and move the muzzle on, wrapping from the
                // third back to the first. Frame 3 adds 50 rounds, which must not move it.
                box.NumBulletsLeft += i < 3 ? -1 : 50;
                Host.Run();
                used[i] = g.MuzzlePos;
            }
            Assert.Equal(new[] { m.Muzzles[1], m.Muzzles[2], m.Muzzles[0], m.Muzzles[0] }, used);
            // Only the three drops in round count trigger a muzzle refresh.
            Assert.Equal(3, g.Calls.Count(c => c == "UpdateCurrentMuzzle"));
        }

        [Fact]
        public void MinigunOverheat_FiringHeatsThenEmptiesBoxUntilCooled()
        {
            Host.Scene();
            Minigun g = Minigun(300, out MinigunBox box);
            MinigunOverheat o = g.Add<MinigunOverheat>();
            o.Minigun = g;
            o.MaxFireTime = 1f;
            o.CooldownTime = 1f;
            o.BarrelRend = Glowing(g);
            o.OverheatingSounds = g.Add<AudioSource>();
            Host.On(g);
            // With MaxFireTime 1, three frames of 0.25 seconds (0.75 s) of held trigger are short
            // of overheating but already show glow 0.25 and a playing warning sound at volume 0.3.
            g.m_isTriggerEngaged = true;
            Host.Run(3, 0.25f);
            Assert.Equal(0.25f, o.BarrelRend.material.GetFloat("_EmissionWeight"));
            Assert.Equal(0.3f, o.OverheatingSounds.volume, 3);
            Assert.True(o.OverheatingSounds.isPlaying);
            // The fourth frame reaches the one-second limit: the box is emptied and one MeatBoom
            // sound plays.
            Host.Run(1, 0.25f);
            Assert.Equal(0, box.NumBulletsLeft);
            Assert.Equal(FVRPooledAudioType.MeatBoom, SM.Played.Single().Type);
            // Two more frames of cooling leave the box empty. One frame after that the box comes
            // back with 2000 rounds, not the 300 it started with.
            Host.Run(2, 0.25f);
            Assert.Equal(0, box.NumBulletsLeft);
            Host.Run(1, 0.25f);
            Assert.Equal(2000, box.NumBulletsLeft);
        }

        [Fact]
        public void FirearmSpinUp_RampsBoltSpeedWhileHeldTriggerIsDown()
        {
            FVRViveHand hand = Host.Scene();
            OpenBoltReceiver g = Host.Make<OpenBoltReceiver>();
            g.TriggerFiringThreshold = 0.5f;
            g.Bolt = Host.Make<OpenBoltReceiverBolt>(g.transform);
            g.Bolt.BoltSpeed_Forward = 10f;
            g.Bolt.BoltSpeed_Rearward = -10f;
            FirearmSpinUp s = g.Add<FirearmSpinUp>();
            s.Gun = g;
            s.Component = g.Add<FirearmSpinnyBarrels>();
            s.Component.SpinRate = 360f;
            Host.On(g);
            // Before the gun is held, the bolt keeps its configured forward speed of 10.
            Host.Run();
            Assert.Equal(10f, g.Bolt.BoltSpeed_Forward);
            Host.Grab(hand, g);
            hand.Input.TriggerFloat = 1f;
            // After 0.3 s of full trigger, both bolt speeds are at 6.25 of 10 and the spin rate is
            // at 225 of 360, the same 0.625 share, so the barrel spin is scaled along with the
            // bolt.
            Host.Run(2, 0.15f);
            Assert.Equal((6.25f, -6.25f), (g.Bolt.BoltSpeed_Forward, g.Bolt.BoltSpeed_Rearward));
            Assert.Equal(225f, s.Component.SpinRate);
            // By 0.75 s of trigger the bolt is back at full speed.
            Host.Run(3, 0.15f);
            Assert.Equal(10f, g.Bolt.BoltSpeed_Forward);
            hand.Input.TriggerFloat = 0f;
            // Releasing the trigger for 0.3 s brings the speed back down to 6.25.
            Host.Run(2, 0.15f);
            Assert.Equal(6.25f, g.Bolt.BoltSpeed_Forward, 3);
        }

        [Fact]
        public void FirearmSpinnyBarrels_SpinWhileTriggerPulledAndSlowByShareOfSpinRate()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArm g = Host.Make<FVRFireArm>();
            FirearmSpinnyBarrels s = g.Add<FirearmSpinnyBarrels>();
            s.Gun = g;
            s.SpinningBarrels = Host.Point(g.transform).gameObject;
            s.SpinRate = 360f;
            s.DirectionOfSpin = FirearmSpinnyBarrels.Axis.Z;
            s.SpinnySounds = g.Add<AudioSource>();
            Host.Grab(hand, Host.On(g));
            hand.Input.TriggerFloat = 1f;
            // One 0.1 s frame at 360 degrees per second turns the barrels 36 degrees about z.
            Host.Run(1, 0.1f);
            Assert.Equal(36f, s.SpinningBarrels.transform.localEulerAngles.z, 2);
            hand.Input.TriggerFloat = 0f;
            // One second with the trigger released leaves the spin sound at 0.3 volume.
            Host.Run(2, 0.5f);
            Assert.Equal(0.3f, s.SpinnySounds.volume, 3);
            hand.Input.TriggerFloat = 1f;
            Host.Run();
            // Letting go of the gun must bring the sound down to zero over the following 2.5 s.
            g.EndInteraction(hand);
            Host.Run(5, 0.5f);
            Assert.Equal(0f, s.SpinnySounds.volume);
        }

        [Fact]
        public void HeatingEffectNoHeatWhileFiring_NoCooldownWhileTriggerHeld()
        {
            FVRViveHand hand = Host.Scene();
            FVRFireArm g = Host.Make<FVRFireArm>();
            HeatingEffectNoHeatWhileFiring h = g.Add<HeatingEffectNoHeatWhileFiring>();
            h.Weapon = g;
            h.HeatEffect = g.Add<FirearmHeatingEffect>();
            h.HeatEffect.CooldownRate = 2f;
            Host.Grab(hand, Host.On(g));
            // 0.85 counts as a held trigger and stops cooldown. 0.8 does not, and the stored rate
            // of 2 comes back.
            hand.Input.TriggerFloat = 0.85f;
            Host.Run();
            Assert.Equal(0f, h.HeatEffect.CooldownRate);
            hand.Input.TriggerFloat = 0.8f;
            Host.Run();
            Assert.Equal(2f, h.HeatEffect.CooldownRate);
        }

        [Fact]
        public void SmartProjectileEngageDelay_TurnsOnlyAfterDelay()
        {
            Host.Scene();
            SmartProjectile p = Host.Make<SmartProjectile>();
            p.TurningSpeed = 5f;
            p.Add<SmartProjectileEngageDelay>().Proj = p;
            Host.On(p);
            // At 0.4 s the projectile still cannot turn; by 0.6 s its turning speed of 5 is
            // restored.
            Host.Run(2, 0.2f);
            Assert.Equal(0f, p.TurningSpeed);
            Host.Run(1, 0.2f);
            Assert.Equal(5f, p.TurningSpeed);
        }

        [Fact]
        public void BallisticProjectileKillIfBelowSpeed_StopsAtOrBelowThreshold()
        {
            Host.Scene();
            BallisticProjectile p = Host.Make<BallisticProjectile>();
            p.Add<BallisticProjectileKillIfBelowSpeed>().Projectile = p;
            // 21 along z is kept, while 20 must zero the whole velocity, so speed 20 already
            // counts as too slow.
            p.m_velocity = new Vector3(0f, 0f, 21f);
            Host.On(p);
            Host.Run();
            Assert.Equal(21f, p.m_velocity.z);
            p.m_velocity.z = 20f;
            Host.Run();
            Assert.Equal(Vector3.zero, p.m_velocity);
        }
    }
}
