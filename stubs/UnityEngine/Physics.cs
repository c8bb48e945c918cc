// Stand-in for the engine's physics (UnityEngine): colliders as boxes around their shapes,
// trigger and collision messages from overlaps each step, raycasts and linecasts against those
// boxes, and a Rigidbody that integrates forces, gravity and velocity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's physics with each collider reduced to the axis-aligned box around its
    /// rotated, scaled shape. Each step moves rigidbodies and compares overlapping pairs with the
    /// last step's to send messages, and raycasts test the same boxes.
    /// </summary>
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center = Vector3.zero;
        protected abstract Vector3 LocalSize { get; }
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, ls = LocalSize;
                Vector3 half = new Vector3(Mathf.Abs(ls.x * s.x), Mathf.Abs(ls.y * s.y), Mathf.Abs(ls.z * s.z)) * 0.5f;
                Quaternion r = transform.rotation;
                // the box around the rotated box
                Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
                Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                                          Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                                          Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(transform.TransformPoint(center), ext * 2f);
            }
        }
        internal bool Live { get { return enabled && !m_destroyed && gameObject.activeInHierarchy; } }
        /// <summary>
        /// Hits the bounding box, so a sphere or capsule is struck at its box corners too, where
        /// Unity tests the real shape.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            if (!bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, distance = d };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        protected override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        protected override Vector3 LocalSize { get { return Vector3.one * radius * 2f; } }
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        protected override Vector3 LocalSize
        {
            get
            {
                Vector3 s = Vector3.one * radius * 2f;
                s.y = Mathf.Max(height, radius * 2f);
                return s;
            }
        }
    }

    public class CharacterController : CapsuleCollider
    {
        /// <summary>Moves the transform by motion; nothing blocks it.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // Passes through colliders and returns CollisionFlags.None, unlike Unity, which stops
            // at colliders and sets the flags.
            if (!enabled) return CollisionFlags.None;
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true, isKinematic, detectCollisions = true;

        /// <summary>
        /// Treats mass as one, so Force acts as Acceleration and Impulse as VelocityChange, where
        /// Unity divides both by mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force:
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse:
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        /// <summary>Adds the force and the torque it gives about the body's position (unit mass and inertia).</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 at, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            AddForce(force, mode);
            Vector3 torque = Vector3.Cross(at - transform.position, force);
            switch (mode)
            {
                case ForceMode.Force:
                case ForceMode.Acceleration: angularVelocity += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse:
                case ForceMode.VelocityChange: angularVelocity += torque; break;
            }
        }
        internal void Integrate(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            if (useGravity) velocity += Physics.gravity * dt;
            angularVelocity *= Mathf.Clamp01(1f - 0.05f * dt);
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<KeyValuePair<Collider, Collider>> s_touching = new HashSet<KeyValuePair<Collider, Collider>>();

        internal static void Reset() { s_touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Engine.AllComponents().OfType<Rigidbody>()) rb.Integrate(dt);
            Collider[] all = Engine.AllComponents().OfType<Collider>().Where(c => c.Live).ToArray();
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < all.Length; ++i)
                for (int j = i + 1; j < all.Length; ++j)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || !Touches(a, b) || !a.bounds.Intersects(b.bounds)) continue;
                    now.Add(new KeyValuePair<Collider, Collider>(a, b));
                }
            // Sends no OnCollisionExit or Stay messages, which Unity sends, and never pushes solid
            // bodies apart.
            foreach (var p in s_touching.Where(p => !now.Contains(p)).ToArray())
                if (p.Key.isTrigger || p.Value.isTrigger) Message(p, "OnTriggerExit", true);
            foreach (var p in now.Where(p => !s_touching.Contains(p)).ToArray())
                Message(p, p.Key.isTrigger || p.Value.isTrigger ? "OnTriggerEnter" : "OnCollisionEnter", p.Key.isTrigger || p.Value.isTrigger);
            s_touching = now;
        }

        /// <summary>A trigger meets any collider; two solid ones meet when one has a dynamic body that detects collisions.</summary>
        static bool Touches(Collider a, Collider b)
        {
            if (a.isTrigger || b.isTrigger) return true;
            return Dynamic(a) || Dynamic(b);
        }
        static bool Dynamic(Collider c)
        {
            var rb = c.GetComponent<Rigidbody>();
            return rb != null && !rb.isKinematic && rb.detectCollisions;
        }

        static void Message(KeyValuePair<Collider, Collider> p, string message, bool trigger)
        {
            if (!p.Key.Live || !p.Value.Live) return;
            if (trigger)
            {
                Engine.SendToObject(p.Key.gameObject, message, p.Value);
                if (p.Value.Live) Engine.SendToObject(p.Value.gameObject, message, p.Key);
            }
            else
            {
                Engine.SendToObject(p.Key.gameObject, message, new Collision { collider = p.Value });
                Engine.SendToObject(p.Value.gameObject, message, new Collision { collider = p.Key });
            }
        }

        /// <summary>
        /// The default mask -1 takes every layer, where Unity's default skips Ignore Raycast.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Engine.AllComponents().OfType<Collider>())
            {
                RaycastHit h;
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, out h, maxDistance)) continue;
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            }
            return found;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1)
        {
            RaycastHit hit;
            return Raycast(new Ray(start, end - start), out hit, (end - start).magnitude, layerMask);
        }
    }
}
