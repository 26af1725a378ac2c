// Stand-in for the Unity engine's colliders, rigidbodies and physics queries (stubs/UnityEngine): queries answer from the colliders' transforms; nothing is simulated; triggers are raised by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
        internal virtual float? Hit(Ray ray) => null;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            var d = Hit(ray);
            hitInfo = d.HasValue && d.Value <= maxDistance ? new RaycastHit { collider = this, distance = d.Value, point = ray.GetPoint(d.Value) } : default;
            return hitInfo.collider != null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            return transform.TransformPoint(new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z)));
        }

        internal override float? Hit(Ray ray)
        {
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1E-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return null;
                    continue;
                }
                float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(a, b));
                far = Mathf.Min(far, Mathf.Max(a, b));
            }
            if (near > far || far < 0f) return null;
            // A ray that starts inside the box is reported as a hit at distance 0 here, while
            // Unity's raycasts ignore colliders that contain the ray's origin.
            return Vector3.Distance(ray.origin, transform.TransformPoint(o + d * Mathf.Max(near, 0f)));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var d = p - WorldCenter;
            return d.magnitude <= WorldRadius ? p : WorldCenter + d.normalized * WorldRadius;
        }

        internal override float? Hit(Ray ray)
        {
            var oc = ray.origin - WorldCenter;
            var b = Vector3.Dot(oc, ray.direction);
            var disc = b * b - (oc.sqrMagnitude - WorldRadius * WorldRadius);
            if (disc < 0f) return null;
            var t = -b - Mathf.Sqrt(disc);
            // From inside the sphere the exit point is reported as a hit, while Unity's raycasts
            // ignore colliders that contain the ray's origin.
            if (t < 0f) t = -b + Mathf.Sqrt(disc);
            return t < 0f ? (float?)null : t;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders() =>
            Runtime.Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, Mathf.Infinity);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => Colliders()
            .Select(c => new { c, d = c.Hit(ray) })
            .Where(h => h.d.HasValue && h.d.Value <= maxDistance)
            .Select(h => new RaycastHit { collider = h.c, distance = h.d.Value, point = ray.GetPoint(h.d.Value) })
            .ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            var hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }
    }
}
