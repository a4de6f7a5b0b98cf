// Stand-in for the Unity engine's 2D physics: a plain simulation that lets the bonus games run.
// Gravity, drag, angular drag, sleeping, box and circle colliders, trigger enter/stay and collision-enter
// callbacks, run on each fixed step by EngineHost. Not Box2D: contacts are resolved by pushing a moving
// circle or box out along the shortest axis and removing the velocity into the contact.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public static float angularSleepTolerance = 2f;
        public static float linearSleepTolerance = 0.01f;
        public static float timeToSleep = 0.5f;
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineHost.PhysicsStep += Step;
        }
        internal static void Unhook() { hooked = false; touching.Clear(); }

        static IEnumerable<T> live<T>() where T : Component
        {
            return EngineHost.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
        }

        public static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var bodies = live<Rigidbody2D>().ToList();
            foreach (var rb in bodies) rb.integrate(dt);
            var cols = live<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    if (a.attachedRigidbody == b.attachedRigidbody && a.attachedRigidbody != null) continue;
                    bool aMoves = a.attachedRigidbody != null && a.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic;
                    bool bMoves = b.attachedRigidbody != null && b.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic;
                    if (!aMoves && !bMoves) continue;
                    Vector2 push;
                    if (!Collider2D.Overlap(a, b, out push)) continue;
                    var key = (a, b);
                    now.Add(key);
                    bool first = !touching.Contains(key);
                    if (a.isTrigger || b.isTrigger)
                    {
                        string msg = first ? "OnTriggerEnter2D" : "OnTriggerStay2D";
                        EngineHost.SendPhysicsMessage(a.gameObject, msg, b);
                        EngineHost.SendPhysicsMessage(b.gameObject, msg, a);
                        continue;
                    }
                    // push moves b out of a.
                    if (aMoves && bMoves) { a.attachedRigidbody.resolve(-push * 0.5f); b.attachedRigidbody.resolve(push * 0.5f); }
                    else if (bMoves) b.attachedRigidbody.resolve(push);
                    else a.attachedRigidbody.resolve(-push);
                    if (first)
                    {
                        EngineHost.SendPhysicsMessage(a.gameObject, "OnCollisionEnter2D", new Collision2D(b));
                        EngineHost.SendPhysicsMessage(b.gameObject, "OnCollisionEnter2D", new Collision2D(a));
                    }
                }
            touching.Clear();
            touching.UnionWith(now);
            foreach (var rb in bodies) rb.checkSleep(dt);
        }
    }

    public class Rigidbody2D : Component
    {
        Vector2 vel;
        float angVel;
        float sleepTimer;
        bool sleeping;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float mass = 1f;
        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public bool freezeRotation;

        public Rigidbody2D() { Physics2D.Hook(); }

        public Vector2 velocity { get { return vel; } set { vel = value; WakeUp(); } }
        /// <summary>Degrees per second; reads exactly 0 once asleep.</summary>
        public float angularVelocity { get { return sleeping ? 0f : angVel; } set { angVel = value; WakeUp(); } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.rotation.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0, 0, value); } }
        public bool IsSleeping() { return sleeping; }
        public void Sleep() { sleeping = true; vel = Vector2.zero; angVel = 0; }
        public void WakeUp() { sleeping = false; sleepTimer = 0; }
        public void AddForce(Vector2 f) { AddForce(f, ForceMode2D.Force); }
        public void AddForce(Vector2 f, ForceMode2D mode)
        {
            vel += mode == ForceMode2D.Impulse ? f / mass : f * (Time.fixedDeltaTime / mass);
            WakeUp();
        }

        internal void integrate(float dt)
        {
            // Kinematic bodies are skipped, so a kinematic body given a velocity stays where it
            // is. Unity moves a kinematic Rigidbody2D by its velocity, though gravity and forces
            // do not act on it.
            if (sleeping || bodyType != RigidbodyType2D.Dynamic) return;
            vel += Physics2D.gravity * gravityScale * dt;
            vel *= 1f / (1f + dt * drag);
            angVel *= 1f / (1f + dt * angularDrag);
            if (freezeRotation) angVel = 0;
            position += vel * dt;
            if (angVel != 0) rotation = rotation + angVel * dt;
        }

        /// <summary>After the contacts are resolved: a body that stayed still long enough falls asleep.</summary>
        internal void checkSleep(float dt)
        {
            if (sleeping || bodyType != RigidbodyType2D.Dynamic) return;
            if (vel.magnitude < Physics2D.linearSleepTolerance && Mathf.Abs(angVel) < Physics2D.angularSleepTolerance)
            {
                if ((sleepTimer += dt) >= Physics2D.timeToSleep) Sleep();
            }
            else sleepTimer = 0;
        }

        internal void resolve(Vector2 push)
        {
            position += push;
            var n = push.normalized;
            float into = Vector2.Dot(vel, n);
            if (into < 0) vel -= n * into;
            // Rolling along a contact slows down as friction would.
            vel *= 0.98f;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        internal Vector2 center { get { return transform.TransformPoint(offset); } }
        internal virtual Vector2 halfExtents { get { return Vector2.zero; } }

        /// <summary>True when the two overlap; push is how far b must move to leave a.</summary>
        internal static bool Overlap(Collider2D a, Collider2D b, out Vector2 push)
        {
            push = Vector2.zero;
            var ca = a as CircleCollider2D; var cb = b as CircleCollider2D;
            if (ca != null && cb != null)
            {
                var d = cb.center - ca.center;
                float r = ca.worldRadius + cb.worldRadius, m = d.magnitude;
                if (m >= r) return false;
                push = (m < 1e-5f ? Vector2.up : d / m) * (r - m);
                return true;
            }
            if (ca != null || cb != null)
            {
                var circle = ca ?? cb; var box = ca != null ? b : a;
                var he = box.halfExtents; var bc = box.center; var cc = circle.center;
                var closest = new Vector2(Mathf.Clamp(cc.x, bc.x - he.x, bc.x + he.x), Mathf.Clamp(cc.y, bc.y - he.y, bc.y + he.y));
                var d = cc - closest; float m = d.magnitude, r = circle.worldRadius;
                if (m >= r) return false;
                Vector2 outDir;
                if (m > 1e-5f) outDir = d / m * (r - m);
                else
                {
                    float dx = he.x - Mathf.Abs(cc.x - bc.x) + r, dy = he.y - Mathf.Abs(cc.y - bc.y) + r;
                    outDir = dx < dy ? new Vector2(Mathf.Sign(cc.x - bc.x) * dx, 0) : new Vector2(0, Mathf.Sign(cc.y - bc.y) * dy);
                }
                // outDir moves the circle away from the box.
                push = ca != null ? -outDir : outDir;
                return true;
            }
            var ea = a.halfExtents; var eb = b.halfExtents; var dd = b.center - a.center;
            float ox = ea.x + eb.x - Mathf.Abs(dd.x), oy = ea.y + eb.y - Mathf.Abs(dd.y);
            if (ox <= 0 || oy <= 0) return false;
            push = ox < oy ? new Vector2(Mathf.Sign(dd.x) * ox, 0) : new Vector2(0, Mathf.Sign(dd.y) * oy);
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        /// <summary>
        /// The box ignores the transform's rotation and stays aligned to the axes. In Unity, a
        /// BoxCollider2D turns with its object.
        /// </summary>
        internal override Vector2 halfExtents { get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float worldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        internal override Vector2 halfExtents { get { return new Vector2(worldRadius, worldRadius); } }
    }

    public class Collision2D
    {
        public Collision2D(Collider2D other) { collider = other; }
        public Collider2D collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
    }

    /// <summary>The 3D collider: only its switch is used, for mouse taps.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; set; }
    }
}
