/*
 * Adds an overheat limit to a minigun. Time with the trigger engaged accumulates and drives both
 * the barrel glow and a looping sound's volume. At MaxFireTime the box is emptied until a forced
 * cooldown finishes. Update waits until the gun holds a MinigunBox, caches it, and then updates
 * TimeSpentFiring; DepleteAmmo and RefillAmmo act on that cached box.
 */
using OpenScripts2;
using FistVR;
using UnityEngine;
using UnityEngine.UI;

namespace DalteNo {
    public class MinigunOverheat : MonoBehaviour
    {
        public Minigun Minigun;
        public float MaxFireTime = 6f;
        public float CooldownTime = 2.5f;
        public Renderer BarrelRend;
        MinigunBox Box;
        private Material barrelMat;
        public float TimeSpentFiring = 0f;
        bool IsOverheated = false;
        public AudioSource OverheatingSounds;
        public AudioEvent OverheatedClip;
        public float MaxVolume = 0.6f;

        void Start()
        {
            barrelMat = BarrelRend.material;
            OverheatingSounds.Play();
            OverheatingSounds.volume = 0f;
        }

        // Update is called once per frame
        void Update()
        {
            if (Box == null)
            {
                Box = Minigun.Magazine as MinigunBox;
                if (Box == null)
                    return;
            }
            // Glow and volume use the counter as it stood before this frame's heating or cooling.
            float lerp = TimeSpentFiring / MaxFireTime;
            lerp = Mathf.Clamp01(lerp);
            barrelMat.SetFloat("_EmissionWeight", lerp * lerp);
            OverheatingSounds.volume = lerp * MaxVolume;


            if (Minigun.m_isTriggerEngaged && !IsOverheated)
            {
                TimeSpentFiring += Time.deltaTime;
            }
            else if (!Minigun.m_isTriggerEngaged && !IsOverheated)
            {
                // With the trigger released, the counter cools at one second per second, so six
                // seconds of firing needs six idle seconds to cool fully.
                TimeSpentFiring -= Time.deltaTime;
            }
            if (!IsOverheated && TimeSpentFiring >= MaxFireTime)
            {
                IsOverheated = true;
                DepleteAmmo();
                SM.PlayCoreSound(FVRPooledAudioType.MeatBoom, OverheatedClip, transform.position);
            }
            if (IsOverheated)
            {
                // While overheated, the counter falls MaxFireTime/CooldownTime per second. With 6
                // and 2.5 that is 2.4 per second, so a full counter empties in CooldownTime
                // seconds.
                TimeSpentFiring -= (MaxFireTime / CooldownTime) * Time.deltaTime;
                if (TimeSpentFiring <= 0f) 
                { 
                    IsOverheated = false;
                    RefillAmmo();
                }
            }
            // The clamp keeps the counter between 0 and MaxFireTime, so idle cooling stops at
            // zero.
            TimeSpentFiring = Mathf.Clamp(TimeSpentFiring, 0f, MaxFireTime);
        }
        
        public void DepleteAmmo()
        {
            Box.NumBulletsLeft = 0;
        }
        public void RefillAmmo()
        {
            Box.NumBulletsLeft = 2000;
        }
    }
}
