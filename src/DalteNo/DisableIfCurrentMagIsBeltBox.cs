using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class DisableIfCurrentMagIsBeltBox : MonoBehaviour {
        public FVRFireArm Firearm;

        public GameObject GameObjectToDisable;
        /// <summary>
        /// This runs every frame, so the object is re-enabled each frame.
        /// </summary>
        private void Update() {
            GameObjectToDisable.SetActive(true);
        }
    }
}
