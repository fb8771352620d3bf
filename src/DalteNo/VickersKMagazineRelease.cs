/*
 * Acts as a clickable magazine latch for an open-bolt gun. Each interaction toggles open mode and
 * plays Sound. Update poses the latch and catch from open mode and enables the magazine grab
 * trigger only while open. While open, a shot from Gun ejects its magazine through the scene's
 * ShotFiredEvent. That handler is added in Awake and removed in OnDestroy.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;

namespace DalteNo
{
    public class VickersKMagazineRelease : FVRInteractiveObject
    {
        void Update()
        {
            if (Gun.Magazine != null)
            {
                HasMag = true;
            }
            else
            {
                HasMag = false;
            }
            // HadMag is set at the end of the last Update, so this detects a magazine that has
            // just arrived and closes the latch on it.
            if (HasMag && !HadMag && isOpenMode) { isOpenMode = false; }
            MagGrabTrigger.SetActive(isOpenMode);
            Latch.localEulerAngles = new Vector3((isOpenMode ? LatchXOpen : 0f), 0, 0);
            Catch.localPosition = new Vector3(0, 0, (isOpenMode ? CatchZOpen : 0f));
            if (Gun.Magazine != null)
            {
                HadMag = true;
            }
            else
            {
                HadMag = false;
            }

        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            isOpenMode = !isOpenMode;
            this.Gun.PlayAudioAsHandling(this.Sound, base.transform.position);
        }

        public override void Awake()
        {
            base.Awake();
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired;
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }

        private void ShotFired(FVRFireArm firearm)
        {
            // The event is raised for shots from any firearm, so only this gun's shots with a
            // magazine in place eject.
            if (firearm == Gun && Gun.Magazine != null && isOpenMode)
            { 
                Gun.EjectMag(false);
                return;
            }
        }

		private bool isOpenMode = false;
        private bool HasMag = false;
        private bool HadMag = false;
		public OpenBoltReceiver Gun;
		public GameObject MagGrabTrigger;
		public Transform Latch;
		public Transform Catch;
        public AudioEvent Sound;
		public float LatchXOpen = -30f;
		public float CatchZOpen = -0.0075f;
	}
}
