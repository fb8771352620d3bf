using UnityEngine;
using FistVR;

namespace DalteNo
{
    // For use with FirearmSpinnyBarrels.cs
    public class FirearmSpinUp : MonoBehaviour
    {
        public OpenBoltReceiver Gun; //This is where you need to put an open-bolt weapon into
        private float curTriggerHeldTime; //checks how long trigger has been held for
        public FirearmSpinnyBarrels Component; //only if it needs it
        public float SpinUpTime = 0.6f; //Choose your spin up time lmao
        public float StartingBoltSpeedMod = 0.25f; // What percent of the standard bolt speed will it use to push forward?

        //Save the default settings of said open-bolt weapon
        private float OGBoltForwardSpeed;
        private float OGBoltRearwardSpeed;
        private float OGSpinSpeed;
        private bool hasBarrels = false;

        /// <summary>
        /// Original speeds are captured once here, and spin-up scales from them. Any bolt speed set
        /// elsewhere later gets overwritten while the gun is held.
        /// </summary>
        private void Start()
        {
            if (Component != null) //Check if we actually put the Spin Barrels component in
            {
                hasBarrels = true;
                OGSpinSpeed = Component.SpinRate;
            }
            OGBoltForwardSpeed = Gun.Bolt.BoltSpeed_Forward;
            OGBoltRearwardSpeed = Gun.Bolt.BoltSpeed_Rearward;
        }

        // Update is called once per frame
        void Update()
        {
            // Check if we're holding it (so that barrels and bolt don't rotate everyone's speed while the gun sits in YOLO or they're on the floor)
            if (Gun.m_hand != null) //<--This is how we check lmao
            {
                //Increase how long you've been holding the trigger for
                if (Gun.m_triggerFloat >= Gun.TriggerFiringThreshold)
                {
                    // Held time rises while the trigger is pulled and drains at the same rate on
                    // release, clamped to 0..SpinUpTime.
                    curTriggerHeldTime += Time.deltaTime;
                    if (curTriggerHeldTime > SpinUpTime)
                    {
                        curTriggerHeldTime = SpinUpTime;
                    }
                }

                //Similarly, reset the timer if you're not holding the trigger
                if (Gun.m_triggerFloat < Gun.TriggerFiringThreshold)
                {
                    curTriggerHeldTime -= Time.deltaTime;
                    if(curTriggerHeldTime < 0f)
                    {
                        curTriggerHeldTime = 0f;
                    }
                }

                //This is the part that takes your held time and converts it into a multiplier for this loading cycle
                float lerpTimeMod = Mathf.InverseLerp(0f, SpinUpTime, curTriggerHeldTime);
                // Example: StartingBoltSpeedMod 0.25, SpinUpTime 0.6, held 0.3s gives 0.5, so the
                // bolt runs at 0.625 of its original speeds.
                float perHeldStrengthMod = Mathf.Lerp(StartingBoltSpeedMod, 1, lerpTimeMod);

                //Just set the firearm's values to the current spin-up-factored value
                Gun.Bolt.BoltSpeed_Forward = OGBoltForwardSpeed * perHeldStrengthMod;
                Gun.Bolt.BoltSpeed_Rearward = OGBoltRearwardSpeed * perHeldStrengthMod;
                
                if (hasBarrels == true) //check that we've got barrels and react accordingly
                {
                    // A released trigger puts SpinRate straight back to full, so only the bolt
                    // keeps the wind-down.
                    Component.SpinRate = perHeldStrengthMod * OGSpinSpeed;
                    if (Gun.m_triggerFloat < Gun.TriggerFiringThreshold) //reset if we've let go of the trigger (not reset the min because not only are barrels lighter than a bolt, but the replacement bolts(?) will be heavier/better balanced for load capacity)
                    {
                        Component.SpinRate = OGSpinSpeed;
                    }
                }
            }
        }
    }
}
