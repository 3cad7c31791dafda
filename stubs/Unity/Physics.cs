// Stand-in for the Unity engine (UnityEngine), not the engine. This file: physics queries and trigger
// messages over box colliders (oriented boxes); a sphere cast widens each box by the radius, without
// rounding its edges. Also the camera's screen ray.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };

        public static int NameToLayer(string layerName) => EngineHost.LayerNames.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal void World(out Vector3 worldCenter, out Vector3 halfExtents, out Quaternion rotation)
        {
            worldCenter = transform.TransformPoint(center);
            var half = Vector3.Scale(size * 0.5f, transform.lossyScale);
            halfExtents = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            rotation = transform.rotation;
        }
    }

    public static class Physics
    {
        internal static HashSet<(BoxCollider, BoxCollider)> touching = new();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c =>
            {
                c.World(out var otherCenter, out var otherHalf, out var otherRotation);
                return Overlap(center, halfExtents, orientation, otherCenter, otherHalf, otherRotation);
            }).ToArray();

        private static IEnumerable<BoxCollider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            EngineHost.objects.Where(o => o.Live && (layerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.components.OfType<BoxCollider>())
                .Where(c => c.enabled && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        private static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hitInfo = default;
            foreach (var c in Colliders(layerMask, query))
            {
                c.World(out var center, out var half, out var rotation);
                if (RayBox(ray, center, half + Vector3.one * radius, rotation, out float distance, out var normal)
                    && distance <= maxDistance && (hitInfo.collider is null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = distance, normal = normal, point = ray.origin + ray.direction * distance - normal * radius };
            }
            return hitInfo.collider is not null;
        }

        /// <summary>Where a ray enters an oriented box; a ray that starts inside does not hit it.</summary>
        private static bool RayBox(Ray ray, Vector3 center, Vector3 half, Quaternion rotation, out float distance, out Vector3 normal)
        {
            var inverse = Quaternion.Inverse(rotation);
            Vector3 o = inverse * (ray.origin - center), d = inverse * ray.direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            distance = 0f;
            normal = default;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (Mathf.Abs(o[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            if (near > far || near < 0f) return false;
            var local = Vector3.zero;
            local[axis] = d[axis] > 0f ? -1f : 1f;
            distance = near;
            normal = rotation * local;
            return true;
        }

        /// <summary>Separating-axis test of two oriented boxes; boxes whose faces only touch don't overlap.</summary>
        private static bool Overlap(Vector3 centerA, Vector3 halfA, Quaternion rotationA, Vector3 centerB, Vector3 halfB, Quaternion rotationB)
        {
            Vector3[] a = Axes(rotationA), b = Axes(rotationB);
            var between = centerB - centerA;
            foreach (var axis in a.Concat(b).Concat(a.SelectMany(x => b.Select(y => Vector3.Cross(x, y)))))
            {
                if (axis.sqrMagnitude < 1e-6f) continue;
                var n = axis.normalized;
                if (Mathf.Abs(Vector3.Dot(between, n)) >= Reach(a, halfA, n) + Reach(b, halfB, n) - 1e-4f) return false;
            }
            return true;
        }

        private static Vector3[] Axes(Quaternion r) => new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };

        private static float Reach(Vector3[] axes, Vector3 half, Vector3 n) =>
            Mathf.Abs(Vector3.Dot(axes[0], n)) * half.x + Mathf.Abs(Vector3.Dot(axes[1], n)) * half.y + Mathf.Abs(Vector3.Dot(axes[2], n)) * half.z;

        /// <summary>Sends OnTriggerEnter/OnTriggerExit for the pairs, with a trigger, that began or stopped overlapping.</summary>
        internal static void UpdateTriggers()
        {
            var all = Colliders(~0, QueryTriggerInteraction.Collide).ToList();
            var boxes = all.Select(c =>
            {
                c.World(out var center, out var half, out var rotation);
                return (center, half, rotation);
            }).ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            // Pairs are tested with no Rigidbody involved; Unity only sends trigger messages when
            // at least one of the two colliders' objects has a Rigidbody.
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger)
                        && Overlap(boxes[i].center, boxes[i].half, boxes[i].rotation, boxes[j].center, boxes[j].half, boxes[j].rotation))
                        now.Add((all[i], all[j]));
            foreach (var (a, b) in now.Except(touching).ToList())
            {
                Notify(a, "OnTriggerEnter", b);
                Notify(b, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in touching.Except(now).Where(p => p.Item1 && p.Item2).ToList())
            {
                Notify(a, "OnTriggerExit", b);
                Notify(b, "OnTriggerExit", a);
            }
            touching = now;
        }

        private static void Notify(Collider target, string message, Collider other)
        {
            foreach (var b in target.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (b.awoken) EngineHost.Send(b, message, other);
        }
    }

    /// <summary>
    /// Camera.main here takes the first live, enabled camera whatever its tag; Unity's Camera.main
    /// only returns an enabled camera tagged MainCamera.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first live, enabled camera.</summary>
        public static Camera main => EngineHost.objects.Where(o => o.Live).SelectMany(o => o.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * position.x / Screen.width - 1f) * tan * aspect, (2f * position.y / Screen.height - 1f) * tan, 1f);
            // The ray starts at the camera's own position and ignores position.z; Unity's
            // ScreenPointToRay starts the ray on the near clip plane and follows the camera's
            // actual projection, including orthographic mode.
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
