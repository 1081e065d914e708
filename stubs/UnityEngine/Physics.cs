// Stand-in for Unity's physics: box, sphere and character-controller colliders, rigidbodies, the
// queries the scripts use, and contact messages. Every shape is an axis-aligned box grown by a
// radius (a box has radius 0, a sphere is a point with a radius, a character controller an upright
// segment with a radius), so distances and sweeps between shapes are exact; rotation is ignored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    internal struct Shape
    {
        public Vector3 min, max;
        public float radius;
        public Vector3 center => (min + max) / 2f;
        public Shape(Vector3 min, Vector3 max, float radius) { this.min = min; this.max = max; this.radius = radius; }

        // Negative where the intervals overlap: minus the depth of the overlap.
        static float Gap(float aMin, float aMax, float bMin, float bMax) => Math.Max(bMin - aMax, aMin - bMax);

        /// <summary>Signed distance between the surfaces when this shape is moved by offset; below 0 means overlap.</summary>
        public float Distance(Shape b, Vector3 offset)
        {
            var gap = new Vector3(
                Gap(min.x + offset.x, max.x + offset.x, b.min.x, b.max.x),
                Gap(min.y + offset.y, max.y + offset.y, b.min.y, b.max.y),
                Gap(min.z + offset.z, max.z + offset.z, b.min.z, b.max.z));
            float outside = Vector3.Max(gap, Vector3.zero).magnitude;
            return (outside > 0 ? outside : Math.Max(gap.x, Math.Max(gap.y, gap.z))) - radius - b.radius;
        }

        /// <summary>Distance along a unit direction at which a sweep first touches b; when it starts
        /// inside b, where it leaves it if backfaces is set; null if it doesn't.</summary>
        public float? Sweep(Shape b, Vector3 direction, float maxDistance, bool backfaces)
        {
            Shape a = this;
            Func<float, float> f = t => a.Distance(b, direction * t);
            if (f(0) <= 0)
                return backfaces && f(maxDistance) > 0 ? Bisect(f, 0, maxDistance, false) : null;
            float lo = 0, hi = maxDistance;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            return f(hi) <= 0 ? Bisect(f, 0, hi, true) : null;
        }

        // f changes sign once on [lo, hi]; returns the t on the "inside" side of the crossing.
        static float Bisect(Func<float, float> f, float lo, float hi, bool enter)
        {
            for (int i = 0; i < 60; i++)
            {
                float mid = (lo + hi) / 2;
                if ((f(mid) <= 0) == enter) hi = mid; else lo = mid;
            }
            return enter ? hi : lo;
        }

        public Vector3 ClosestPointTo(Vector3 p)
        {
            Vector3 q = Vector3.Max(min, Vector3.Min(max, p));
            return radius > 0 ? q + (p - q).normalized * radius : q;
        }
    }

    public class Collider : Component
    {
        [NonSerialized] static int nextId;
        [NonSerialized] internal readonly int id = nextId++;
        public bool isTrigger;
        public bool enabled = true;
        internal virtual Shape WorldShape() => default;
        internal bool Live => this != null && enabled && gameObject.activeInHierarchy;
        internal Transform Root { get { Transform t = transform; while (t.parent != null) t = t.parent; return t; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Shape WorldShape()
        {
            Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale) / 2f;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            return new Shape(c - s, c + s, 0);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape WorldShape()
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            return new Shape(c, c, radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
    }

    /// <summary>
    /// Move in this stub only cuts the motion short at the first contact and returns nothing,
    /// whereas Unity's CharacterController.Move slides the rest of the motion along what it hits
    /// and returns CollisionFlags.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Shape WorldShape()
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), half = Math.Max(height * Math.Abs(s.y) / 2f - r, 0);
            return new Shape(c - new Vector3(0, half, 0), c + new Vector3(0, half, 0), r);
        }

        /// <summary>Sweeps the capsule and stops at the first solid collider outside its own hierarchy.</summary>
        public void Move(Vector3 motion) => transform.position += Physics.SweepSolid(new[] { this }, motion);
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public Vector3 linearVelocity;
        /// <summary>
        /// Step never reads angularVelocity, so a body here never turns by it, unlike a Unity
        /// rigidbody.
        /// </summary>
        public Vector3 angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => linearVelocity += mode switch
        {
            ForceMode.Force => force / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force / mass,
            _ => force
        };
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void MoveRotation(Quaternion rot) => rotation = rot;
        public void Move(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    /// <summary>
    /// Only collider is ever set in this stub; Unity's Collision also carries contact points,
    /// relative velocity and impulse.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        const float Skin = 0.001f;
        /// <summary>
        /// Here it makes a ray that starts inside any box, sphere or character controller report
        /// where it leaves; in Unity this setting matters only for mesh colliders.
        /// </summary>
        public static bool queriesHitBackfaces;
        static readonly HashSet<(int, int)> ignored = new();
        static Dictionary<(int, int), (Collider, Collider)> contacts = new();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            var key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }

        /// <summary>
        /// Colliders under one root never interact here, so contacts and solid sweeps skip them
        /// even without a shared rigidbody, while Unity lets colliders in one hierarchy collide
        /// unless a single rigidbody owns them.
        /// </summary>
        static bool Interacts(Collider a, Collider b) =>
            a.Root != b.Root && !ignored.Contains((Math.Min(a.id, b.id), Math.Max(a.id, b.id)));

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction qti) =>
            Component.all.OfType<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && qti == QueryTriggerInteraction.Ignore)).ToArray();

        static RaycastHit[] Cast(Shape shape, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, qti))
            {
                Shape target = c.WorldShape();
                float? t = shape.Sweep(target, direction, maxDistance, queriesHitBackfaces);
                if (t == null) continue;
                Vector3 at = shape.center + direction * t.Value;
                hits.Add(new RaycastHit { point = shape.radius == 0 ? at : target.ClosestPointTo(at), distance = t.Value, collider = c });
            }
            return hits.ToArray();
        }

        static Shape Point(Vector3 p, float radius = 0) => new Shape(p, p, radius);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(Point(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) =>
            Cast(Point(start), end - start, (end - start).magnitude, layerMask, QueryTriggerInteraction.UseGlobal).Length > 0;

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(Point(ray.origin, radius), ray.direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(Point(origin, radius), direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask, QueryTriggerInteraction.UseGlobal).Any(c => Point(position, radius).Distance(c.WorldShape(), Vector3.zero) <= 0);

        /// <summary>How far the movers can go along motion before their first solid collider, stopping just short of it.</summary>
        internal static Vector3 SweepSolid(Collider[] movers, Vector3 motion)
        {
            float length = motion.magnitude;
            if (length < 1e-7f) return Vector3.zero;
            float allowed = length;
            IEnumerable<Collider> solids = Colliders(~0, QueryTriggerInteraction.Ignore);
            foreach (Collider mover in movers)
            {
                Shape shape = mover.WorldShape();
                foreach (Collider c in solids)
                    if (Interacts(mover, c) && shape.Sweep(c.WorldShape(), motion / length, length, false) is float t)
                        allowed = Math.Min(allowed, Math.Max(0, t - Skin));
            }
            return motion * (allowed / length);
        }

        /// <summary>One physics step: rigidbodies fall and move (per axis, stopping and zeroing that
        /// velocity on a hit; a body whose fall was blocked loses horizontal speed to the default
        /// material's friction, 0.6), then contact messages for pairs that began or stopped overlapping.</summary>
        internal static void Step()
        {
            foreach (Rigidbody body in Component.all.OfType<Rigidbody>().Where(b => b != null && b.gameObject.activeInHierarchy).ToArray())
            {
                if (body.useGravity) body.linearVelocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
                Collider[] own = body.gameObject.SelfAndDescendants().SelectMany(g => g.components.OfType<Collider>())
                    .Where(c => c.Live && !c.isTrigger).ToArray();
                Vector3 v = body.linearVelocity;
                bool resting = false;
                for (int axis = 0; axis < 3; axis++)
                {
                    Vector3 step = new Vector3(axis == 0 ? v.x : 0, axis == 1 ? v.y : 0, axis == 2 ? v.z : 0) * Time.fixedDeltaTime;
                    Vector3 moved = SweepSolid(own, step);
                    body.position += moved;
                    if ((moved - step).sqrMagnitude <= 1e-12f) continue;
                    resting |= axis == 1 && step.y < 0;
                    v = new Vector3(axis == 0 ? 0 : v.x, axis == 1 ? 0 : v.y, axis == 2 ? 0 : v.z);
                }
                float speed = new Vector3(v.x, 0, v.z).magnitude, friction = 0.6f * 9.81f * Time.fixedDeltaTime;
                if (resting)
                    v = speed <= friction ? new Vector3(0, v.y, 0) : new Vector3(v.x * (1 - friction / speed), v.y, v.z * (1 - friction / speed));
                body.linearVelocity = v;
            }

            Collider[] all = Colliders(~0, QueryTriggerInteraction.Collide).ToArray();
            Shape[] shapes = all.Select(c => c.WorldShape()).ToArray();
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if (Interacts(all[i], all[j]) && shapes[i].Distance(shapes[j], Vector3.zero) < 0)
                        now[(Math.Min(all[i].id, all[j].id), Math.Max(all[i].id, all[j].id))] = (all[i], all[j]);
            foreach (var pair in now.Where(p => !contacts.ContainsKey(p.Key)).ToArray()) Contact(pair.Value, "Enter");
            foreach (var pair in contacts.Where(p => !now.ContainsKey(p.Key)).ToArray()) Contact(pair.Value, "Exit");
            contacts = now;
        }

        /// <summary>
        /// Only Enter and Exit are sent, with no Stay message on each step as Unity sends; and
        /// pairs with no Rigidbody at all still get messages here, which Unity does not send for
        /// two static colliders.
        /// </summary>
        static void Contact((Collider a, Collider b) pair, string phase)
        {
            bool trigger = pair.a.isTrigger || pair.b.isTrigger;
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
            {
                if (self == null) continue;
                foreach (MonoBehaviour b in self.gameObject.components.OfType<MonoBehaviour>().ToArray())
                    if (b.awoken && !b.destroyed)
                        Messages.Send(b, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? other : new Collision { collider = other });
            }
        }
    }
}
