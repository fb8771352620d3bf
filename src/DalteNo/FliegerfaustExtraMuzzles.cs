using FistVR;
using System;
using UnityEngine;

namespace DalteNo
{
    /// <summary>
    /// On each shot from Gun, fires four projectiles from Muzzles1 at once and four more from
    /// Muzzles2 after MuzzleDelay. Both arrays need at least four entries.
    /// </summary>
    public class FliegerfaustExtraMuzzles : MonoBehaviour
    {
        //Firearm
        public OpenBoltReceiver Gun;
        public Transform[] Muzzles1;
        public Transform[] Muzzles2;
        public GameObject ProjectilePrefab;

        //Variable Delay
        public float MuzzleDelay = .10f;
        private float CurDelay = .10f;
        public bool HasFiredFirstMuzzle = false;
        private FVRFireArmRound FiredRound;

        //Spread Modifier
        public float Spread = .1f; //As in,, how much the bullets spread

        public void Awake()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired;
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired; //See above
        }

        private void ShotFired(FVRFireArm firearm) //When shot is fired
        {
            if (firearm == Gun) //check if it's us shooting
            {
                // A shot fired while the second volley is still pending adds no extra volley.
                if (HasFiredFirstMuzzle == false)
                {
                    HasFiredFirstMuzzle = true; //stop us method repeating accidentally
                    FiredRound = Gun.Chamber.GetRound(); // the round that fired, for the second volley's sound
                    for (int i = 0; i < 4; i++) //Spawn and fire the weapon's starting 4 bullets
                    {
                        // Averaging three unit-circle samples pulls the offset toward the centre.
                        // Spread scales it in degrees.
                        Vector2 randValue = (UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle) * 0.33333334f * Spread;
                        GameObject projectileObject = UnityEngine.Object.Instantiate(ProjectilePrefab, Muzzles1[i].position, Gun.GetMuzzle().rotation);
                        BallisticProjectile ballisticProjectile = projectileObject.GetComponent<BallisticProjectile>(); //Grab projectile
                        ballisticProjectile.transform.Rotate(new Vector3(randValue.x, randValue.y, 0f));
                        ballisticProjectile.Fire(projectileObject.transform.forward, Gun); //fiiiiiiire
                    }
                    CurDelay = MuzzleDelay; //Reset our delay
                }
            }
        }

        private void Update() //Check
        {
            if (HasFiredFirstMuzzle == true && CurDelay > 0f) //Firearm fires, delay timer starts
            {
                CurDelay -= Time.deltaTime; //Count down delay
            }

            //When our time ends, fire the second set of bullets.
            if (CurDelay <= 0f && HasFiredFirstMuzzle == true)
            {
                HasFiredFirstMuzzle = false; //Stop us being able to fire again
                FireBlast2(); //Fire said bullets
            }
        }

        public void FireBlast2()
        {
            for (int i = 0; i < 4; i++) //do exactly what we did inside ShotFired above, but instead for the second set of muzzles.
            {
                Vector2 randValue = (UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle) * 0.33333334f * Spread;
                GameObject projectileObject = UnityEngine.Object.Instantiate(ProjectilePrefab, Muzzles2[i].position, Gun.GetMuzzle().rotation);
                BallisticProjectile ballisticProjectile = projectileObject.GetComponent<BallisticProjectile>();
                ballisticProjectile.transform.Rotate(new Vector3(randValue.x, randValue.y, 0f));
                ballisticProjectile.Fire(projectileObject.transform.forward, Gun);
            }
            // Recoil for the delayed volley is at half scale.
            Gun.Recoil(Gun.IsTwoHandStabilized(), Gun.IsForegripStabilized(), Gun.IsShoulderStabilized(), null, 0.5f);
            Gun.FireMuzzleSmoke();
            // Tail sounds come from the round that fired the first volley, since the bolt may have
            // emptied the chamber by now.
            Gun.PlayAudioGunShot(true, FiredRound.TailClass, FiredRound.TailClassSuppressed, GM.CurrentPlayerBody.GetCurrentSoundEnvironment());
        }
    }
}
