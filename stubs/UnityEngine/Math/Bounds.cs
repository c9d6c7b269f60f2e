// Stand-in for UnityEngine.Bounds (Unity's axis-aligned bounding box), written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>, IFormattable
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size
        {
            get => m_Extents * 2f;
            set => m_Extents = value * 0.5f;
        }

        public Vector3 extents
        {
            get => m_Extents;
            set => m_Extents = value;
        }

        public Vector3 min
        {
            get => m_Center - m_Extents;
            set => SetMinMax(value, max);
        }

        public Vector3 max
        {
            get => m_Center + m_Extents;
            set => SetMinMax(min, value);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.m_Center - bounds.m_Extents);
            Encapsulate(bounds.m_Center + bounds.m_Extents);
        }

        public void Expand(float amount)
        {
            amount *= 0.5f;
            m_Extents += new Vector3(amount, amount, amount);
        }

        public void Expand(Vector3 amount)
        {
            m_Extents += amount * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x
                && point.y >= lo.y && point.y <= hi.y
                && point.z >= lo.z && point.z <= hi.z;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 aMin = min, aMax = max, bMin = bounds.min, bMax = bounds.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x
                && aMin.y <= bMax.y && aMax.y >= bMin.y
                && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public bool IntersectRay(Ray ray, out float distance)
        {
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            Vector3 lo = min;
            Vector3 hi = max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-12f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float inv = 1f / direction[i];
                float t0 = (lo[i] - origin[i]) * inv;
                float t1 = (hi[i] - origin[i]) * inv;
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }
                tMin = Math.Max(tMin, t0);
                tMax = Math.Min(tMax, t1);
                if (tMin > tMax)
                {
                    distance = 0f;
                    return false;
                }
            }
            if (tMax < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = tMin;
            return true;
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Min(Vector3.Max(point, min), max);

        public float SqrDistance(Vector3 point) => (ClosestPoint(point) - point).sqrMagnitude;

        public static bool operator ==(Bounds lhs, Bounds rhs) => lhs.m_Center == rhs.m_Center && lhs.m_Extents == rhs.m_Extents;
        public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);

        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Center, m_Extents);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F2";
            }
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            return "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
        }
    }
}
