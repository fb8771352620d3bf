// Stand-in for the Unity engine's UI Text: plain state (the text shown) for the mod's scripts, not the engine.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
