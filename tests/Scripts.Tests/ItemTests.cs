using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Alloy;
using DalteNo;
using FistVR;
using Sellelia;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Builds one outfit entry whose object and single bone both sit under the given
        /// component's object and are both set to on, so the test can read each outfit as a pair of
        /// flags.
        /// </summary>
        static PlayerBodyOutfitToggle.PlayerBodyOutfit Outfit(Component parent, bool on)
        {
            var o = new PlayerBodyOutfitToggle.PlayerBodyOutfit
            {
                Outfit = Host.Point(parent.transform).gameObject,
                DynamicBones = new[] { Host.Make<DynamicBone>(parent.transform) }
            };
            o.Outfit.SetActive(on);
            o.DynamicBones[0].gameObject.SetActive(on);
            return o;
        }

        [Fact]
        public void PlayerBodyOutfitToggle_CyclesOutfitsAndTheirBones()
        {
            FVRViveHand hand = Host.Scene();
            PlayerBodyOutfitToggle t = Host.Make<PlayerBodyOutfitToggle>();
            // Only the first of three outfits starts shown, so each interaction should move the
            // shown pair one entry along.
            t.Outfits = new[] { Outfit(t, true), Outfit(t, false), Outfit(t, false) };
            Host.On(t);
            // Flattens the state to six flags in entry order, outfit then bone for each entry.
            Func<bool[]> shown = () => t.Outfits.SelectMany(o => new[] { o.Outfit.activeSelf, o.DynamicBones[0].gameObject.activeSelf }).ToArray();
            t.SimpleInteraction(hand);
            Assert.Equal(new[] { false, false, true, true, false, false }, shown());
            // Two more steps go from the second entry to the third and then back to the first,
            // which shows that the cycle wraps around.
            t.SimpleInteraction(hand);
            t.SimpleInteraction(hand);
            Assert.Equal(new[] { true, true, false, false, false, false }, shown());
        }

        [Fact]
        public void DynamicBonePlaneCollider_PushesParticleBackOntoItsPlane()
        {
            Host.Scene();
            DynamicBonePlaneCollider c = Host.Make<DynamicBonePlaneCollider>();
            // A 90 degree yaw turns local Z into world +X. With the center at local (0, 0, 1), the
            // plane passes through x = 1 with its normal along +X.
            c.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            c.m_Direction = DynamicBoneColliderBase.Direction.Z;
            c.m_Center = new Vector3(0f, 0f, 1f);
            Host.On(c);
            Vector3 behind = new Vector3(0.5f, 3f, 3f), front = new Vector3(2f, 0f, 0f);
            // With the default bound, the point at x = 2 is on the free side and is left alone.
            // The point (0.5, 3, 3) is pushed along the normal onto x = 1, with y and z unchanged.
            Assert.False(c.Collide(ref front, 0.1f));
            Assert.True(c.Collide(ref behind, 0.1f));
            Assert.True(behind == new Vector3(1f, 3f, 3f) && front == new Vector3(2f, 0f, 0f));
            // Inside swaps the sides. The point moved by the last call is reset first; it then
            // stays put, and the point at x = 2 is moved back to (1, 0, 0).
            c.m_Bound = DynamicBoneColliderBase.Bound.Inside;
            behind = new Vector3(0.5f, 3f, 3f);
            Assert.False(c.Collide(ref behind, 0.1f));
            Assert.True(c.Collide(ref front, 0.1f));
            Assert.True(behind == new Vector3(0.5f, 3f, 3f) && front == new Vector3(1f, 0f, 0f));
        }

        [Fact]
        public void ChainsawMovementItem_GripInputBlastsPlayerWhileCutting()
        {
            FVRViveHand hand = Host.Scene();
            Chainsaw saw = Host.Make<Chainsaw>();
            saw.SawAudio = saw.Add<AudioSource>();
            // The playing clip starts equal to the hitting clip. The test later swaps it for one
            // frame to see the blasts stop.
            saw.AudClip_Hitting = saw.SawAudio.clip = new AudioClip();
            ChainsawMovementItem m = saw.Add<ChainsawMovementItem>();
            m.Saw = saw;
            m.Grip = Host.Grip<FVRAlternateGrip>(saw);
            m.Vector = Host.Point(saw.transform);
            // A 90 degree yaw on Vector points its forward along world +X, the direction every
            // blast should carry. JumpMagnitude gives the magnitude of 2.
            m.Vector.localEulerAngles = new Vector3(0f, 90f, 0f);
            m.JumpMagnitude = 2f;
            Host.On(saw);
            // Both hands hold AX in streamlined mode. The saw hand grabs and runs one frame before
            // the off hand takes the grip.
            hand.IsInStreamlinedMode = true;
            hand.Input.AXButtonPressed = true;
            Host.Grab(hand, saw);
            Host.Run();
            Host.Grab(hand.OtherHand, m.Grip);
            hand.OtherHand.IsInStreamlinedMode = true;
            hand.OtherHand.Input.AXButtonPressed = true;
            Host.Run(2);
            // After one frame with a different clip, the count is still the two blasts expected.
            saw.SawAudio.clip = new AudioClip();
            Host.Run();
            var blasts = GM.CurrentMovementManager.Blasts;
            Assert.Equal(2, blasts.Count);
            Assert.All(blasts, b => Assert.True(b.Direction == Vector3.right && b.Magnitude == 2f));
            saw.SawAudio.clip = saw.AudClip_Hitting;
            // Back on the hitting clip with the off hand out of streamlined mode. This frame and
            // the next, with the touchpad pressed downward, add one blast between them.
            hand.OtherHand.IsInStreamlinedMode = false;
            Host.Run();
            hand.OtherHand.Input.TouchpadPressed = true;
            hand.OtherHand.Input.TouchpadAxes = Vector2.down;
            Host.Run();
            Assert.Equal(3, blasts.Count);
        }

        [Fact]
        public void ChainsawAnimator_SetsSpeedFromSawState()
        {
            Host.Scene();
            Chainsaw saw = Host.Make<Chainsaw>();
            ChainsawAnimator a = saw.Add<ChainsawAnimator>();
            a.Saw = saw;
            a.Anim = saw.Add<Animator>();
            Host.On(saw);
            Func<bool, float, float> speed = (on, intensity) =>
            {
                saw.m_isRunning = on;
                saw.m_sawingIntesity = intensity;
                Host.Run();
                return a.Anim.speed;
            };
            // Expected speeds: a stopped saw gives 0, running at intensity 0.05 gives 0.2, and
            // running at 0.5 gives 1. With IsDebug on, SpeedMod 3 sets the speed even with the saw
            // off.
            Assert.Equal(0f, speed(false, 0.5f));
            Assert.Equal(0.2f, speed(true, 0.05f));
            Assert.Equal(1f, speed(true, 0.5f));
            a.IsDebug = true;
            a.SpeedMod = 3f;
            Assert.Equal(3f, speed(false, 0f));
        }

        [Fact]
        public void ChainsawLodgeIntoEnemies_SetsLodgeRequirementForOffIdleOrRevving()
        {
            FVRViveHand hand = Host.Scene();
            Chainsaw saw = Host.Make<Chainsaw>();
            ChainsawLodgeIntoEnemies l = saw.Add<ChainsawLodgeIntoEnemies>();
            l.Saw = saw;
            // The three components are the requirements for off, idle and revving, so each
            // assertion shows which state the saw was judged to be in.
            l.LodgeReqOffIdleRev = new Vector3(1f, 2f, 3f);
            Host.On(saw);
            // A full trigger on a saw that is not held still reads off (1), and idle (2) once
            // running. Only when held does it read revving (3); a 0.05 trigger falls back to idle.
            hand.Input.TriggerFloat = 1f;
            Host.Run();
            Assert.Equal(1f, saw.MP.LodgeVelocityRequirement);
            saw.m_isRunning = true;
            Host.Run();
            Assert.Equal(2f, saw.MP.LodgeVelocityRequirement);
            Host.Grab(hand, saw);
            Host.Run();
            Assert.Equal(3f, saw.MP.LodgeVelocityRequirement);
            hand.Input.TriggerFloat = 0.05f;
            Host.Run();
            Assert.Equal(2f, saw.MP.LodgeVelocityRequirement);
        }

        [Fact]
        public void CannonScrew_StartsAtItsHeightAndTwistTurnsItWithinRange()
        {
            FVRViveHand hand = Host.Scene();
            GameObject cannon = new GameObject("Cannon");
            // The parent stays inactive until every field is set, so the screw wakes with its full
            // setup.
            cannon.SetActive(false);
            CannonScrew s = Host.Make<CannonScrew>(cannon.transform);
            // The screw sits a quarter of the way from BottomPoint (y 0) to TopPoint (y 1). With
            // ScrewMinMaxRot 0 to 90, it should start at 22.5 degrees.
            s.transform.localPosition = new Vector3(0f, 0.25f, 0f);
            s.BottomPoint = Host.Point(cannon.transform);
            s.TopPoint = Host.Point(cannon.transform);
            s.TopPoint.localPosition = Vector3.up;
            s.ScrewMinMaxRot = new Vector2(0f, 90f);
            s.MinMaxAngles = new Vector2(0f, 20f);
            s.IsXAxisRot = true;
            s.ObjectToRotate = Host.Point(cannon.transform);
            cannon.SetActive(true);
            // The hand's right vector at grab time is the zero from which later twists are
            // measured.
            hand.Input.FilteredRight = Vector3.right;
            Host.Grab(hand, s);
            // Each row is twist, screw angle, height. A 10 degree twist gives 22.5 + 10 = 32.5
            // degrees and height 32.5 / 90 = 0.3611. A 100 degree twist would reach 122.5 but is
            // held at 90, the top. ObjectToRotate follows on X, scaled as rot * 20 / 90.
            foreach ((float twist, float rot, float height) in new[] { (0f, 22.5f, 0.25f), (10f, 32.5f, 0.3611f), (100f, 90f, 1f) })
            {
                hand.Input.FilteredRight = Quaternion.Euler(0f, twist, 0f) * Vector3.right;
                Host.Run();
                Assert.Equal(rot, s.transform.localEulerAngles.y, 2);
                Assert.Equal(height, s.transform.localPosition.y, 3);
                Assert.Equal(rot * 20f / 90f, s.ObjectToRotate.localEulerAngles.x, 2);
            }
        }

        [Fact]
        public void CannonScrewHorizontal_TwistTurnsWheelAndTraversesWithinLimits()
        {
            FVRViveHand hand = Host.Scene();
            CannonScrewHorizontal w = Host.Make<CannonScrewHorizontal>();
            w.ObjectToRotate = new GameObject("Cannon").transform;
            w.ClampTraverse = true;
            w.TraverseLimits = new Vector2(-45f, 10f);
            Host.On(w);
            hand.Input.FilteredRight = Vector3.up;
            Host.Grab(hand, w);
            // A 10 degree twist turns the wheel 10 degrees and the cannon 5. At 50 the test
            // expects the wheel at 25 and the yaw stopped at the upper TraverseLimits value of 10.
            foreach ((float twist, float wheel, float yaw) in new[] { (10f, 10f, 5f), (50f, 25f, 10f) })
            {
                hand.Input.FilteredRight = Quaternion.Euler(twist, 0f, 0f) * Vector3.up;
                Host.Run();
                Assert.Equal(wheel, w.transform.localEulerAngles.x, 2);
                Assert.Equal(yaw, w.ObjectToRotate.localEulerAngles.y, 2);
            }
        }

        /// <summary>
        /// Makes an inactive cannonball flagged as moving and as turning off its renderers, and
        /// adds the script under test to the same object.
        /// </summary>
        static T Ball<T>(out CannonBall ball) where T : Component
        {
            ball = Host.Make<CannonBall>();
            ball.m_isMoving = ball.TurnsOffRends = true;
            return ball.Add<T>();
        }

        [Fact]
        public void CannonballParticles_StopsTrailWhenBallStops()
        {
            Host.Scene();
            CannonballParticles p = Ball<CannonballParticles>(out CannonBall ball);
            p.Cannonball = ball;
            p.PFX = ball.Add<ParticleSystem>();
            Host.On(ball);
            p.PFX.Play();
            // The trail keeps playing while the ball moves and should stop one frame after
            // m_isMoving is cleared.
            Host.Run();
            Assert.True(p.PFX.isPlaying);
            ball.m_isMoving = false;
            Host.Run();
            Assert.False(p.PFX.isPlaying);
        }

        [Fact]
        public void CannonballSecondaryRenderer_HidesOnceBallHidesItsOwn()
        {
            Host.Scene();
            CannonballSecondaryRenderer r = Ball<CannonballSecondaryRenderer>(out CannonBall ball);
            r.Cannonball = ball;
            r.Rend = ball.Add<MeshRenderer>();
            Host.On(ball);
            // Two frames leave the extra renderer enabled. Once hasTurnedOffRends is set, it
            // should be disabled on the next frame.
            Host.Run(2);
            Assert.True(r.Rend.enabled);
            ball.hasTurnedOffRends = true;
            Host.Run();
            Assert.False(r.Rend.enabled);
        }

        [Fact]
        public void PilotLight_JittersFlameScale()
        {
            Host.Scene();
            PilotLight l = Host.On(Host.Make<PilotLight>());
            // The scales of two frames differ, yet each lies 0.05 from Vector3.one, checked to
            // four places.
            Host.Run();
            Vector3 first = l.transform.localScale;
            Host.Run();
            Assert.NotEqual(first, l.transform.localScale);
            Assert.Equal(0.05f, (first - Vector3.one).magnitude, 4);
            Assert.Equal(0.05f, (l.transform.localScale - Vector3.one).magnitude, 4);
        }

        [Fact]
        public void TrailFade_SetsTrailAlphaFromCurve()
        {
            Host.Scene();
            TrailRenderer trail = Host.Make<TrailRenderer>();
            // The curve runs from 1 at time 0 to 0 at time 1. Frames of 0.5 seconds should give
            // white at alpha 0.5, then alpha 0, at both ends of the gradient.
            trail.Add<TrailFade>().FadeCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            Host.On(trail);
            foreach (float alpha in new[] { 0.5f, 0f })
            {
                Host.Run(1, 0.5f);
                Assert.Equal(new Color(1f, 1f, 1f, alpha), trail.colorGradient.Evaluate(0f));
                Assert.Equal(new Color(1f, 1f, 1f, alpha), trail.colorGradient.Evaluate(1f));
            }
            // Disabling and enabling again restarts the fade, so the next half second gives alpha
            // 0.5 once more.
            trail.gameObject.SetActive(false);
            Host.On(trail);
            Host.Run(1, 0.5f);
            Assert.Equal(0.5f, trail.colorGradient.Evaluate(0f).a);
        }

        [Fact]
        public void MeleeParamCopier_MigrateCopiesEveryMeleeParam()
        {
            Host.Scene();
            MeleeParamCopier c = Host.Make<MeleeParamCopier>();
            c.Base = Host.Make<FVRPhysicalObject>();
            c.Target = Host.Make<FVRPhysicalObject>();
            // Every public MeleeParams field except IsMeleeWeapon gets a value tied to its index
            // i, counting from 1. Bools get true, floats i, Vector3 (i, 0, 0), LayerMask i, arrays
            // length i, and any other type a new Transform.
            FieldInfo[] fields = typeof(MeleeParams).GetFields().Where(f => f.Name != nameof(MeleeParams.IsMeleeWeapon)).ToArray();
            for (int i = 1; i <= fields.Length; i++)
            {
                Type t = fields[i - 1].FieldType;
                fields[i - 1].SetValue(c.Base.MP, t == typeof(bool) ? true : t == typeof(float) ? (object)(float)i
                    : t == typeof(Vector3) ? new Vector3(i, 0f, 0f) : t == typeof(LayerMask) ? (LayerMask)i
                    : t.IsArray ? Array.CreateInstance(t.GetElementType(), i) : (object)new GameObject().transform);
            }
            // Equals compares arrays and transforms by reference, so the check passes only if
            // Migrate hands over the same instances. Each failure is labelled with its field name.
            c.Migrate();
            Assert.All(fields, f => Assert.True(Equals(f.GetValue(c.Base.MP), f.GetValue(c.Target.MP)), f.Name));
        }

        [Fact]
        public void EnumExtension_HasFlagNeedsEveryBitOfFlag()
        {
            // FileAccess Read is 1, Write 2 and ReadWrite 3. ReadWrite holds Read's bit, but Read
            // lacks the Write bit in ReadWrite. A zero flag asks for no bits, so it passes for any
            // value.
            Assert.True(EnumExtension.HasFlag(FileAccess.ReadWrite, FileAccess.Read));
            Assert.False(EnumExtension.HasFlag(FileAccess.Read, FileAccess.ReadWrite));
            Assert.True(EnumExtension.HasFlag(FileAccess.Write, (FileAccess)0));
        }
    }
}
