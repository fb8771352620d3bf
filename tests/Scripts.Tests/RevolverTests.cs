/*
 * Tests the revolver, single action revolver and revolving shotgun add-on scripts on the Host
 * scene. Chamber contents are written and read as short strings through the Chambers and State
 * helpers, so each assertion compares the whole cylinder at once, such as "L--" after a pull.
 * Revolvers are built with the cylinder arm unlocked and inactive, then switched on with Host.On
 * before frames run. Hand input is driven by setting HandInput fields and stepping Host.Run or
 * Host.Tap, and the tests check the ordered audio event and call logs the guns record.
 */
using System.Linq;
using DalteNo;
using FistVR;
using UnityEngine;
using Xunit;
using A = FistVR.FirearmAudioEventType;

namespace Scripts.Tests
{
    public class RevolverTests
    {
        // Chambers on the gun from a pattern: L live, S spent, - empty.
        static FVRFireArmChamber[] Chambers(FVRFireArm gun, string pattern) => pattern.Select(p =>
        {
            // Only '-' makes an empty chamber; 'S' loads it and then marks it spent.
            FVRFireArmChamber c = Host.Chamber(gun, p != '-');
            c.IsSpent = p == 'S';
            return c;
        }).ToArray();

        /// <summary>
        /// Reverses the pattern encoding: full and spent gives 'S', full and unspent gives 'L', and
        /// empty gives '-', so a string such as "LS" round-trips.
        /// </summary>
        static string State(FVRFireArmChamber[] chambers) =>
            new string(chambers.Select(c => c.IsFull ? c.IsSpent ? 'S' : 'L' : '-').ToArray());

        // A revolver with its cylinder swung out, still inactive.
        static Revolver Revolver(string chambers)
        {
            Revolver gun = Host.Make<Revolver>();
            gun.Chambers = Chambers(gun, chambers);
            gun.Cylinder = Host.Make<RevolverCylinder>(gun.transform);
            gun.CylinderArm = Host.Point(gun.transform);
            gun.isCylinderArmLocked = false;
            return gun;
        }

        static RevolverPullableEjector Ejector(FVRFireArm gun)
        {
            RevolverPullableEjector e = Host.Make<RevolverPullableEjector>(gun.transform);
            // The rear point sits 0.1 behind the forward point, the full travel of a pull.
            e.ForwardPoint = Host.Point(gun.transform);
            e.RearwardPoint = Host.Point(gun.transform, -0.1f);
            return e;
        }

        // The hand drags the ejector to its rear, holds it a frame, lets go.
        static void PullBack(FVRViveHand hand, RevolverPullableEjector e)
        {
            Host.Grab(hand, e);
            // Moves the hand well past the rear point, one unit back along z.
            hand.Input.Pos = new Vector3(0f, 0f, -1f);
            Host.Run(2);
            e.EndInteraction(hand);
        }

        [Fact]
        public void RevolverMainHandTriggerEjector_EjectsAtMostOnceASecond()
        {
            FVRViveHand hand = Host.Scene();
            Revolver gun = Revolver("LS");
            gun.Add<RevolverMainHandTriggerEjector>().Gun = gun;
            Host.On(gun);
            Host.Grab(hand, gun);
            // A 0.9 trigger pull stays held through every frame that follows.
            hand.Input.TriggerFloat = 0.9f;
            for (int i = 0; i < 2; i++)
            {
                // After 45 frames nothing has gone yet (the second pass sees the single reloaded
                // round), but by frame 55 both chambers are cleared, live round included. The
                // cycle runs twice to show the limit repeats.
                Host.Run(45);
                Assert.Equal(i == 0 ? "LS" : "L-", State(gun.Chambers));
                Host.Run(10);
                Assert.Equal("--", State(gun.Chambers));
                // Reloads only the first chamber for the next pass.
                gun.Chambers[0].Autochamber(FireArmRoundClass.Default);
            }
            // With the arm locked, 60 frames of held trigger must eject nothing.
            gun.isCylinderArmLocked = true;
            Host.Run(60);
            Assert.Equal("L-", State(gun.Chambers));
        }

        [Fact]
        public void RevolverPullableEjector_EjectsSpentAndSpringsBack()
        {
            FVRViveHand hand = Host.Scene();
            Revolver gun = Revolver("LS-");
            gun.isCylinderArmLocked = true;
            RevolverPullableEjector e = Ejector(gun);
            e.Revolver = gun;
            e.EjectsOnlyFiredCasings = true;
            Host.On(gun);
            // The ejector can only be grabbed while the cylinder arm is unlocked.
            Assert.False(e.IsInteractable());
            gun.isCylinderArmLocked = false;
            Assert.True(e.IsInteractable());
            PullBack(hand, e);
            // EjectsOnlyFiredCasings leaves the live round and removes only the spent one.
            Assert.Equal("L--", State(gun.Chambers));
            Assert.Equal(new[] { A.RevolverOut, A.Eject }, gun.AudioEvents);
            Host.Run(2);
            // Two frames after release the ejector sits at -0.06, on its way from the rear point
            // at -0.1 back toward the front.
            Assert.Equal(-0.06f, e.transform.localPosition.z, 4);
            Host.Run(5);
            // When it reaches the front, a RevolverEjector sound is logged last.
            Assert.Equal(A.RevolverEjector, gun.AudioEvents.Last());
        }

