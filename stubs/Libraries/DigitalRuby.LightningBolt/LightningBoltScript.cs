// Replacement for the DigitalRuby.LightningBolt library's LightningBoltScript: only the members this
// mod calls. The bolt is drawn by a renderer, so Trigger only counts the bolts.
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public int TriggerCount;

        public void Trigger()
        {
            TriggerCount++;
        }
    }
}
