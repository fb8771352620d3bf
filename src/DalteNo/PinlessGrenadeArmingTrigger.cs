/*
 * A separate grabbable part that, on simple interaction, either arms its grenade or cycles its
 * fuse time, depending on IsFuseChangeTrigger.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class PinlessGrenadeArmingTrigger : FVRInteractiveObject
    {
        public PinlessGrenade Grenade;

        public bool IsFuseChangeTrigger = false;

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            // An armed grenade ignores the trigger, so the fuse time cannot be changed
            // mid-countdown.
            if (!Grenade.m_isArmed)
            {
                if(IsFuseChangeTrigger == false)
                {
                    Grenade.ActivateFuse();
                }
                else
                {
                    this.Grenade.UpdateFuseTime();
                }
            }
        }
    }
}
