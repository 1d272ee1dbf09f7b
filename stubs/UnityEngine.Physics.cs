// Stand-in for the Unity engine's 2D physics: box colliders, rigid bodies that fall under gravity
// and rest on static colliders, layers that ignore each other, and the trigger and collision
// messages that overlaps send.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each Step applies gravity and velocity to active bodies, lifts their solid colliders out of
    /// body-less colliders onto the top, and compares this frame's overlapping pairs with the
    /// stored ones. It sends exit messages first and then enter messages, triggers before
    /// collisions. Every collider is an axis-aligned box.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual Vector2 WorldSize => Vector2.zero;
        internal Vector2 WorldCenter
        {
            get { var s = transform.lossyScale; return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 WorldSize
        {
            get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)); }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public bool freezeRotation;

        /// <summary>
        /// Velocity changes at once by force times frame time, with no mass, whereas Unity's
        /// default force mode divides by the body's mass and applies the change during the physics
        /// step.
        /// </summary>
        public void AddForce(Vector2 force) => velocity += force * EngineLoop.FrameTime;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        static readonly bool[,] _ignore = new bool[32, 32];
        static readonly HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();
        const float Touch = 0.001f;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            _ignore[layer1, layer2] = ignore;
            _ignore[layer2, layer1] = ignore;
        }

        internal static void ResetContacts() => _contacts.Clear();

        static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector2 ca = a.WorldCenter, cb = b.WorldCenter, sa = a.WorldSize, sb = b.WorldSize;
            return Mathf.Abs(ca.x - cb.x) <= (sa.x + sb.x) / 2f + Touch && Mathf.Abs(ca.y - cb.y) <= (sa.y + sb.y) / 2f + Touch;
        }

        static bool Live(Collider2D c) => c != null && c.isActiveAndEnabled;

        internal static void Step(float dt)
        {
            var colliders = new List<Collider2D>();
            var bodies = new List<Rigidbody2D>();
            foreach (var go in EngineLoop._objects)
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (var c in go._components)
                {
                    if (c is Collider2D col && col.enabled && !col._destroyed) { colliders.Add(col); }
                    if (c is Rigidbody2D rb && !rb._destroyed) { bodies.Add(rb); }
                }
            }
            var attached = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (var c in colliders) { attached[c] = c.attachedRigidbody; }

            foreach (var rb in bodies)
            {
                rb.velocity += gravity * rb.gravityScale * dt;
                var t = rb.transform;
                t.position += (Vector3)(rb.velocity * dt);
                foreach (var body in rb.gameObject._components)
                {
                    if (!(body is Collider2D bc) || !colliders.Contains(bc) || bc.isTrigger) { continue; }
                    foreach (var s in colliders)
                    {
                        // Only colliders without a rigid body stop a body, and only by lifting it
                        // onto their top. Moving bodies therefore pass through each other and
                        // through walls from the side, unlike Unity's full contact solving.
                        if (s.isTrigger || attached[s] != null || _ignore[s.gameObject.layer, rb.gameObject.layer]) { continue; }
                        Vector2 cb = bc.WorldCenter, cs = s.WorldCenter, sb = bc.WorldSize, ss = s.WorldSize;
                        float top = cs.y + ss.y / 2f, bottom = cb.y - sb.y / 2f;
                        bool overlapX = Mathf.Abs(cb.x - cs.x) < (sb.x + ss.x) / 2f;
                        if (overlapX && bottom < top && cb.y > top)
                        {
                            t.position += new Vector3(0f, top - bottom, 0f);
                            if (rb.velocity.y < 0f) { rb.velocity = new Vector2(rb.velocity.x, 0f); }
                        }
                    }
                }
            }

            var now = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    var ra = attached[a];
                    var rb = attached[b];
                    if ((ra == null && rb == null) || ra == rb) { continue; }
                    if (_ignore[a.gameObject.layer, b.gameObject.layer] || !Overlap(a, b)) { continue; }
                    now.Add((a, b));
                }
            }
            foreach (var pair in new List<(Collider2D, Collider2D)>(_contacts))
            {
                if (!now.Contains(pair))
                {
                    _contacts.Remove(pair);
                    Notify(pair.Item1, pair.Item2, false);
                }
            }
            // Trigger contacts go first, so a shot that collides finds its target already in range.
            foreach (bool triggers in new[] { true, false })
            {
                foreach (var pair in now)
                {
                    if ((pair.Item1.isTrigger || pair.Item2.isTrigger) == triggers && !_contacts.Contains(pair))
                    {
                        _contacts.Add(pair);
                        Notify(pair.Item1, pair.Item2, true);
                    }
                }
            }
        }

        static void Notify(Collider2D a, Collider2D b, bool enter)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            string message = (trigger ? "OnTrigger" : "OnCollision") + (enter ? "Enter2D" : "Exit2D");
            if (!a._destroyed)
            {
                EngineLoop.SendMessage(a.gameObject, message, trigger ? (object)b : new Collision2D { collider = b }, !enter);
            }
            if (!b._destroyed)
            {
                EngineLoop.SendMessage(b.gameObject, message, trigger ? (object)a : new Collision2D { collider = a }, !enter);
            }
        }
    }
}
