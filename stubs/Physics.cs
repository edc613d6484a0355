// Stand-in for the Unity engine's 2D physics (namespace UnityEngine), not Unity itself: layers from
// ProjectSettings/TagManager.asset, axis-aligned box colliders, bodies with gravity that are pushed
// out of colliders without a body, queries and trigger messages, only as far as they are called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        private static string[] s_names;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // The project's layer table: the "layers:" list of TagManager.asset, one name per index.
        private static string[] Names => s_names ??= File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
            .SkipWhile(line => line.Trim() != "layers:").Skip(1)
            .TakeWhile(line => line.TrimStart().StartsWith("-"))
            .Select(line => line.Trim().TrimStart('-').Trim()).ToArray();

        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | 1 << i);
    }

    public class PhysicsMaterial2D : Object { }

    // Every collider is the box of its size; offset and size follow the object's scale.
    public class Collider2D : Component
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1f, 1f);
        public bool isTrigger;
        public LayerMask excludeLayers;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds
                {
                    center = transform.position + new Vector3(scale.x * offset.x, scale.y * offset.y),
                    size = new Vector3(Math.Abs(scale.x * size.x), Math.Abs(scale.y * size.y)),
                };
            }
        }
    }

    public class BoxCollider2D : Collider2D { }

    public class CapsuleCollider2D : Collider2D { }

    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;

        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force / mass;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            BoxCastAll(origin, Vector2.zero, 0f, direction, distance, layerMask);

        // The box is swept as a point through each collider grown by half the box; an origin
        // inside counts as a hit at distance 0. Hits come nearest first.
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // angle is ignored, unlike Unity, which rotates the box.
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var collider in Colliders(layerMask))
            {
                Bounds bounds = collider.bounds;
                Vector2 half = ((Vector2)bounds.size + size) / 2f, center = bounds.center;
                float enter = 0f, exit = distance;
                for (int i = 0; i < 2; i++)
                {
                    float low = center[i] - half[i], high = center[i] + half[i];
                    if (dir[i] == 0f)
                    {
                        if (origin[i] < low || origin[i] > high)
                            exit = -1f;
                        continue;
                    }
                    float t1 = (low - origin[i]) / dir[i], t2 = (high - origin[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit)
                    hits.Add(new RaycastHit2D { collider = collider, distance = enter });
            }
            return hits.OrderBy(hit => hit.distance).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Colliders(~0).Where(collider =>
        {
            Bounds bounds = collider.bounds;
            float dx = Math.Max(Math.Abs(point.x - bounds.center.x) - bounds.size.x / 2f, 0f);
            float dy = Math.Max(Math.Abs(point.y - bounds.center.y) - bounds.size.y / 2f, 0f);
            return dx * dx + dy * dy <= radius * radius;
        }).ToArray();

        private static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

        // How deep two boxes overlap on each axis; they overlap when both are above zero.
        private static Vector2 Overlap(Collider2D a, Collider2D b)
        {
            Bounds first = a.bounds, second = b.bounds;
            Vector2 reach = ((Vector2)first.size + (Vector2)second.size) / 2f, apart = first.center - second.center;
            return new Vector2(reach.x - Math.Abs(apart.x), reach.y - Math.Abs(apart.y));
        }

        private static bool Excluded(Collider2D a, Collider2D b) =>
            (a.excludeLayers & 1 << b.gameObject.layer) != 0 || (b.excludeLayers & 1 << a.gameObject.layer) != 0;

        internal static void Clear() => s_touching.Clear();

        /// <summary>
        /// Bodies are pushed only out of colliders without a Rigidbody2D, never out of each other,
        /// and physics materials play no part, unlike Unity.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var all = Colliders(~0).ToList();
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.velocity += Vector2.down * (9.81f * body.gravityScale * dt);
                body.transform.position += (Vector3)(body.velocity * dt);
                foreach (var own in body.gameObject.GetComponents<Collider2D>().Where(c => !c.isTrigger))
                    foreach (var other in all.Where(c => !c.isTrigger && c.attachedRigidbody == null && !Excluded(own, c)))
                    {
                        Vector2 depth = Overlap(own, other);
                        if (depth.x <= 0f || depth.y <= 0f)
                            continue;
                        // Out along the shallower axis, losing the speed into the other collider.
                        int axis = depth.x < depth.y ? 0 : 1;
                        float side = ((Vector2)own.bounds.center)[axis] < ((Vector2)other.bounds.center)[axis] ? -1f : 1f;
                        Vector2 push = Vector2.zero, velocity = body.velocity;
                        push[axis] = side * depth[axis];
                        body.transform.position += (Vector3)push;
                        if (velocity[axis] * side < 0f)
                            velocity[axis] = 0f;
                        body.velocity = velocity;
                    }
            }

            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    Vector2 depth = Overlap(a, b);
                    if (!(a.isTrigger || b.isTrigger) || a.attachedRigidbody == b.attachedRigidbody || depth.x <= 0f || depth.y <= 0f)
                        continue;
                    touching.Add((a, b));
                    if (s_touching.Contains((a, b)))
                        continue;
                    // Only OnTriggerEnter2D is sent; OnTriggerStay2D, OnTriggerExit2D and
                    // collision messages never are, unlike Unity.
                    foreach (var behaviour in a.gameObject.GetComponents<MonoBehaviour>())
                        behaviour.Send("OnTriggerEnter2D", b);
                    foreach (var behaviour in b.gameObject.GetComponents<MonoBehaviour>())
                        behaviour.Send("OnTriggerEnter2D", a);
                }
            s_touching = touching;
        }
    }
}
