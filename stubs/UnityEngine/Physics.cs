// Stand-in for the Unity engine's physics queries over the active colliders of the scene, and its
// layer names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
        public Vector3 center;

        /// <summary>Distance from a point to this collider's surface; 0 or less inside.</summary>
        internal abstract float Distance(Vector3 point);
        public abstract Bounds bounds { get; }
        protected Vector3 WorldCenter => transform.position + transform.rotation * center;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Distance(Vector3 point) => Vector3.Distance(point, WorldCenter) - radius;
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * radius * 2);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override float Distance(Vector3 point)
        {
            var d = point - WorldCenter;
            var e = size * 0.5f;
            // The transform's rotation and scale are ignored here, so the box stays axis-aligned;
            // Unity's box collider turns and scales with its transform.
            var q = new Vector3(Math.Abs(d.x) - e.x, Math.Abs(d.y) - e.y, Math.Abs(d.z) - e.z);
            return Vector3.Max(q, Vector3.zero).magnitude + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0);
        }

        public override Bounds bounds => new Bounds(WorldCenter, size);
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override float Distance(Vector3 point)
        {
            float half = Math.Max(0, height * 0.5f - radius);
            // The axis is always the transform's up, while Unity's capsule takes its axis from its
            // direction setting.
            var axis = transform.up;
            var c = WorldCenter;
            float t = Mathf.Clamp(Vector3.Dot(point - c, axis), -half, half);
            return Vector3.Distance(point, c + axis * t) - radius;
        }

        public override Bounds bounds => new Bounds(WorldCenter, new Vector3(radius * 2, height, radius * 2));
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class LayerMask
    {
        private static readonly string[] s_layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece", "terrain",
            "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost", "hitbox", "", "Default_small",
            "", "weapon", "", "", "", "character_net", "character_noenv", "vehicle", "", "", ""
        };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(x => x >= 0).Aggregate(0, (mask, layer) => mask | 1 << layer);
        }
    }

    public static class Physics
    {
        private const float Step = 0.05f;

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0
                && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c => c.Distance(position) <= radius).ToArray();
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            float length = Vector3.Distance(point0, point1);
            int steps = Math.Max(1, (int)Math.Ceiling(length / Step));
            return Colliders(layerMask, queryTriggerInteraction)
                .Where(c => Enumerable.Range(0, steps + 1).Any(i => c.Distance(point0 + (point1 - point0) * ((float)i / steps)) <= radius))
                .ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            direction = direction.normalized;
            var colliders = Colliders(layerMask, queryTriggerInteraction).Where(c => c.Distance(origin) > 0).ToList();
            // Stepping by Step can put the hit up to one step past the surface, and the normal
            // below is the reversed ray; Unity returns the exact surface point and the surface
            // normal.
            for (float t = 0; t <= maxDistance + Step && colliders.Count > 0; t += Step)
            {
                float d = Math.Min(t, maxDistance);
                var hit = colliders.FirstOrDefault(c => c.Distance(origin + direction * d) <= 0);
                if (hit != null)
                {
                    hitInfo = new RaycastHit { point = origin + direction * d, distance = d, collider = hit, normal = -direction };
                    return true;
                }
            }
            return false;
        }
    }
}
