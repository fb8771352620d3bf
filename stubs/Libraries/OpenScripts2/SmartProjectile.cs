// Replacement for the OpenScripts2 library's SmartProjectile: only the members this mod calls.
using UnityEngine;

namespace OpenScripts2
{
    public class SmartProjectile : MonoBehaviour
    {
        public float TurningSpeed;
    }
}
