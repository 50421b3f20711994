// Stand-in for Unity's physics (not the engine): colliders with world boxes (axis-aligned),
// Rigidbody, CharacterController, raycasts and sphere overlaps, and the trigger and collision
// messages. Plain: boxes only, no rotation physics, friction or bounce. Only colliders that are
// enabled, on objects in the scene and active in hierarchy take part.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        internal bool enabledValue = true; // copied by Instantiate, as Unity keeps a disabled collider disabled
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>The world box: the local box turned and scaled by the transform.</summary>
        internal virtual Bounds WorldBounds() => Box(Vector3.zero, Vector3.one);
        public Bounds bounds => WorldBounds();

        internal Bounds Box(Vector3 center, Vector3 localSize)
        {
            Vector3 s = Abs(Vector3.Scale(localSize, transform.lossyScale)) * 0.5f;
            Quaternion r = transform.rotation;
            Vector3 ext = Abs(r * new Vector3(s.x, 0, 0)) + Abs(r * new Vector3(0, s.y, 0)) + Abs(r * new Vector3(0, 0, s.z));
            return new Bounds { center = transform.TransformPoint(center), extents = ext };
        }
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal float MaxScale(bool withY)
        {
            Vector3 s = Abs(transform.lossyScale);
            return Math.Max(Math.Max(s.x, s.z), withY ? s.y : 0);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds WorldBounds() => Box(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds WorldBounds() =>
            new Bounds { center = transform.TransformPoint(center), extents = Vector3.one * (radius * MaxScale(true)) };
    }

    /// <summary>Upright in the object's space (Unity's default Y direction).</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Bounds WorldBounds()
        {
            float r = radius * MaxScale(false);
            float half = Math.Max(0, height * 0.5f * Math.Abs(transform.lossyScale.y) - r);
            Vector3 axis = Abs(transform.rotation * Vector3.up) * half;
            return new Bounds { center = transform.TransformPoint(center), extents = axis + Vector3.one * r };
        }
    }

    /// <summary>Always upright, as Unity's: the object's rotation does not turn its capsule.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public bool isGrounded { get; internal set; }
        public Vector3 velocity { get; internal set; }
        internal override Bounds WorldBounds()
        {
            float r = radius * MaxScale(false);
            float h = Math.Max(height * 0.5f * Math.Abs(transform.lossyScale.y), r);
            return new Bounds { center = transform.TransformPoint(center), extents = new Vector3(r, h, r) };
        }
        public CollisionFlags Move(Vector3 motion) => Physics.MoveController(this, motion);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public RigidbodyConstraints constraints;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Physics.AddForce(this, force, mode);
        public void Sleep() => velocity = Vector3.zero;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public class ControllerColliderHit
    {
        public Vector3 point { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        const float Eps = 1e-3f;     // boxes overlapping less than this do not overlap
        const float Contact = 0.01f; // boxes this close count as touching for the messages

        sealed class Entry
        {
            public Collider c;
            public Vector3 min, max;
            public Rigidbody rb;
            public bool dynamic;
        }

        /// <summary>Every collider that takes part now (in the layer mask; solid ones only if asked),
        /// with its world box.</summary>
        static List<Entry> Entries(bool withBodies, bool solidOnly = false, int layerMask = -1)
        {
            var list = new List<Entry>();
            foreach (Collider c in Engine.FindAll<Collider>())
            {
                if (!c.enabled || (solidOnly && c.isTrigger) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.WorldBounds();
                var e = new Entry { c = c, min = b.min, max = b.max };
                if (withBodies)
                {
                    e.rb = c.attachedRigidbody;
                    e.dynamic = e.rb != null || c is CharacterController;
                }
                list.Add(e);
            }
            return list;
        }

        static bool TakesPart(Collider c) => c != null && c.enabled && c.gameObject.InScene && c.gameObject.activeInHierarchy;

        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        /// <summary>One fixed step: rigidbodies move, then pairs that begin to touch get their message.
        /// Pairs where neither has a Rigidbody nor is a CharacterController send nothing, as in Unity.</summary>
        internal static void Simulate(float dt)
        {
            List<Entry> all = Entries(true);
            var bodies = new Dictionary<Rigidbody, List<Entry>>();
            foreach (Entry e in all)
                if (e.rb != null)
                {
                    if (!bodies.TryGetValue(e.rb, out List<Entry> list)) bodies[e.rb] = list = new List<Entry>();
                    list.Add(e);
                }
            foreach (Rigidbody rb in Engine.FindAll<Rigidbody>().ToList())
                if (!rb.isKinematic) StepBody(rb, bodies.TryGetValue(rb, out List<Entry> own) ? own : new List<Entry>(), all, dt);

            var now = new HashSet<(Collider, Collider)>();
            var begun = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                Entry a = all[i];
                if (!a.dynamic) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    Entry b = all[j];
                    if (i == j || (b.dynamic && j < i) || !Touching(a, b) || SameBody(a, b)) continue;
                    now.Add((a.c, b.c));
                    now.Add((b.c, a.c));
                    if (!contacts.Contains((a.c, b.c))) begun.Add((a.c, b.c));
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);

            // As in Unity, a step's trigger messages go out before its collision messages.
            foreach (var (a, b) in begun.OrderBy(p => !(p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                if (!TakesPart(a) || !TakesPart(b)) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter", new Collision { collider = b });
                    Send(b, "OnCollisionEnter", new Collision { collider = a });
                }
            }
        }

        static bool Touching(Entry a, Entry b) =>
            a.min.x <= b.max.x + Contact && a.max.x >= b.min.x - Contact && a.min.y <= b.max.y + Contact
            && a.max.y >= b.min.y - Contact && a.min.z <= b.max.z + Contact && a.max.z >= b.min.z - Contact;

        static bool SameBody(Entry a, Entry b) =>
            a.c.gameObject == b.c.gameObject || (a.rb != null && a.rb == b.rb)
            || a.c.transform.IsChildOf(b.c.transform) || b.c.transform.IsChildOf(a.c.transform);

        /// <summary>To the collider's object, and to its rigidbody's object when that is another one.</summary>
        static void Send(Collider self, string message, object arg)
        {
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(go, message, arg);
            if (rb != null && rb.gameObject != go) SendTo(rb.gameObject, message, arg);
        }

        // Unity sends these to disabled scripts too.
        static void SendTo(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (!mb.destroyed) Engine.Call(mb, message, arg);
        }

        /// <summary>How far the box (lo, hi) may go along one axis (d, signed) before it meets a solid
        /// collider not on self or its children; one it already overlaps stops it only if that
        /// collider's near face lies past the box's centre (a box grown into the floor rests on it).</summary>
        static float Sweep(Vector3 lo, Vector3 hi, int axis, float d, List<Entry> solids, Transform self, ref Collider hit)
        {
            foreach (Entry e in solids)
            {
                bool across = true;
                for (int k = 0; k < 3 && across; k++)
                    if (k != axis && (lo[k] >= e.max[k] - Eps || hi[k] <= e.min[k] + Eps)) across = false;
                if (!across) continue;
                float gap;
                float mid = (lo[axis] + hi[axis]) * 0.5f;
                if (d > 0 && e.min[axis] > mid) gap = Math.Max(0, e.min[axis] - hi[axis]);
                else if (d < 0 && e.max[axis] < mid) gap = Math.Min(0, e.max[axis] - lo[axis]);
                else continue;
                if ((d > 0 ? gap < d : gap > d) && !e.c.transform.IsChildOf(self)) { d = gap; hit = e.c; }
            }
            return d;
        }

        /// <summary>The solid colliders that meet the box (lo, hi) swept by move: all a sweep can meet.</summary>
        static List<Entry> Near(List<Entry> all, Vector3 lo, Vector3 hi, Vector3 move)
        {
            Vector3 a = Vector3.Min(lo, lo + move) - Vector3.one * Eps, b = Vector3.Max(hi, hi + move) + Vector3.one * Eps;
            var near = new List<Entry>();
            foreach (Entry e in all)
                if (!e.c.isTrigger && e.min.x <= b.x && e.max.x >= a.x && e.min.y <= b.y && e.max.y >= a.y
                    && e.min.z <= b.z && e.max.z >= a.z) near.Add(e);
            return near;
        }

        static readonly int[] Order = { 0, 2, 1 };

        /// <summary>Gravity, constraints, then the move per axis; an axis stopped by a solid loses
        /// its velocity.</summary>
        static void StepBody(Rigidbody rb, List<Entry> own, List<Entry> all, float dt)
        {
            if (rb.useGravity) rb.velocity += gravity * dt;
            for (int k = 0; k < 3; k++)
                if (((int)rb.constraints & (2 << k)) != 0) rb.velocity = Axis(rb.velocity, k, 0);
            if (rb.velocity == Vector3.zero) return;

            Vector3 offset = Vector3.zero, lo = Vector3.one * float.MaxValue, hi = Vector3.one * -float.MaxValue;
            foreach (Entry e in own)
                if (!e.c.isTrigger) { lo = Vector3.Min(lo, e.min); hi = Vector3.Max(hi, e.max); }
            List<Entry> near = Near(all, lo, hi, rb.velocity * dt);
            foreach (int k in Order)
            {
                float d = rb.velocity[k] * dt;
                if (d == 0) continue;
                Collider hit = null;
                foreach (Entry e in own)
                    if (!e.c.isTrigger) d = Sweep(e.min + offset, e.max + offset, k, d, near, rb.transform, ref hit);
                offset[k] = d;
                if (hit != null) rb.velocity = Axis(rb.velocity, k, 0);
            }
            if (offset == Vector3.zero) return;
            rb.transform.position += offset;
            foreach (Entry e in own) { e.min += offset; e.max += offset; }
        }

        static Vector3 Axis(Vector3 v, int k, float value)
        {
            v[k] = value;
            return v;
        }

        /// <summary>Moves per axis (x, z, then y), each stopping at the first solid collider.</summary>
        internal static CollisionFlags MoveController(CharacterController cc, Vector3 motion)
        {
            if (!TakesPart(cc)) return CollisionFlags.None;
            List<Entry> all = Entries(false, true);
            Bounds box = cc.WorldBounds();
            Vector3 lo = box.min, hi = box.max, offset = Vector3.zero;
            List<Entry> near = Near(all, lo, hi, motion);
            var flags = CollisionFlags.None;
            var hits = new List<Collider>();
            foreach (int k in Order)
            {
                if (motion[k] == 0) continue;
                Collider hit = null;
                float d = Sweep(lo + offset, hi + offset, k, motion[k], near, cc.transform, ref hit);
                offset[k] = d;
                if (hit == null) continue;
                flags |= k != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                hits.Add(hit);
            }
            cc.transform.position += offset;
            cc.isGrounded = (flags & CollisionFlags.Below) != 0;
            cc.velocity = Time.deltaTime > 0 ? offset / Time.deltaTime : Vector3.zero;
            foreach (Collider c in hits)
                SendTo(cc.gameObject, "OnControllerColliderHit", new ControllerColliderHit { point = c.bounds.ClosestPoint(box.center + offset) });
            return flags;
        }

        internal static void AddForce(Rigidbody rb, Vector3 force, ForceMode mode)
        {
            if (rb.isKinematic) return;
            float dt = Time.fixedDeltaTime;
            rb.velocity += mode == ForceMode.Acceleration ? force * dt
                : mode == ForceMode.Force ? force / rb.mass * dt
                : mode == ForceMode.Impulse ? force / rb.mass
                : force;
        }

        /// <summary>The nearest collider box the ray enters within the distance and the layer mask.
        /// Triggers are hit (Unity's default); a box the ray starts inside is not.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            float best = maxDistance;
            bool found = false;
            foreach (Entry e in Entries(false, false, layerMask))
            {
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    float o = ray.origin[k], dir = ray.direction[k], lo = e.min[k], hi = e.max[k];
                    if (Math.Abs(dir) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    enter = Math.Max(enter, t1);
                    exit = Math.Min(exit, t2);
                    miss = enter > exit;
                }
                if (miss || enter < 0 || enter > best) continue;
                best = enter;
                found = true;
                hit = new RaycastHit { collider = e.c, point = ray.GetPoint(enter) };
            }
            return found;
        }

        /// <summary>The colliders whose boxes meet the sphere, up to the buffer's length.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            int count = 0;
            foreach (Entry e in Entries(false))
            {
                if (count >= results.Length) break;
                if ((Vector3.Max(e.min, Vector3.Min(e.max, position)) - position).sqrMagnitude <= radius * radius) results[count++] = e.c;
            }
            return count;
        }
    }
}
