/*
 * Pins TransformToMove every frame to the position this object had at Start, so it stays at the
 * spawn point while this object moves.
 */
using UnityEngine;

namespace DalteNo
{
    public class BallisticProjLightningBolt : MonoBehaviour
    {
        public GameObject TransformToMove;
        private Vector3 SpawnLocation; 

        private void Start()
        {
            SpawnLocation = this.gameObject.transform.position;
        }
        private void Update()
        {
            TransformToMove.transform.position = SpawnLocation;
        }
    }
}