        [Fact]
        public void RevolverPullableEjector_EmptiesFixedCylinderAndSAPrevChamber()
        {
            FVRViveHand hand = Host.Scene();
            RevolverFixedCylinder galand = Host.Make<RevolverFixedCylinder>();
            galand.Chambers = Chambers(galand, "LS");
            RevolverPullableEjector ge = Ejector(galand);
            ge.Galand = galand;
            SingleActionRevolver sa = Host.Make<SingleActionRevolver>();
            RevolverPullableEjector e = Ejector(sa);
            e.SARevolver = sa;
            Host.On(galand);
            Host.On(sa);
            PullBack(hand, ge);
            // Without EjectsOnlyFiredCasings, the fixed cylinder is emptied of both rounds.
            Assert.Equal("--", State(galand.Chambers));
            Assert.Equal(new[] { A.RevolverOut, A.Eject }, galand.AudioEvents);
            // The single action ejector works only with the gate toggled open. It asks the gun to
            // eject its previous chamber with one call and plays one RevolverOut sound, with no
            // Eject sound.
            sa.m_isStateToggled = true;
            Assert.True(e.IsInteractable());
            PullBack(hand, e);
            Assert.Equal("EjectPrevCylinder", sa.Calls.Single());
            Assert.Equal(A.RevolverOut, sa.AudioEvents.Single());
        }

        [Fact]
        public void RevolverSlapCylinderToClose_FastSlapShutsArm()
        {
            FVRViveHand hand = Host.Scene();
            Revolver gun = Revolver("");
            RevolverSlapCylinderToClose s = gun.Add<RevolverSlapCylinderToClose>();
            s.Gun = gun;
            s.SlapPoint = Host.Point(gun.transform, 0.2f);
            s.SlapDistance = 0.1f;
            gun.CylinderArmRot = 90f;
            Host.On(gun);
            Host.Grab(hand, gun);
            HandInput other = hand.OtherHand.Input;
            // The free hand is put on the slap point, within SlapDistance 0.1.
            other.Pos = s.SlapPoint.position;
            // Feeds a backward swipe, a slow forward one and a fast forward one. After these three
            // frames the arm rotation is down from 90 to 75.6.
            foreach (Vector3 v in new[] { -Vector3.forward * 3f, Vector3.forward, Vector3.forward * 3f })
            {
                other.VelLinearWorld = v;
                Host.Run();
            }
            Assert.Equal(75.6f, gun.CylinderArmRot, 3);
            other.VelLinearWorld = Vector3.zero;
            // With the hand still, ten frames carry the arm all the way shut to zero rotation.
            Host.Run(10);
            Assert.Equal(Vector3.zero, gun.CylinderArm.localEulerAngles);
        }

        [Fact]
        public void RevolverSpinToReload_SpinLoadsEmptyChambers()
        {
            FVRViveHand hand = Host.Scene();
            Revolver gun = Revolver("-L--");
            RevolverSpinToReload r = gun.Add<RevolverSpinToReload>();
            r.Gun = gun;
            r.Chambers = gun.Chambers;
            r.DegreesPerLoad = 60f;
            Host.On(gun);
            Host.Grab(hand, gun);
            gun.m_isSpinning = true;
            // Spinning to -130 with 60 degrees per load fills two chambers, as many whole
            // 60-degree steps as fit, each with one Tension sound. Empty chambers 0 and 2 are
            // filled, and the loaded chamber 1 is skipped.
            gun.xSpinRot = -130f;
            Host.Run(3);
            Assert.Equal("LLL-", State(gun.Chambers));
            Assert.Equal(2, gun.AudioEvents.Count(a => a == A.Tension));
            gun.m_isSpinning = false;
            Host.Run();
            // A new spin in streamlined mode must load nothing.
            gun.m_isSpinning = hand.IsInStreamlinedMode = true;
            Host.Run();
            Assert.Equal("LLL-", State(gun.Chambers));
            hand.IsInStreamlinedMode = false;
            // Leaving streamlined mode while still spinning loads the last empty chamber.
            Host.Run();
            Assert.Equal("LLLL", State(gun.Chambers));
        }

        [Fact]
        public void RevolverTopBreakEjectOnlyFired_EjectsSpentOncePerOpening()
        {
            Host.Scene();
            Revolver gun = Revolver("LSS-");
            gun.IsCylinderArmZ = true;
            gun.CylinderRotRange = new Vector2(0f, 40f);
            gun.Add<RevolverTopBreakEjectOnlyFired>().Gun = gun;
            Host.On(gun);
            // -30 on the z axis is not far enough open to eject.
            gun.CylinderArm.localEulerAngles = new Vector3(0f, 0f, -30f);
            Host.Run();
            Assert.Equal("LSS-", State(gun.Chambers));
            // At -35 both spent shells are dropped and the live round is kept. The gun's
            // ejected-since-opening flag is set and one Eject sound plays.
            gun.CylinderArm.localEulerAngles = new Vector3(0f, 0f, -35f);
            Host.Run();
            Assert.Equal("L---", State(gun.Chambers));
            Assert.True(gun.m_hasEjectedSinceOpening);
            Assert.Equal(A.Eject, gun.AudioEvents.Single());
        }

