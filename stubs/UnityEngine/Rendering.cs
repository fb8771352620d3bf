// Stand-in for the Unity engine's visual types (ParticleSystem, Renderer, Material, Animator, TrailRenderer,
// AnimationCurve, Gradient, Gizmos): plain state for the mod's scripts, not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Nothing is rendered or animated: ParticleSystem, Animator, TrailRenderer and Gizmos only
    /// store what scripts set or ask for. Materials keep per-renderer copies and float values.
    /// Curves and gradients evaluate their keys on demand.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying;
        // Particles asked for through Emit, for the host to read.
        public int emitted;
        internal MinMaxCurve rateOverTime = 10f;

        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// withChildren is ignored and playing emits nothing, unlike Unity, which also plays child
        /// systems and spawns particles over time.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            isPlaying = true;
        }

        public void Stop(bool withChildren = true) => isPlaying = false;

        public void Emit(int count) => emitted += count;

        // Like Unity's modules: a struct that writes through to its system.
        public struct EmissionModule
        {
            readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps) => this.ps = ps;

            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) => this.constant = constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Vector2 mainTextureOffset;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        bool instanced;

        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        // Like Unity: reading material(s) gives this renderer its own copies.
        public Material[] materials
        {
            // The internal array itself is returned, so writing an element changes this renderer's
            // materials, unlike Unity, which returns a copy of the array; there is also no setter
            // here.
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    for (int i = 0; i < sharedMaterials.Length; i++)
                        if (sharedMaterials[i] != null)
                            sharedMaterials[i] = new Material(sharedMaterials[i]) { name = sharedMaterials[i].name + " (Instance)" };
                }
                return sharedMaterials;
            }
        }

        public Material material => materials.Length > 0 ? materials[0] : null;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        // The last state played and every state played, in order, for the host to read.
        public string playedState;
        public readonly List<string> statesPlayed = new List<string>();

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Only names are recorded; speed, layer and normalizedTime change nothing, as there is
            // no state machine.
            playedState = stateName;
            statesPlayed.Add(stateName);
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        // Unity's Hermite interpolation between keys using their tangents, clamped outside the key range.
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            Keyframe[] k = keys;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time, s = (t - a.time) / dt, m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys, k => k.time, k => k.color, time, Color.white);
            Color a = Blend(alphaKeys, k => k.time, k => new Color(0f, 0f, 0f, k.alpha), time, Color.white);
            return new Color(c.r, c.g, c.b, a.a);
        }

        static Color Blend<T>(T[] keys, Func<T, float> at, Func<T, Color> col, float t, Color none)
        {
            if (keys == null || keys.Length == 0) return none;
            if (t <= at(keys[0])) return col(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (t <= at(keys[i]))
                    return Color.Lerp(col(keys[i - 1]), col(keys[i]), Mathf.InverseLerp(at(keys[i - 1]), at(keys[i]), t));
            return col(keys[keys.Length - 1]);
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
