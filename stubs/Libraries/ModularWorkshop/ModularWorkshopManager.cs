// Replacement for the ModularWorkshop library's ModularWorkshopManager: only the members this mod calls.
using UnityEngine;

namespace ModularWorkshop
{
    public static class ModularWorkshopManager
    {
        public static void LogWarning(MonoBehaviour context, string message)
        {
            Debug.LogWarning(context.name + ": " + message);
        }
    }
}
