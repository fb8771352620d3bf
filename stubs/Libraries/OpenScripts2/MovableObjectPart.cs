// Replacement for the OpenScripts2 library's MovableObjectPart: only the members this mod calls.
using UnityEngine;

namespace OpenScripts2
{
    public class MovableObjectPart : MonoBehaviour
    {
        // The mod names no state; it only compares a part's State with a wanted one.
        public enum E_State
        {
        }

        public E_State State;
    }
}
