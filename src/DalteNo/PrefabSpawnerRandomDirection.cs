using FistVR;
using OpenScripts2;
using UnityEngine;
using System;

namespace DalteNo
{
    public class PrefabSpawnerRandomDirection : MonoBehaviour
    {
        public GameObject Prefab;
        public int NumToSpawn = 0;

        private int NumPrefabsSpawned = 0;

        /// <summary>
        /// Spawns one prefab per frame with a random rotation, NumToSpawn in all, then destroys
        /// itself.
        /// </summary>
        private void Update()
        {
            if (NumPrefabsSpawned >= NumToSpawn)
            {
                Destroy(this.gameObject);
                return;
            }

            NumPrefabsSpawned++;

            GameObject g = UnityEngine.Object.Instantiate<GameObject>(this.Prefab, this.transform.position, UnityEngine.Random.rotation);
        }
    }
}
