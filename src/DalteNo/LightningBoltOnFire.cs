/*
 * Subscribes to the scene-wide shot-fired event on Awake and unsubscribes on destroy. The
 * lightning bolt is triggered only for shots from the assigned firearm.
 */
using UnityEngine;
using DigitalRuby.LightningBolt;
using FistVR;

namespace DalteNo
{
    public class LightningBoltOnFire : MonoBehaviour
    {
        public FVRFireArm FireArm;
        public LightningBoltScript LightningBolt;

        public void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += ShotFired;
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= ShotFired;
        }

        private void ShotFired(FVRFireArm firearm)
        {
            if (firearm == FireArm)
            {
                LightningBolt.Trigger();
            }
        }
    }
}
