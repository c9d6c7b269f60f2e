// Stand-in for UnityEngine.Matrix4x4 (Unity's 4x4 transform matrix), written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Matrix4x4 also has members such as rotation, lossyScale, ValidTRS, LookAt, Frustum
    /// and TransformPlane, which this stub does not provide.
    /// </summary>
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
            m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
            m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
            m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
        }

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public bool isIdentity => this == identity;

        public Matrix4x4 transpose
        {
            get
            {
                return new Matrix4x4
                {
                    m00 = m00, m01 = m10, m02 = m20, m03 = m30,
                    m10 = m01, m11 = m11, m12 = m21, m13 = m31,
                    m20 = m02, m21 = m12, m22 = m22, m23 = m32,
                    m30 = m03, m31 = m13, m32 = m23, m33 = m33,
                };
            }
        }

        public float determinant
        {
            get
            {
                double s0 = (double)m00 * m11 - (double)m10 * m01;
                double s1 = (double)m00 * m12 - (double)m10 * m02;
                double s2 = (double)m00 * m13 - (double)m10 * m03;
                double s3 = (double)m01 * m12 - (double)m11 * m02;
                double s4 = (double)m01 * m13 - (double)m11 * m03;
                double s5 = (double)m02 * m13 - (double)m12 * m03;
                double c5 = (double)m22 * m33 - (double)m32 * m23;
                double c4 = (double)m21 * m33 - (double)m31 * m23;
                double c3 = (double)m21 * m32 - (double)m31 * m22;
                double c2 = (double)m20 * m33 - (double)m30 * m23;
                double c1 = (double)m20 * m32 - (double)m30 * m22;
                double c0 = (double)m20 * m31 - (double)m30 * m21;
                return (float)(s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
            }
        }

        public Matrix4x4 inverse => Inverse(this);

        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double a00 = m.m00, a01 = m.m01, a02 = m.m02, a03 = m.m03;
            double a10 = m.m10, a11 = m.m11, a12 = m.m12, a13 = m.m13;
            double a20 = m.m20, a21 = m.m21, a22 = m.m22, a23 = m.m23;
            double a30 = m.m30, a31 = m.m31, a32 = m.m32, a33 = m.m33;

            double s0 = a00 * a11 - a10 * a01;
            double s1 = a00 * a12 - a10 * a02;
            double s2 = a00 * a13 - a10 * a03;
            double s3 = a01 * a12 - a11 * a02;
            double s4 = a01 * a13 - a11 * a03;
            double s5 = a02 * a13 - a12 * a03;
            double c5 = a22 * a33 - a32 * a23;
            double c4 = a21 * a33 - a31 * a23;
            double c3 = a21 * a32 - a31 * a22;
            double c2 = a20 * a33 - a30 * a23;
            double c1 = a20 * a32 - a30 * a22;
            double c0 = a20 * a31 - a30 * a21;

            double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
            {
                return zero;
            }
            double inv = 1.0 / det;

            return new Matrix4x4
            {
                m00 = (float)((a11 * c5 - a12 * c4 + a13 * c3) * inv),
                m01 = (float)((-a01 * c5 + a02 * c4 - a03 * c3) * inv),
                m02 = (float)((a31 * s5 - a32 * s4 + a33 * s3) * inv),
                m03 = (float)((-a21 * s5 + a22 * s4 - a23 * s3) * inv),
                m10 = (float)((-a10 * c5 + a12 * c2 - a13 * c1) * inv),
                m11 = (float)((a00 * c5 - a02 * c2 + a03 * c1) * inv),
                m12 = (float)((-a30 * s5 + a32 * s2 - a33 * s1) * inv),
                m13 = (float)((a20 * s5 - a22 * s2 + a23 * s1) * inv),
                m20 = (float)((a10 * c4 - a11 * c2 + a13 * c0) * inv),
                m21 = (float)((-a00 * c4 + a01 * c2 - a03 * c0) * inv),
                m22 = (float)((a30 * s4 - a31 * s2 + a33 * s0) * inv),
                m23 = (float)((-a20 * s4 + a21 * s2 - a23 * s0) * inv),
                m30 = (float)((-a10 * c3 + a11 * c1 - a12 * c0) * inv),
                m31 = (float)((a00 * c3 - a01 * c1 + a02 * c0) * inv),
                m32 = (float)((-a30 * s3 + a31 * s1 - a32 * s0) * inv),
                m33 = (float)((a20 * s3 - a21 * s1 + a22 * s0) * inv),
            };
        }

        public static Matrix4x4 Transpose(Matrix4x4 m) => m.transpose;

        /// <summary>
        /// An out-of-range index still throws IndexOutOfRangeException, but here it comes from the
        /// element indexer with "Invalid matrix index!". Unity's GetColumn and GetRow check the
        /// index themselves and throw with a column or row message.
        /// </summary>
        public Vector4 GetColumn(int index)
        {
            return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        }

        public Vector4 GetRow(int index)
        {
            return new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);
        }

        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x;
            this[1, index] = column.y;
            this[2, index] = column.z;
            this[3, index] = column.w;
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x;
            this[index, 1] = row.y;
            this[index, 2] = row.z;
            this[index, 3] = row.w;
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            float rx = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            float ry = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            float rz = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float rw = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            rw = 1f / rw;
            return new Vector3(rx * rw, ry * rw, rz * rw);
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            this = TRS(pos, q, s);
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
            float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Matrix4x4
            {
                m00 = (1f - (yy + zz)) * s.x, m01 = (xy - wz) * s.y, m02 = (xz + wy) * s.z, m03 = pos.x,
                m10 = (xy + wz) * s.x, m11 = (1f - (xx + zz)) * s.y, m12 = (yz - wx) * s.z, m13 = pos.y,
                m20 = (xz - wy) * s.x, m21 = (yz + wx) * s.y, m22 = (1f - (xx + yy)) * s.z, m23 = pos.z,
                m33 = 1f,
            };
        }

        public static Matrix4x4 Translate(Vector3 vector) => TRS(vector, Quaternion.identity, Vector3.one);
        public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);
        public static Matrix4x4 Scale(Vector3 vector) => TRS(Vector3.zero, Quaternion.identity, vector);

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            return new Matrix4x4
            {
                m00 = 2f / (right - left),
                m11 = 2f / (top - bottom),
                m22 = -2f / (zFar - zNear),
                m03 = -(right + left) / (right - left),
                m13 = -(top + bottom) / (top - bottom),
                m23 = -(zFar + zNear) / (zFar - zNear),
                m33 = 1f,
            };
        }

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float cotangent = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            float deltaZ = zNear - zFar;
            return new Matrix4x4
            {
                m00 = cotangent / aspect,
                m11 = cotangent,
                m22 = (zFar + zNear) / deltaZ,
                m23 = 2f * zNear * zFar / deltaZ,
                m32 = -1f,
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    r[row, col] = lhs[row, 0] * rhs[0, col] + lhs[row, 1] * rhs[1, col]
                        + lhs[row, 2] * rhs[2, col] + lhs[row, 3] * rhs[3, col];
                }
            }
            return r;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            return new Vector4(
                lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
                lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
                lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
                lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
        }

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1)
                && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
        }

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        public bool Equals(Matrix4x4 other)
        {
            return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1))
                && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F5";
            }
            formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
            string result = "";
            for (int row = 0; row < 4; row++)
            {
                result += this[row, 0].ToString(format, formatProvider) + "\t" + this[row, 1].ToString(format, formatProvider) + "\t"
                    + this[row, 2].ToString(format, formatProvider) + "\t" + this[row, 3].ToString(format, formatProvider) + "\n";
            }
            return result;
        }
    }
}
