/*
 * Shows a dummy chambered round while the gun's magazine has a round and the open bolt is neither
 * Forward nor ForwardToMid, and hides it otherwise.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class OpenBoltFakeChamberDisplay : MonoBehaviour
    {
        public OpenBoltReceiver Gun;
        public OpenBoltReceiverBolt Bolt;
        public GameObject DisplayRound;

        void Update()
        {
            if (Gun.Magazine != null && Gun.Magazine.HasARound() && Bolt.CurPos != OpenBoltReceiverBolt.BoltPos.Forward && Bolt.CurPos != OpenBoltReceiverBolt.BoltPos.ForwardToMid)
            {
                DisplayRound.SetActive(true);
            }
            else
            {
                DisplayRound.SetActive(false);
            }
        }
    }
}
