/*
 * Sets the linked bomb's IsArmed on simple interaction; the bomb's Update then starts the
 * countdown once.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class PortableHellbombArmingTrigger : FVRInteractiveObject
    {
        public PortableHellbomb Hellbomb;

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            this.Hellbomb.IsArmed = true;
        }
    }
}
