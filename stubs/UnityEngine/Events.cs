// Stand-in for the Unity engine's UnityEvent: the type only, not the engine.

namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}
