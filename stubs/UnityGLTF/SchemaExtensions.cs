// Stand-in for UnityGLTF.Extensions.SchemaExtensions: conversions between glTF's right-handed space and Unity's left-handed one (X mirrored, as UnityGLTF does).
using UnityEngine;
using NQuaternion = System.Numerics.Quaternion;
using NVector2 = System.Numerics.Vector2;
using NVector3 = System.Numerics.Vector3;
using NVector4 = System.Numerics.Vector4;

namespace UnityGLTF.Extensions
{
    public static class SchemaExtensions
    {
        public static Vector3 ToUnityVector3Convert(this NVector3 v)
        {
            return new Vector3(-v.X, v.Y, v.Z);
        }

        public static Vector3 ToUnityVector3Raw(this NVector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Quaternion ToUnityQuaternionConvert(this NQuaternion q)
        {
            return new Quaternion(q.X, -q.Y, -q.Z, q.W);
        }

        public static Vector2 ToUnityVector2FlipV(this NVector2 v)
        {
            return new Vector2(v.X, 1f - v.Y);
        }

        public static Color ToUnityColorRaw(this NVector4 c)
        {
            return new Color(c.X, c.Y, c.Z, c.W);
        }

        public static NVector3 ToGltfVector3Convert(this Vector3 v)
        {
            return new NVector3(-v.x, v.y, v.z);
        }

        public static NVector3 ToGltfVector3Raw(this Vector3 v)
        {
            return new NVector3(v.x, v.y, v.z);
        }

        public static NQuaternion ToGltfQuaternionConvert(this Quaternion q)
        {
            return new NQuaternion(q.x, -q.y, -q.z, q.w);
        }

        public static NVector2 ToGltfVector2FlipV(this Vector2 v)
        {
            return new NVector2(v.x, 1f - v.y);
        }

        public static NVector4 ToGltfColorRaw(this Color c)
        {
            return new NVector4(c.r, c.g, c.b, c.a);
        }
    }
}
