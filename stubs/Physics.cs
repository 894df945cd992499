// Stand-in for the Unity engine (not Unity itself): colliders in world space (box, sphere,
// upright capsule, character controller), Physics.OverlapSphere, Physics.Raycast, gravity and
// CharacterController.Move standing on the ground. No rigid bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        /// <summary>
        /// Distance from a world point to the shape, 0 inside it.
        /// </summary>
        internal abstract float DistanceTo(Vector3 point);

        /// <summary>
        /// Points of the shape's core and the radius around them that the shape covers.
        /// </summary>
        internal abstract Vector3[] Core(out float radius);

        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

        internal static bool Overlap(Collider a, Collider b)
        {
            if (a is BoxCollider && b is BoxCollider)
            {
                // Two boxes count as overlapping here only when one of the 27 sampled points of
                // either box (corners, edge and face centres, centre) lies inside the other. Boxes
                // that cross with none of those points inside each other report no overlap, unlike
                // Unity's exact test.
                return a.Core(out _).Any(p => b.DistanceTo(p) <= 0f) || b.Core(out _).Any(p => a.DistanceTo(p) <= 0f);
            }
            if (a is BoxCollider) (a, b) = (b, a);
            // For other pairs, a sphere of the core radius around each core point of a is tested
            // against b. This is exact when a is a sphere, but a capsule is reduced to nine
            // spheres along its segment, so a graze between them can be missed.
            Vector3[] core = a.Core(out float radius);
            return core.Any(p => b.DistanceTo(p) <= radius);
        }

        internal static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, direction);
            float c = Vector3.Dot(m, m) - radius * radius;
            distance = 0f;
            if (c > 0f && b > 0f) return false;
            float discriminant = b * b - c;
            if (discriminant < 0f) return false;
            distance = -b - (float)Math.Sqrt(discriminant);
            // A ray starting inside the shape does not hit it.
            return distance >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        private Vector3 WorldCenter => transform.TransformPoint(center);

        private Vector3 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Math.Abs(s.x) * size.x, Math.Abs(s.y) * size.y, Math.Abs(s.z) * size.z) * 0.5f;
            }
        }

        internal override float DistanceTo(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - WorldCenter);
            Vector3 h = HalfExtents;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return (local - clamped).magnitude;
        }

        internal override Vector3[] Core(out float radius)
        {
            radius = 0f;
            Vector3 h = HalfExtents;
            Quaternion rotation = transform.rotation;
            Vector3 c = WorldCenter;
            List<Vector3> points = new List<Vector3>();
            for (int i = -1; i <= 1; i++)
                for (int j = -1; j <= 1; j++)
                    for (int k = -1; k <= 1; k++)
                        points.Add(c + rotation * new Vector3(h.x * i, h.y * j, h.z * k));
            return points.ToArray();
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Quaternion rotation = transform.rotation;
            Quaternion inverse = Quaternion.Inverse(rotation);
            Vector3 o = inverse * (origin - WorldCenter);
            Vector3 d = inverse * direction;
            Vector3 h = HalfExtents;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { h.x, h.y, h.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            float sign = 0f;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (Math.Abs(os[i]) > hs[i]) return false;
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i];
                float t2 = (hs[i] - os[i]) / ds[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                    sign = ds[i] > 0f ? -1f : 1f;
                }
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f) return false;
            distance = near;
            Vector3 localNormal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = rotation * localNormal;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override float DistanceTo(Vector3 point)
        {
            return Math.Max(0f, Vector3.Distance(point, transform.TransformPoint(center)) - WorldRadius);
        }

        internal override Vector3[] Core(out float r)
        {
            r = WorldRadius;
            return new[] { transform.TransformPoint(center) };
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            bool hit = RaySphere(origin, direction, c, WorldRadius, out distance);
            normal = hit ? (origin + direction * distance - c).normalized : Vector3.zero;
            return hit;
        }
    }

    /// <summary>
    /// An upright capsule: a segment along the object's up axis with a radius around it.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override float DistanceTo(Vector3 point) => Capsule.DistanceTo(this, center, radius, height, point);

        internal override Vector3[] Core(out float r) => Capsule.Core(this, center, radius, height, out r);

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) => Capsule.Raycast(this, center, radius, height, origin, direction, out distance, out normal);
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        public bool isGrounded { get; private set; }

        internal override float DistanceTo(Vector3 point) => Capsule.DistanceTo(this, center, radius, height, point);

        internal override Vector3[] Core(out float r) => Capsule.Core(this, center, radius, height, out r);

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) => Capsule.Raycast(this, center, radius, height, origin, direction, out distance, out normal);

        /// <summary>
        /// Moves by motion, then stands on the first solid collider under the capsule instead of
        /// sinking into it. isGrounded tells whether it touched one in this move.
        /// </summary>
        public void Move(Vector3 motion)
        {
            // The motion is applied here without any sweep, so walls and ceilings do not stop it.
            // Unity's Move slides along colliders and returns CollisionFlags, while this returns
            // nothing.
            transform.position += motion;
            float halfHeight = height * 0.5f * Math.Abs(transform.lossyScale.y);
            Vector3 top = transform.TransformPoint(center) + Vector3.up * halfHeight;
            // Ground is found with a single vertical ray from the top of the capsule's centre,
            // reaching 0.05 past its bottom, so ground under only part of the capsule is missed.
            // If the bottom ends 0.3 below a hit at y 0, the object is raised by 0.3.
            bool hit = Physics.Cast(top, Vector3.down, 2f * halfHeight + 0.05f, ~0, c => !c.isTrigger && c.gameObject != gameObject, out RaycastHit ground);
            float bottom = top.y - 2f * halfHeight;
            isGrounded = hit && bottom <= ground.point.y + 0.02f;
            if (hit && bottom < ground.point.y)
            {
                transform.position += Vector3.up * (ground.point.y - bottom);
            }
        }
    }

    internal static class Capsule
    {
        private static void Segment(Collider c, Vector3 center, float radius, float height, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = c.transform.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, height * 0.5f * Math.Abs(s.y) - r);
            Vector3 up = c.transform.rotation * Vector3.up;
            Vector3 mid = c.transform.TransformPoint(center);
            a = mid + up * half;
            b = mid - up * half;
        }

        private static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            if (lengthSquared < 1e-10f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSquared);
        }

        internal static float DistanceTo(Collider c, Vector3 center, float radius, float height, Vector3 point)
        {
            Segment(c, center, radius, height, out Vector3 a, out Vector3 b, out float r);
            return Math.Max(0f, Vector3.Distance(point, Closest(a, b, point)) - r);
        }

        internal static Vector3[] Core(Collider c, Vector3 center, float radius, float height, out float r)
        {
            Segment(c, center, radius, height, out Vector3 a, out Vector3 b, out r);
            Vector3[] points = new Vector3[9];
            for (int i = 0; i < points.Length; i++) points[i] = Vector3.Lerp(a, b, i / 8f);
            return points;
        }

        internal static bool Raycast(Collider c, Vector3 center, float radius, float height, Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Segment(c, center, radius, height, out Vector3 a, out Vector3 b, out float r);
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            foreach (Vector3 end in new[] { a, b })
            {
                if (Collider.RaySphere(origin, direction, end, r, out float t) && t < distance)
                {
                    distance = t;
                    normal = (origin + direction * t - end).normalized;
                }
            }
            Vector3 axis = b - a;
            float length = axis.magnitude;
            if (length > 1e-6f)
            {
                axis /= length;
                Vector3 m = origin - a;
                Vector3 dPerp = direction - axis * Vector3.Dot(direction, axis);
                Vector3 mPerp = m - axis * Vector3.Dot(m, axis);
                float qa = Vector3.Dot(dPerp, dPerp), qb = 2f * Vector3.Dot(mPerp, dPerp), qc = Vector3.Dot(mPerp, mPerp) - r * r;
                float discriminant = qb * qb - 4f * qa * qc;
                if (qa > 1e-8f && discriminant >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(discriminant)) / (2f * qa);
                    float along = Vector3.Dot(m + direction * t, axis);
                    if (t >= 0f && along >= 0f && along <= length && t < distance)
                    {
                        distance = t;
                        normal = (mPerp + dPerp * t).normalized;
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed here, whereas Unity's Physics.gravity can be set.
        /// </summary>
        public static Vector3 gravity => new Vector3(0f, -9.81f, 0f);

        private static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Engine.LiveColliders()
                .Where(c => InMask(c, layerMask) && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                .Where(c => c.DistanceTo(position) <= radius)
                .ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask, c => true, out hitInfo);
        }

        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Func<Collider, bool> accept, out RaycastHit hitInfo)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Engine.LiveColliders().Where(c => InMask(c, layerMask) && accept(c)).ToList())
            {
                if (c.Raycast(origin, direction, out float distance, out Vector3 normal) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal };
                }
            }
            return found;
        }
    }
}
