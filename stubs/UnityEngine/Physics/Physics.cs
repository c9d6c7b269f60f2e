// Stand-in for UnityEngine's physics: colliders (box, sphere, mesh by its triangles) hit by Physics.Raycast in world
// space with layer masks; a Rigidbody keeps its values and moves by its velocity; touching colliders send the collision
// messages; there is no other simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider()
        {
            s_All.Add(this);
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public Bounds bounds
        {
            get { return Geometry.TransformBounds(LocalBounds(), transform.localToWorldMatrix); }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        // Le point du collider le plus proche de p, dans son espace local (pour un maillage, celui de sa boîte).
        internal virtual Vector3 LocalClosestPoint(Vector3 p)
        {
            return LocalBounds().ClosestPoint(p);
        }

        // Intersection dans l'espace local du collider ; t est le paramètre du rayon local.
        internal virtual bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            return false;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!bounds.IntersectRay(ray) && !bounds.Contains(ray.origin))
            {
                return false;
            }
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Matrix4x4 toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 d = toLocal.MultiplyVector(ray.direction);
            if (!LocalRaycast(o, d, out float t, out Vector3 n) || t < 0f)
            {
                return false;
            }
            Vector3 point = toWorld.MultiplyPoint3x4(o + d * t);
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit
            {
                point = point,
                normal = toLocal.transpose.MultiplyVector(n).normalized,
                distance = distance,
                m_Collider = this
            };
            return true;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Comme dans Unity, une boite ajoutee a un objet qui porte un mesh en prend les bornes.
        internal void FitMesh()
        {
            foreach (Component c in m_GameObject.m_Components)
            {
                if (c is MeshFilter filter && filter.sharedMesh != null)
                {
                    center = filter.sharedMesh.bounds.center;
                    size = filter.sharedMesh.bounds.size;
                }
            }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, size);
        }

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            normal = Vector3.zero;
            t = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(direction[axis]) < 1e-12f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis];
                float t2 = (max[axis] - origin[axis]) / direction[axis];
                float sign = -1f;
                if (direction[axis] < 0f)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            // Comme Unity, un rayon qui part de l'intérieur ne touche pas ce collider.
            t = tMin;
            return tMin >= 0f;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, Vector3.one * radius * 2f);
        }

        internal override Vector3 LocalClosestPoint(Vector3 p)
        {
            return center + Vector3.ClampMagnitude(p - center, radius);
        }

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            Vector3 oc = origin - center;
            float a = Vector3.Dot(direction, direction);
            float b = 2f * Vector3.Dot(oc, direction);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - 4f * a * c;
            t = 0f;
            normal = Vector3.zero;
            if (disc < 0f || a == 0f)
            {
                return false;
            }
            float sq = Mathf.Sqrt(disc);
            t = (-b - sq) / (2f * a);
            normal = (origin + direction * t - center).normalized;
            return t >= 0f;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        }

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]];
                Vector3 e1 = v[tris[i + 1]] - a;
                Vector3 e2 = v[tris[i + 2]] - a;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f)
                {
                    continue;
                }
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(direction, q) / det;
                if (w < 0f || u + w > 1f)
                {
                    continue;
                }
                float hit = Vector3.Dot(e2, q) / det;
                // Comme Unity, une face n'est touchée que du côté de sa normale (ordre horaire des sommets).
                Vector3 n = Vector3.Cross(e1, e2);
                // With convex set, this still tests the mesh's own triangles, now from both sides,
                // whereas Unity builds a convex hull of the mesh, so a concave mesh marked convex
                // is hit differently.
                if (hit >= 0f && hit < t && (convex || Vector3.Dot(n, direction) < 0f))
                {
                    t = hit;
                    normal = n.normalized;
                }
            }
            return !float.IsPositiveInfinity(t);
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out RaycastHit hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray, out RaycastHit hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = default(RaycastHit);
            if (hits.Length == 0)
            {
                return false;
            }
            hitInfo = hits[0];
            foreach (RaycastHit h in hits)
            {
                if (h.distance < hitInfo.distance)
                {
                    hitInfo = h;
                }
            }
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            foreach (Collider c in Collider.s_All.ToArray())
            {
                if (c.m_GameObject == null || !c.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out RaycastHit hit, maxDistance))
                {
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        private static readonly List<Rigidbody> s_All = new List<Rigidbody>();

        public Rigidbody()
        {
            s_All.Add(this);
        }

        // A chaque pas fixe, comme Unity : la vitesse perd drag x dt de sa valeur, puis le corps avance de v x dt sur ses axes libres.
        static Rigidbody()
        {
            Engine.FixedStep += () =>
            {
                s_All.RemoveAll(b => b.m_Destroyed);
                foreach (Rigidbody body in s_All.ToArray())
                {
                    // This step reads only velocity, drag and constraints. Gravity never changes
                    // the velocity, the body never rotates, and it passes through other colliders,
                    // whereas Unity pulls a body that uses gravity downward and stops it at
                    // contacts.
                    if (body.m_GameObject != null && body.m_GameObject.activeInHierarchy && !body.isKinematic && body.velocity != Vector3.zero)
                    {
                        Vector3 v = body.velocity = body.velocity * Mathf.Max(0f, 1f - body.drag * Time.fixedDeltaTime);
                        RigidbodyConstraints c = body.constraints;
                        Vector3 step = new Vector3(
                            (c & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
                            (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
                            (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);
                        body.transform.position += step * Time.fixedDeltaTime;
                    }
                }
                Contacts.Step();
            };
        }
    }

    // L'autre collider touché, et son Rigidbody s'il en a un (c'est alors lui que nomment gameObject et transform).
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }

        public GameObject gameObject
        {
            get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; }
        }

        public Transform transform
        {
            get { return gameObject != null ? gameObject.transform : null; }
        }
    }

    // Après chaque pas, comme Unity : OnCollisionEnter, OnCollisionStay et OnCollisionExit aux scripts d'un collider et de son
    // Rigidbody quand il commence à toucher un autre collider, le touche ou cesse de le toucher (boîtes englobantes qui se
    // rencontrent, une sphère n'atteignant que sa boule), si l'un des deux porte un Rigidbody dynamique ; un maillage concave
    // n'a pas de contact sur un corps dynamique.
    internal static class Contacts
    {
        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Trigger colliders never count as live, so a trigger makes no contacts and no
        /// OnTriggerEnter, OnTriggerStay or OnTriggerExit is ever sent, whereas Unity sends those
        /// messages when a trigger meets another collider and one of the two has a Rigidbody.
        /// </summary>
        private static bool Live(Collider c)
        {
            return !c.m_Destroyed && c.enabled && !c.isTrigger && c.m_GameObject != null && c.m_GameObject.activeInHierarchy;
        }

        private static bool Solid(Collider c, bool dynamic)
        {
            return !(c is MeshCollider mesh) || mesh.convex || !dynamic;
        }

        internal static void Step()
        {
            List<Collider> live = Collider.s_All.FindAll(Live);
            Rigidbody[] bodies = new Rigidbody[live.Count];
            bool[] dynamic = new bool[live.Count];
            Bounds[] bounds = new Bounds[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                dynamic[i] = bodies[i] != null && !bodies[i].isKinematic;
                bounds[i] = live[i].bounds;
            }
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!dynamic[i] || !Solid(live[i], true))
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    if ((!dynamic[j] || j > i) && bodies[i] != bodies[j] && Solid(live[j], dynamic[j])
                        && bounds[i].Intersects(bounds[j]) && Reach(live[i], live[j]))
                    {
                        touching.Add((live[i], live[j]));
                    }
                }
            }
            foreach ((Collider a, Collider b) in touching)
            {
                string message = s_Touching.Contains((a, b)) || s_Touching.Contains((b, a)) ? "OnCollisionStay" : "OnCollisionEnter";
                Send(a, b, message);
                Send(b, a, message);
            }
            foreach ((Collider a, Collider b) in s_Touching)
            {
                if (!touching.Contains((a, b)) && !touching.Contains((b, a)))
                {
                    Send(a, b, "OnCollisionExit");
                    Send(b, a, "OnCollisionExit");
                }
            }
            s_Touching = touching;
        }

        // Une sphère ne touche que ce qu'elle atteint : le point de l'autre collider le plus proche de son centre, à moins de
        // son rayon (mis à la plus grande échelle, comme Unity).
        private static bool Reach(Collider a, Collider b)
        {
            SphereCollider sphere = a as SphereCollider ?? b as SphereCollider;
            if (sphere == null)
            {
                return true;
            }
            Collider other = sphere == a ? b : a;
            Vector3 c = sphere.transform.TransformPoint(sphere.center);
            Vector3 s = sphere.transform.lossyScale;
            float r = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 closest = other.transform.TransformPoint(other.LocalClosestPoint(other.transform.InverseTransformPoint(c)));
            return Vector3.Distance(c, closest) <= r;
        }

        // Comme Unity, les scripts désactivés reçoivent aussi ces messages.
        private static void Send(Collider self, Collider other, string message)
        {
            if (!Live(self))
            {
                return;
            }
            Collision collision = new Collision { collider = other, rigidbody = other.attachedRigidbody };
            Rigidbody body = self.attachedRigidbody;
            foreach (GameObject target in body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
            {
                foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                {
                    Messages.Invoke(mb, message, collision);
                }
            }
        }
    }
}