        [Fact]
        public void RevolvingShotgunDisplayIfCylinderLoaded_ShowsDisplayWhileLoaded()
        {
            Host.Scene();
            RevolvingShotgun gun = Host.Make<RevolvingShotgun>();
            RevolvingShotgunDisplayIfCylinderLoaded d = gun.Add<RevolvingShotgunDisplayIfCylinderLoaded>();
            d.Weapon = gun;
            d.Display = Host.Point(gun.transform).gameObject;
            Host.On(gun);
            // An unloaded cylinder keeps the display hidden.
            Host.Run();
            Assert.False(d.Display.activeSelf);
            gun.CylinderLoaded = true;
            Host.Run();
            Assert.True(d.Display.activeSelf);
        }

        [Fact]
        public void RevolvingShotgunHammer_FollowsTriggerUntilCycled()
        {
            FVRViveHand hand = Host.Scene();
            RevolvingShotgun gun = Host.Make<RevolvingShotgun>();
            gun.TriggerResetThreshold = 0.1f;
            gun.TriggerFiringThreshold = 0.7f;
            RevolvingShotgunHammer h = gun.Add<RevolvingShotgunHammer>();
            h.Weapon = gun;
            h.Hammer = Host.Point(gun.transform);
            h.HammerRots = new Vector2(0f, 40f);
            Host.On(gun);
            Host.Grab(hand, gun);
            // 0.4 lies halfway between reset 0.1 and firing 0.7, and the hammer reads 20, half of
            // its 0 to 40 range.
            hand.Input.TriggerFloat = 0.4f;
            Host.Run();
            Assert.Equal(20f, h.Hammer.localEulerAngles.x, 3);
            // Once the trigger has cycled, the hammer returns to its rest angle whatever the
            // trigger position.
            gun.m_hasTriggerCycled = true;
            Host.Run();
            Assert.Equal(0f, h.Hammer.localEulerAngles.x, 3);
        }

        [Fact]
        public void SingleActionRevolverAdvancedForegrip_EjectsAndAdvances()
        {
            FVRViveHand hand = Host.Scene();
            SingleActionRevolver gun = Host.Make<SingleActionRevolver>();
            var grip = Host.Grip<SingleActionRevolverAdvancedForegrip>(gun);
            grip.Gun = gun;
            Host.On(gun);
            Host.Grab(hand, grip);
            // With the gate shut, a trigger tap calls nothing.
            Host.Tap(hand, new HandInput { TriggerDown = true });
            Assert.Empty(gun.Calls);
            gun.m_isStateToggled = true;
            // With the gate open, five taps follow: trigger, a rearward flick, an upward flick
            // with the gun pitched 90 degrees, touchpad right and, in streamlined mode, the AX
            // button. Together they must log exactly two ejects and then two advances.
            Host.Tap(hand, new HandInput { TriggerDown = true });
            Host.Tap(hand, new HandInput { VelLinearWorld = -Vector3.forward * 3f });
            gun.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Host.Tap(hand, new HandInput { VelLinearWorld = Vector3.up * 3f });
            Host.Tap(hand, new HandInput { TouchpadDown = true, TouchpadAxes = Vector2.right });
            hand.IsInStreamlinedMode = true;
            Host.Tap(hand, new HandInput { AXButtonDown = true });
            Assert.Equal(new[] { "EjectPrevCylinder", "EjectPrevCylinder", "AdvanceCylinder", "AdvanceCylinder" }, gun.Calls);
        }

        [Fact]
        public void SingleActionRevolverSmoothCylinder_EasesWhileOpenSnapsWhenShut()
        {
            Host.Scene();
            SingleActionRevolver gun = Host.Make<SingleActionRevolver>();
            gun.Cylinder = Host.Make<SingleActionRevolverCylinder>(gun.transform);
            SingleActionRevolverSmoothCylinder s = gun.Add<SingleActionRevolverSmoothCylinder>();
            s.Revolver = gun;
            s.ProxyCylinder = Host.Point(gun.transform);
            Host.On(gun);
            gun.m_isStateToggled = true;
            // One 0.1 s frame moves the proxy from 0 to 36 of the cylinder's 60 degrees.
            gun.Cylinder.transform.localEulerAngles = new Vector3(0f, 0f, 60f);
            Host.Run(1, 0.1f);
            Assert.Equal(36f, s.ProxyCylinder.localEulerAngles.z, 3);
            // Closing the gate makes the proxy jump straight to the cylinder's angle.
            gun.m_isStateToggled = false;
            Host.Run();
            Assert.Equal(60f, s.ProxyCylinder.localEulerAngles.z, 3);
        }
    }
}
