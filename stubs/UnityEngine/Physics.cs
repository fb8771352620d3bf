// Stand-in for the Unity engine's physics types (colliders, Rigidbody, joints, contacts, raycasts, layers): plain
// state for the mod's scripts, not the engine. Nothing is simulated; Raycast tests box and sphere colliders.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Raycast walks every registered GameObject that is active in the hierarchy and filters it by
    /// layer mask. It then skips disabled colliders and, when asked, triggers. It keeps the nearest
    /// hit from the box and sphere ray tests. Rigidbodies change velocity only for the instant
    /// force modes.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// Only box and sphere colliders override this and Hit, so any other collider returns the
        /// position unchanged and is never hit by Raycast, whereas Unity computes both for every
        /// shape.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => position;

        // Distance along the (normalized) ray to where it enters this collider, or null.
        internal virtual float? Hit(Vector3 origin, Vector3 dir, out Vector3 normal)
        {
            normal = Vector3.zero;
            return null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center), h = Half;
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - c);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c + transform.rotation * l;
        }

        internal override float? Hit(Vector3 origin, Vector3 dir, out Vector3 normal)
        {
            normal = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (origin - transform.TransformPoint(center)), d = inv * dir, h = Half;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (Math.Abs(o[i]) > h[i]) return null;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmin < 0f || axis < 0) return null;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            normal = transform.rotation * n;
            return tmin;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        float Radius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center), d = position - c;
            return d.magnitude <= Radius ? position : c + d.normalized * Radius;
        }

        internal override float? Hit(Vector3 origin, Vector3 dir, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(center), oc = origin - c;
            float r = Radius, b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r;
            if (q <= 0f) return null;
            float disc = b * b - q;
            if (disc < 0f) return null;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return null;
            normal = (origin + dir * t - c).normalized;
            return t;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public Vector3 centerOfMass;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Force and Acceleration modes, isKinematic and constraints have no effect here,
            // whereas Unity applies the first two over the physics step and ignores forces on
            // kinematic bodies.
            if (mode == ForceMode.Impulse) velocity += force / mass;
            else if (mode == ForceMode.VelocityChange) velocity += force;
        }

        /// <summary>
        /// The position is ignored, so an off-centre push adds no torque, unlike Unity.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        // Impulses change angularVelocity as for a unit inertia tensor.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange) angularVelocity += torque;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
    }

    public class FixedJoint : Joint
    {
    }

    public struct JointSpring
    {
        public float spring;
        public float targetPosition;
    }

    public class HingeJoint : Joint
    {
        public JointSpring spring;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    // Built by the host to deliver a contact through SendMessage("OnCollisionEnter", collision).
    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];

        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider?.gameObject;
        public Transform transform => gameObject?.transform;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool any = false;
            foreach (GameObject g in StandIn.Objects)
            {
                if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
                foreach (Collider c in g.GetComponents<Collider>())
                {
                    if (!c.enabled || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                    float? t = c.Hit(origin, dir, out Vector3 n);
                    if (t.HasValue && t.Value <= best)
                    {
                        best = t.Value;
                        any = true;
                        hitInfo = new RaycastHit { point = origin + dir * best, normal = n, distance = best, collider = c };
                    }
                }
            }
            return any;
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly string[] names = new string[32];

        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        internal static void ResetNames()
        {
            Array.Clear(names, 0, names.Length);
            builtIn.CopyTo(names, 0);
        }

        static LayerMask() => ResetNames();

        // An unknown name gets the next free project layer (8 and up), as the host's layer list would give it.
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for any name not defined in the project, but here only the empty
            // string, or a name arriving once all 24 project layers from 8 to 31 are taken, gives
            // -1.
            int i = Array.IndexOf(names, layerName);
            if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
            i = Array.IndexOf(names, null, 8);
            if (i >= 0) names[i] = layerName;
            return i;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
    }
}
