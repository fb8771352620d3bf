// Replacement for the OpenScripts2 library's FirearmHeatingEffect: only the members this mod calls.
using UnityEngine;

namespace OpenScripts2
{
    public class FirearmHeatingEffect : MonoBehaviour
    {
        public float CooldownRate;
    }
}
