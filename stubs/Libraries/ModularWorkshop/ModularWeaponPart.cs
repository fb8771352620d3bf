// Replacement for the ModularWorkshop library's ModularWeaponPart: only the members this mod calls.
using UnityEngine;

namespace ModularWorkshop
{
    // EnablePart and DisablePart are called by whoever attaches or removes the part.
    public class ModularWeaponPart : MonoBehaviour
    {
        public virtual void EnablePart()
        {
        }

        public virtual void DisablePart()
        {
        }
    }
}
