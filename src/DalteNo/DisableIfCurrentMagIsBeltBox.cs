using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class DisableIfCurrentMagIsBeltBox : MonoBehaviour {
        public FVRFireArm Firearm;

        public GameObject GameObjectToDisable;
        /// <summary>
        /// Hides the object while the gun's magazine is a belt box, and shows it otherwise.
        /// </summary>
        private void Update() {
            GameObjectToDisable.SetActive(Firearm.Magazine == null || !Firearm.Magazine.IsBeltBox);
        }
    }
}
