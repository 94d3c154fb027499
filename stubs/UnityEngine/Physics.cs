// Stand-in for UnityEngine (Unity engine): plain box physics (Collider, BoxCollider, Rigidbody, Physics, PhysicsScene).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        /// <summary>
        /// Base colliders report a zero-size box at the object's position, unlike Unity, where
        /// bounds enclose the collider's shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Rotation is ignored and the box stays axis-aligned, unlike Unity, whose bounds enclose
        /// the rotated box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 s = Vector3.Scale(size, scale);
                return new Bounds(transform.position + Vector3.Scale(center, scale), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        Vector3 currentVelocity;

        public Vector3 velocity
        {
            get => currentVelocity;
            set => currentVelocity = value;
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            float m = mass > 0 ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    currentVelocity += force * (dt / m);
                    break;
                case ForceMode.Impulse:
                    currentVelocity += force / m;
                    break;
                default:
                    currentVelocity += force;
                    break;
            }
        }
    }

    public static class Physics
    {
        public static PhysicsScene defaultPhysicsScene => default;

        /// <summary>
        /// Orientation is ignored and hits are tested against axis-aligned bounds, unlike Unity,
        /// which tests the rotated box against the real shapes.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Bounds box = new Bounds(center, halfExtents * 2);
            return Engine.Query(layerMask, c => c.bounds.Intersects(box)).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, -1);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Engine.Query(layerMask, c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2) => Engine.ignored.Add(Engine.Pair(collider1, collider2));
    }

    public struct PhysicsScene
    {
        public int OverlapBox(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = -1)
        {
            Collider[] found = Physics.OverlapBox(center, halfExtents, orientation, layerMask);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }
    }

    internal static partial class Engine
    {
        internal static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        internal static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        internal static (int, int) Pair(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in objects)
            {
                if (!go.isAsset && go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is Collider col && col.enabled)
                        {
                            list.Add(col);
                        }
                    }
                }
            }
            return list;
        }

        internal static List<Collider> Query(int layerMask, Predicate<Collider> hit)
        {
            List<Collider> list = LiveColliders();
            list.RemoveAll(c => (layerMask & (1 << c.gameObject.layer)) == 0 || !hit(c));
            return list;
        }

        /// <summary>
        /// Only colliders without a Rigidbody push bodies out, so two bodies pass through each
        /// other, unlike Unity, which resolves collisions between bodies. Gravity acts on every
        /// Rigidbody of an active object, with no useGravity or kinematic setting.
        /// </summary>
        internal static void PhysicsStep()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> colliders = LiveColliders();
            Dictionary<Collider, Rigidbody> bodyOf = new Dictionary<Collider, Rigidbody>();
            List<Collider> statics = new List<Collider>();
            foreach (Collider c in colliders)
            {
                bodyOf[c] = c.attachedRigidbody;
                if (bodyOf[c] == null && !c.isTrigger)
                {
                    statics.Add(c);
                }
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.isAsset || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component comp in go.components.ToArray())
                {
                    if (!(comp is Rigidbody rb))
                    {
                        continue;
                    }
                    // Unity's default gravity.
                    rb.velocity += new Vector3(0, -9.81f, 0) * dt;
                    rb.position += rb.velocity * dt;
                    foreach (Collider own in colliders)
                    {
                        if (bodyOf[own] != rb || own.isTrigger)
                        {
                            continue;
                        }
                        foreach (Collider wall in statics)
                        {
                            if (!ignored.Contains(Pair(own, wall)))
                            {
                                PushOut(rb, own, wall);
                            }
                        }
                    }
                }
            }
            HashSet<(int, int)> now = new HashSet<(int, int)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = bodyOf[a], rb = bodyOf[b];
                    if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || (ra != null && ra == rb))
                    {
                        continue;
                    }
                    (int, int) key = Pair(a, b);
                    if (ignored.Contains(key) || !a.bounds.Intersects(b.bounds))
                    {
                        continue;
                    }
                    now.Add(key);
                    if (!contacts.Contains(key))
                    {
                        entered.Add((a, b));
                    }
                }
            }
            contacts = now;
            // Only OnTriggerEnter is sent, unlike Unity, which also sends OnTriggerStay,
            // OnTriggerExit and collision messages.
            foreach ((Collider a, Collider b) in entered)
            {
                SendTrigger(a.gameObject, b);
                SendTrigger(b.gameObject, a);
            }
        }

        static void PushOut(Rigidbody rb, Collider own, Collider wall)
        {
            Bounds a = own.bounds, b = wall.bounds;
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            int axis = -1;
            float depth = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float d = Math.Min(amax[i] - bmin[i], bmax[i] - amin[i]);
                if (d <= 1e-5f)
                {
                    return;
                }
                if (d < depth)
                {
                    depth = d;
                    axis = i;
                }
            }
            float sign = a.center[axis] < b.center[axis] ? -1f : 1f;
            Vector3 move = Vector3.zero;
            move[axis] = sign * depth;
            rb.position += move;
            Vector3 v = rb.velocity;
            if (v[axis] * sign < 0)
            {
                // Unity's default friction (0.6) takes from the sliding speed in step with the stopped speed.
                float friction = Math.Abs(v[axis]) * 0.6f;
                v[axis] = 0;
                float slide = v.magnitude;
                rb.velocity = slide > friction ? v * ((slide - friction) / slide) : Vector3.zero;
            }
        }

        static void SendTrigger(GameObject go, Collider other)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.awake && !c.destroyed && !other.destroyed)
                {
                    Call(c, "OnTriggerEnter", other);
                }
            }
        }
    }
}
