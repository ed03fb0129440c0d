// Stand-in for Unity's physics queries and camera: circles in 2D, boxes in 3D, no dynamics, and an
// orthographic camera mapping the world to the stand-in screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>
        /// The centre is the transform's position alone, unlike Unity, where the collider's offset
        /// also moves it and the transform's scale sizes the radius.
        /// </summary>
        internal Vector2 center { get { return transform.position; } }

        public bool OverlapPoint(Vector2 point)
        {
            return Vector2.Distance(point, center) <= radius;
        }

        internal bool Overlaps(CircleCollider2D other)
        {
            return Vector2.Distance(center, other.center) <= radius + other.radius;
        }
    }

    /// <summary>
    /// Holds settings only and nothing moves it, unlike Unity, which simulates the body under
    /// gravity.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public bool isKinematic;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;

        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static IEnumerable<CircleCollider2D> Colliders(int layerMask)
        {
            // Only circle colliders are found, unlike Unity, which queries every 2D collider
            // shape.
            return Host.objects.Where(go => go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
                .SelectMany(go => go.components.OfType<CircleCollider2D>()).Where(c => c.enabled).ToList();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CircleCast(origin, 0f, direction, distance, layerMask);
        }

        /// <summary>
        /// The nearest collider the swept circle meets within distance; one it starts in is hit at its
        /// origin.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            direction = direction.normalized;
            // A miss keeps distance at infinity, unlike Unity, whose miss leaves every field zero.
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (var c in Colliders(layerMask))
            {
                float reach = c.radius + radius, t = 0;
                var m = origin - c.center;
                if (m.magnitude > reach)
                {
                    float b = Vector2.Dot(m, direction), disc = b * b - Vector2.Dot(m, m) + reach * reach;
                    if (b > 0 || disc < 0)
                        continue;
                    t = -b - (float)System.Math.Sqrt(disc);
                }
                if (t > distance || t >= best.distance)
                    continue;
                var normal = (origin + direction * t - c.center).normalized;
                best = new RaycastHit2D { collider = c, distance = t, point = t == 0 && radius == 0 ? origin : c.center + normal * c.radius };
            }
            return best;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).Where(c => Vector2.Distance(point, c.center) <= radius + c.radius).ToArray<Collider2D>();
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Every box the ray enters within maxDistance; as in Unity, a box holding the origin is not hit.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            var boxes = Host.objects.Where(go => go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
                .SelectMany(go => go.components.OfType<BoxCollider>()).Where(b => b.enabled);
            foreach (var box in boxes)
            {
                // The box ignores the transform's rotation and scale, unlike Unity, where both
                // turn and size it.
                var min = box.transform.position + box.center - box.size / 2;
                var max = min + box.size;
                float near = 0, far = maxDistance;
                bool inside = true;
                for (int axis = 0; axis < 3; axis++)
                {
                    float o = Axis(origin, axis), d = Axis(direction, axis), lo = Axis(min, axis), hi = Axis(max, axis);
                    inside &= o > lo && o < hi;
                    if (System.Math.Abs(d) < 1e-6f)
                    {
                        if (o < lo || o > hi)
                            far = -1;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (!inside && near <= far)
                    hits.Add(new RaycastHit { collider = box });
            }
            return hits.ToArray();
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        /// <summary>
        /// Always orthographic and unrotated, unlike Unity, which also maps perspective and turned
        /// cameras.
        /// </summary>
        private float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) * PixelsPerUnit + Screen.width / 2f,
                (position.y - c.y) * PixelsPerUnit + Screen.height / 2f, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) / PixelsPerUnit,
                c.y + (position.y - Screen.height / 2f) / PixelsPerUnit, c.z + position.z);
        }
    }
}
