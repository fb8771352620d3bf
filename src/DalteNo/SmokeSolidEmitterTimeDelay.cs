/*
 * Engages every SmokeSolidEmitter in Emitters once TimeDelay seconds have passed since Start.
 */
using FistVR;
using UnityEngine;

namespace DalteNo
{
    public class SmokeSolidEmitterTimeDelay : MonoBehaviour
    {
        public SmokeSolidEmitter[] Emitters;
        private float RemainingDelay;
        public float TimeDelay = 1f;
        private void Start()
        {
            RemainingDelay = TimeDelay;
        }

        private void Update()
        {
            // The countdown keeps running after expiry and emitters are checked each frame, so any
            // that become disengaged are set again.
            RemainingDelay -= Time.deltaTime;
            if(RemainingDelay <= 0f)
            {
                foreach(SmokeSolidEmitter SSE in Emitters)
                {
                    if(!SSE.Engaged)
                    {
                        SSE.Engaged = true;
                    }
                }
            }
        }
    }
}
