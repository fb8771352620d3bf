/*
 * Adds a toggled safety to a SimpleLauncher: a left touchpad press or the BY button flips
 * IsSafetyOn, which rotates the Safety transform and turns the launcher's trigger on or off. The
 * Trigger transform follows the hand's trigger pull every frame the launcher is held.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class SimpleLauncherSafety : MonoBehaviour
    {
        public SimpleLauncher Launcher;
        public Transform Safety;
        public bool IsSafetyOn = true;
        public Vector2 SafetyOnSafetyOff;
        public Transform Trigger;
        public float Trigger_ForwardValue;
        public float Trigger_RearwardValue;
        public FVRPhysicalObject.InterpStyle TriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        public FVRPhysicalObject.Axis TriggerAxis;

        private void Update()
        {
            if (Launcher.m_hand != null)
            {
                FVRViveHand hand = Launcher.m_hand;
                if ((hand.IsInStreamlinedMode && hand.Input.BYButtonDown) || (!hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) <= 45f))
                {
                    // While the alt grip is held the toggle input ends the frame early, which also
                    // skips the trigger pose update for that frame.
                    if (Launcher.IsAltHeld)
                    {
                        return;
                    }
                    SwapFiremodes();
                }
                 
                // A trigger pull of 0.5 puts the trigger halfway between its forward and rearward
                // values.
                Launcher.SetAnimatedComponent(Trigger, Mathf.Lerp(Trigger_ForwardValue, Trigger_RearwardValue, hand.Input.TriggerFloat), TriggerInterpStyle, TriggerAxis);
            }
        }

        public void SwapFiremodes()
        {
            // Launcher.HasTrigger is only written here, so the starting value of IsSafetyOn
            // reaches the launcher only after the first toggle.
            IsSafetyOn = !IsSafetyOn;
            if (IsSafetyOn)
            {
                // SafetyOnSafetyOff.x is the on angle and .y the off angle, both about the local X
                // axis.
                Safety.localEulerAngles = new Vector3(SafetyOnSafetyOff.x, 0f, 0f);
                Launcher.HasTrigger = false;
            }
            else
            {
                Safety.localEulerAngles = new Vector3(SafetyOnSafetyOff.y, 0f, 0f);
                Launcher.HasTrigger = true;
            }
            Launcher.PlayAudioEvent(FirearmAudioEventType.SelectorSwitch, 1f);
        }
    }
}
