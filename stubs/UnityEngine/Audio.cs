// Stand-in for the Unity engine's AudioSource and AudioClip: plain state (what was played) for the mod's scripts,
// not the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float time;
        // Set by Play, cleared by Stop and Pause; the host clears it when a clip would have ended.
        public bool isPlaying;
        public int plays;
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public void Play()
        {
            isPlaying = true;
            plays++;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots.Add(clip);
    }
}
