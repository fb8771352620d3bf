/*
 * Cycles an open-bolt gun through a list of custom fire modes. Each mode rewrites the gun's first
 * selector mode type and its super-burst count, and can also set its bolt speeds and spring
 * stiffness. Start applies the first entry and subscribes to the scene's shot event. Update
 * watches the holding hand for a left touchpad press or the AX button and advances to the next
 * entry. On each shot from this gun, a mode with BlastJumpOnFire pushes the player back along the
 * reverse of the muzzle direction.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo
{



    public class AdvancedFireSelector : MonoBehaviour
    {

        public OpenBoltReceiver Gun;

        public Text TextObject;

        public AdvancedFiremode[] Firemodes;

        /// <summary>
        /// This is the index of the active entry. Firemodes needs at least one entry, because Start
        /// reads index 0.
        /// </summary>
        private int CurrentFiremode = 0;

        private void Start()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += ShotFired;

            TextObject.text = Firemodes[0].DisplayText;

            Gun.SuperBurstAmount = Firemodes[0].SuperBurstAmount;

            // Only selector slot 0 is rewritten, so every entry acts through that single slot.
            Gun.FireSelector_Modes[0].ModeType = Firemodes[0].Firemode;
            if (Firemodes[0].ChangesBoltSpeed) { 
                Gun.Bolt.BoltSpeed_Forward = Firemodes[0].ForwardRearwardStiffness.x;
                Gun.Bolt.BoltSpeed_Rearward = Firemodes[0].ForwardRearwardStiffness.y;
                Gun.Bolt.BoltSpringStiffness = Firemodes[0].ForwardRearwardStiffness.z;
            }
        }

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == Gun) {
                if (Firemodes[CurrentFiremode].BlastJumpOnFire) { 
                    // The push goes against the muzzle's forward vector, throwing the player away
                    // from where the shot went.
                    GM.CurrentMovementManager.Blast(-Gun.GetMuzzle().transform.forward, Firemodes[CurrentFiremode].BlastJumpAmnt, true);
                }

            }
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= ShotFired;
        }

        private void Update()
        {
            FVRViveHand hand = Gun.m_hand;
            // Nothing happens while the gun is not held.
            if (hand == null)
            {
                return;
            }

            if (hand.IsInStreamlinedMode && hand.Input.AXButtonDown || !hand.IsInStreamlinedMode && hand.Input.TouchpadDown && hand.Input.TouchpadAxes.magnitude > 0.2f && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) <= 45f)
            {
                SwapFiremodes();
            }
        }

        public void SwapFiremodes()
        {
            CurrentFiremode++;
            // The index wraps to the start; with three modes it goes from 2 to 3 and back to 0.
            if (CurrentFiremode > Firemodes.Length - 1) {
                CurrentFiremode = 0;
            }

            Gun.PlayAudioEvent(FirearmAudioEventType.FireSelector);

            TextObject.text = Firemodes[CurrentFiremode].DisplayText;

            Gun.FireSelector_Modes[0].ModeType = Firemodes[CurrentFiremode].Firemode;
            Gun.SuperBurstAmount = Firemodes[CurrentFiremode].SuperBurstAmount;

            // Entries without ChangesBoltSpeed leave the bolt values from the previous mode in
            // place.
            if (Firemodes[CurrentFiremode].ChangesBoltSpeed)
            {
                Gun.Bolt.BoltSpeed_Forward = Firemodes[CurrentFiremode].ForwardRearwardStiffness.x;
                Gun.Bolt.BoltSpeed_Rearward = Firemodes[CurrentFiremode].ForwardRearwardStiffness.y;
                Gun.Bolt.BoltSpringStiffness = Firemodes[CurrentFiremode].ForwardRearwardStiffness.z;
            }
        }

        [System.Serializable]
        public class AdvancedFiremode
        {
            public OpenBoltReceiver.FireSelectorModeType Firemode;

            public string DisplayText;

            public int SuperBurstAmount = 7;

            //First Value is forward, second is rearward, third is spring stiffness
            public bool ChangesBoltSpeed = false;
            public Vector3 ForwardRearwardStiffness;

            public bool BlastJumpOnFire;
            public float BlastJumpAmnt = 0.25f;

        }
    }
}
