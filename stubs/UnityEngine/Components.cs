// Stand-in for the Unity engine, which cannot run here: the camera, box colliders and ray casts,
// a straight-line navigation agent and the sprite and UI components, as far as the game's
// scripts call them. Own code written from those callers; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A box of the given size centred on its object's position.</summary>
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Meets(Ray ray, float maxDistance, out float distance)
        {
            Vector3 min = transform.position - size * 0.5f, max = transform.position + size * 0.5f;
            float near = 0, far = maxDistance;
            bool meets = Slab(ray.origin.x, ray.direction.x, min.x, max.x, ref near, ref far)
                && Slab(ray.origin.y, ray.direction.y, min.y, max.y, ref near, ref far)
                && Slab(ray.origin.z, ray.direction.z, min.z, max.z, ref near, ref far);
            distance = near;
            return meets;
        }

        static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (direction == 0)
                return origin >= min && origin <= max;
            float a = (min - origin) / direction, b = (max - origin) / direction;
            near = Math.Max(near, Math.Min(a, b));
            far = Math.Min(far, Math.Max(a, b));
            return near <= far;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest active collider the ray meets within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (Collider c in Engine.Active<Collider>())
            {
                if (c.Meets(ray, maxDistance, out float d) && d < best)
                {
                    best = d;
                    hitInfo.point = ray.origin + ray.direction * d;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A top-down camera: screen point (x, y) lies straight above world (x, z).</summary>
    public class Camera : Component
    {
        public static Camera main => Engine.Active<Camera>().FirstOrDefault();

        public Ray ScreenPointToRay(Vector3 screenPoint)
        {
            return new Ray(new Vector3(screenPoint.x, transform.position.y, screenPoint.y), new Vector3(0, -1, 0));
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks straight toward its destination at its speed, no path-finding, and stops
    /// on it; velocity is its movement per second.</summary>
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        public Vector3 velocity { get; private set; }
        Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal void Move(float deltaTime)
        {
            velocity = Vector3.zero;
            if (destination == null)
                return;
            Vector3 from = transform.position;
            Vector3 way = destination.Value - from;
            float step = speed * deltaTime;
            if (way.magnitude <= step)
            {
                transform.position = destination.Value;
                destination = null;
            }
            else
                transform.position = from + way * (step / way.magnitude);
            velocity = (transform.position - from) * (1 / deltaTime);
        }
    }
}
