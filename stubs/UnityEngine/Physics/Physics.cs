// Stand-in for Unity physics (Rigidbody, Collider, Physics.gravity): plain and headless. A Rigidbody integrates gravity and forces
// each FixedUpdate (it is driven as a behaviour), tests its colliders against the scene's colliders (world AABBs and spheres),
// sends OnTriggerEnter / OnCollisionEnter once per new contact, and pushes itself out of solid colliders. No rotation, friction or bounce.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Pairs of colliders (by instance id) in contact, so each contact sends its Enter message once.
        internal static readonly HashSet<long> s_Contacts = new HashSet<long>();
    }

    static class Phys
    {
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    /// <summary>
    /// Holds only the other collider, and only internally; Unity's Collision exposes collider,
    /// contact points, impulse and relative velocity.
    /// </summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Collision(Collider collider) { m_Collider = collider; }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool Live => enabled && !m_Destroyed && gameObject.activeInHierarchy;
        internal abstract Bounds WorldBounds { get; }
        /// <summary>For spheres: world centre and radius; boxes answer false.</summary>
        internal virtual bool Sphere(out Vector3 center, out float radius) { center = Vector3.zero; radius = 0; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Contact tests use this axis-aligned box around the rotated corners, so a rotated box
        /// collides as its larger enclosing box; Unity tests the oriented box.
        /// </summary>
        internal override Bounds WorldBounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = transform.TransformPoint(corner);
                    min = Phys.Min(min, p); max = Phys.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool Sphere(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return true;
        }

        internal override Bounds WorldBounds { get { Sphere(out var c, out var r); return new Bounds(c, Vector3.one * (2 * r)); } }
    }

    /// <summary>
    /// A MonoBehaviour here, driven through FixedUpdate; Unity's Rigidbody is a plain Component,
    /// not a behaviour.
    /// </summary>
    public class Rigidbody : MonoBehaviour
    {
        // Contacts stay while the shapes are within this distance, so a body resting on another does not re-enter every step.
        const float Skin = 0.01f;

        [NonSerialized] public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        [NonSerialized] Vector3 force;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: this.force += force / mass; break;
                case ForceMode.Acceleration: this.force += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (!isKinematic)
            {
                if (useGravity) velocity += Physics.gravity * dt;
                velocity += force * dt;
                velocity = Frozen(velocity);
                transform.position += velocity * dt;
            }
            force = Vector3.zero;
            Contacts();
        }

        Vector3 Frozen(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            return v;
        }

        void Contacts()
        {
            var own = new List<Collider>();
            foreach (var c in GetComponentsInChildren<Collider>()) if (c.Live) own.Add(c);
            if (own.Count == 0) return;
            var others = FindObjectsOfType<Collider>();
            foreach (var a in own)
                foreach (var b in others)
                {
                    if (!b.Live || own.Contains(b)) continue;
                    long key = a.GetInstanceID() < b.GetInstanceID() ? ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID() : ((long)b.GetInstanceID() << 32) | (uint)a.GetInstanceID();
                    bool touching = Physics.s_Contacts.Contains(key);
                    Vector3 push = Penetration(a, b, out float gap);
                    // Separating only forgets the pair; no OnTriggerExit or OnCollisionExit is
                    // sent, unlike Unity.
                    if (gap > (touching ? Skin : 0f)) { Physics.s_Contacts.Remove(key); continue; }
                    bool solid = !a.isTrigger && !b.isTrigger;
                    if (solid && !isKinematic && gap < 0f)
                    {
                        push = Frozen(push);
                        transform.position += push;
                        Vector3 n = push.normalized;
                        float into = Vector3.Dot(velocity, n);
                        if (into < 0) velocity -= n * into;
                    }
                    if (touching) continue;
                    Physics.s_Contacts.Add(key);
                    // OnCollisionEnter goes out even when this body is kinematic and the other
                    // collider has no body; Unity sends no collision message between a kinematic
                    // body and a static collider.
                    if (solid) { Send(a, b, "OnCollisionEnter", new Collision(b)); Send(b, a, "OnCollisionEnter", new Collision(a)); }
                    else { Send(a, b, "OnTriggerEnter", b); Send(b, a, "OnTriggerEnter", a); }
                }
        }

        // The message goes to the collider's object and, when the body sits elsewhere, to the body's object.
        static void Send(Collider self, Collider other, string message, object arg)
        {
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.GetComponentInParent<Rigidbody>();
            if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>gap: distance between the shapes (negative when they overlap); returns the move that takes a out of b.</summary>
        static Vector3 Penetration(Collider a, Collider b, out float gap)
        {
            bool sa = a.Sphere(out var ca, out var ra), sb = b.Sphere(out var cb, out var rb);
            if (sa && sb)
            {
                Vector3 d = ca - cb;
                gap = d.magnitude - ra - rb;
                return (d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up) * -gap;
            }
            if (sa || sb)
            {
                Vector3 c = sa ? ca : cb; float r = sa ? ra : rb;
                Bounds box = (sa ? b : a).WorldBounds;
                Vector3 q = Phys.Min(Phys.Max(c, box.min), box.max);
                Vector3 d = c - q;
                Vector3 move;
                if (d.sqrMagnitude > 1e-12f) { gap = d.magnitude - r; move = d.normalized * -gap; }
                else { move = BoxPush(new Bounds(c, Vector3.one * (2 * r)), box, out gap); }
                return sa ? move : -move;
            }
            return BoxPush(a.WorldBounds, b.WorldBounds, out gap);
        }

        static Vector3 BoxPush(Bounds a, Bounds b, out float gap)
        {
            float[] lo = { b.max.x - a.min.x, b.max.y - a.min.y, b.max.z - a.min.z };   // move a up along the axis
            float[] hi = { a.max.x - b.min.x, a.max.y - b.min.y, a.max.z - b.min.z };   // move a down along the axis
            int axis = 0; float best = float.MaxValue, sign = 1;
            gap = float.MinValue;
            for (int i = 0; i < 3; i++)
            {
                gap = Math.Max(gap, -Math.Min(lo[i], hi[i]));
                if (lo[i] < best) { best = lo[i]; axis = i; sign = 1; }
                if (hi[i] < best) { best = hi[i]; axis = i; sign = -1; }
            }
            var move = Vector3.zero;
            if (axis == 0) move.x = sign * best; else if (axis == 1) move.y = sign * best; else move.z = sign * best;
            return move;
        }
    }
}
