// Stand-in for the Unity engine's player loop (frames, messages, coroutines, Destroy, Instantiate), Time,
// Random and Debug: plain host-side state for the mod's scripts, not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// StandIn.RunFrame drives one frame in order: Start for newly live behaviours, then
    /// FixedUpdate, Update, due coroutines, LateUpdate, and finally destroys that have come due.
    /// Messages are found by reflection and cached per type, name and argument count. Time readings
    /// and coroutine waits use the clock that RunFrame advances. Reset clears all registered state.
    /// </summary>
    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// timeScale is only stored: deltaTime and WaitForSeconds are never scaled by it here,
        /// unlike Unity.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, 16777217) / 16777216.0);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = insideUnitSphere;
                while (v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }

    // The one stand-in-only entry point: the host runs frames and resets the scene through it.
    public static class StandIn
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        const double Eps = 1e-5;

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.fixedDeltaTime = deltaTime;
            Time.now += deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b, false))
                {
                    b.started = true;
                    if (Call(b, "Start", null) is IEnumerator e) StartCoroutine(b, e);
                }
            // FixedUpdate runs exactly once per frame with a step equal to the frame time, unlike
            // Unity, whose fixed step is independent and may run zero or several times per frame.
            Phase("FixedUpdate");
            Phase("Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Due(c)) Step(c);
            Phase("LateUpdate");
            for (int k = destroys.FindIndex(d => Time.now + Eps >= d.due); k >= 0; k = destroys.FindIndex(d => Time.now + Eps >= d.due))
            {
                Object o = destroys[k].obj;
                destroys.RemoveAt(k);
                DestroyNow(o);
            }
        }

        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroys.Clear();
            Time.now = 0;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            Time.timeScale = 1f;
            LayerMask.ResetNames();
        }

        static bool Live(MonoBehaviour b, bool started) =>
            !b.destroyed && b.started == started && b.enabled && b.go.activeInHierarchy;

        static void Phase(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b, true)) Send(b, message);
        }

        internal static IEnumerable<GameObject> Objects => objects;

        internal static void Register(GameObject g) => objects.Add(g);

        internal static Component Attach(GameObject g, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = g;
            g.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awake)
            {
                b.awake = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed) Send(b, "OnEnable");
        }

        // Runs Awake/OnEnable (or OnDisable) down the hierarchy of an object whose activeInHierarchy changed.
        internal static void ActiveChanged(GameObject g, bool active)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed)
                {
                    if (active) Wake(b);
                    else
                    {
                        StopCoroutines(b, null);
                        if (b.awake && b.enabled) Send(b, "OnDisable");
                    }
                }
            foreach (Transform t in g.transform.children.ToArray())
                if (t.go.activeSelf) ActiveChanged(t.go, active);
        }

        static MethodInfo Find(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == name && c.GetParameters().Length == argc)
                    {
                        m = c;
                        break;
                    }
            return methods[(type, name, argc)] = m;
        }

        static object Call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // An exception from a message propagates out of RunFrame and skips the rest of the
                // frame, unlike Unity, which logs it and goes on with other scripts.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Calls a message found by name at any access level; false if the behaviour has none.
        internal static bool Send(MonoBehaviour b, string name, object arg = null)
        {
            if (Find(b.GetType(), name, arg == null ? 0 : 1) == null) return false;
            Call(b, name, arg);
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            var c = new Coroutine { owner = b, routine = routine };
            if (b.destroyed || !b.go.activeInHierarchy) return c;
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Due(Coroutine c)
        {
            if (c.owner.destroyed || !c.owner.go.activeInHierarchy)
            {
                c.done = true;
                coroutines.Remove(c);
                return false;
            }
            if (Time.frameCount <= c.frame) return false;
            if (c.waitFor is WaitForSeconds) return Time.now + Eps >= c.resumeAt;
            if (c.waitFor is Coroutine w) return w.done;
            return true;
        }

        static void Step(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            object y = c.routine.Current;
            c.frame = Time.frameCount;
            if (y is IEnumerator e) y = StartCoroutine(c.owner, e);
            if (y is WaitForSeconds s) c.resumeAt = Time.now + s.seconds;
            c.waitFor = y;
        }

        internal static void StopCoroutines(MonoBehaviour b, Coroutine only)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (ReferenceEquals(c.owner, b) && (only == null || c == only))
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!(obj is null) && !obj.destroyed) destroys.Add((obj, Time.now + t));
        }

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here, whereas Unity refuses it with an
            // error.
            if (obj is null || obj.destroyed || obj is Transform) return;
            if (obj is GameObject g)
            {
                var all = new List<GameObject>();
                Collect(g, all);
                foreach (GameObject x in all)
                    foreach (Component c in x.components)
                        if (c is MonoBehaviour b && b.awake && b.enabled && x.activeInHierarchy) Send(b, "OnDisable");
                foreach (GameObject x in all)
                    foreach (Component c in x.components)
                        if (c is MonoBehaviour b && b.awake) Send(b, "OnDestroy");
                g.transform.Detach();
                foreach (GameObject x in all)
                {
                    objects.Remove(x);
                    x.destroyed = true;
                    foreach (Component c in x.components) Forget(c);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awake)
                {
                    if (b.enabled && b.go.activeInHierarchy) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform t in g.transform.children) Collect(t.go, all);
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Remove(b);
                StopCoroutines(b, null);
            }
            c.destroyed = true;
        }

        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        // Like Unity: clones the GameObject with its children and components, pointing references inside the
        // original hierarchy at their counterparts in the clone.
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject/Component.");
            var map = new Dictionary<object, object>(new RefEq());
            var pairs = new List<Component>();
            GameObject root = CloneTree(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (Component c in pairs) CopyFields(c, (Component)map[c], map);
            Transform t = root.transform;
            if (parent != null) t.Link(parent);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null)
            {
                t.position = src.transform.position;
                t.rotation = src.transform.rotation;
            }
            if (root.activeInHierarchy) ActiveChanged(root, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeSelfField = src.activeSelf };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
                if (!(c is Transform))
                {
                    map[c] = Attach(g, c.GetType());
                    pairs.Add(c);
                }
            foreach (Transform child in src.transform.children) CloneTree(child.go, map, pairs).transform.Link(g.transform);
            return g;
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Scripts get their serialized fields (public, or [SerializeField]); built-in components get all their state.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool script = from is MonoBehaviour;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!script || Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), map, 0));
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly &&
            !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || depth > 10) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) r.Add(Copy(e, map, depth + 1));
                return r;
            }
            // Instances of non-[Serializable] classes and of System types such as Dictionary are
            // shared by reference with the original, whereas Unity does not serialize such fields
            // and so never copies them into the clone.
            if (t.IsPrimitive || t.IsEnum || !t.IsSerializable || t.Namespace?.StartsWith("System") == true) return v;
            object n = t.IsValueType ? v : t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
            return n;
        }
    }
}
