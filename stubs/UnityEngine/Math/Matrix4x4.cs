// Stand-in of the engine's Matrix4x4 (the engine is not available here).
using System;

namespace UnityEngine
{
    // mRC = row R, column C; fields are declared column by column as in the engine.
    [Serializable]
    public struct Matrix4x4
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

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public float this[int row, int column]
        {
            get
            {
                switch (row + column * 4)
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
                switch (row + column * 4)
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

        // General inverse; a singular matrix gives all zeros.
        public Matrix4x4 inverse
        {
            get
            {
                double[] a = new double[16];
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        a[r * 4 + c] = this[r, c];
                    }
                }

                double s0 = a[0] * a[5] - a[4] * a[1];
                double s1 = a[0] * a[6] - a[4] * a[2];
                double s2 = a[0] * a[7] - a[4] * a[3];
                double s3 = a[1] * a[6] - a[5] * a[2];
                double s4 = a[1] * a[7] - a[5] * a[3];
                double s5 = a[2] * a[7] - a[6] * a[3];

                double c5 = a[10] * a[15] - a[14] * a[11];
                double c4 = a[9] * a[15] - a[13] * a[11];
                double c3 = a[9] * a[14] - a[13] * a[10];
                double c2 = a[8] * a[15] - a[12] * a[11];
                double c1 = a[8] * a[14] - a[12] * a[10];
                double c0 = a[8] * a[13] - a[12] * a[9];

                double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                Matrix4x4 result = new Matrix4x4();
                if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
                {
                    return result;
                }
                double inv = 1.0 / det;

                double[] b = new double[16];
                b[0] = (a[5] * c5 - a[6] * c4 + a[7] * c3) * inv;
                b[1] = (-a[1] * c5 + a[2] * c4 - a[3] * c3) * inv;
                b[2] = (a[13] * s5 - a[14] * s4 + a[15] * s3) * inv;
                b[3] = (-a[9] * s5 + a[10] * s4 - a[11] * s3) * inv;

                b[4] = (-a[4] * c5 + a[6] * c2 - a[7] * c1) * inv;
                b[5] = (a[0] * c5 - a[2] * c2 + a[3] * c1) * inv;
                b[6] = (-a[12] * s5 + a[14] * s2 - a[15] * s1) * inv;
                b[7] = (a[8] * s5 - a[10] * s2 + a[11] * s1) * inv;

                b[8] = (a[4] * c4 - a[5] * c2 + a[7] * c0) * inv;
                b[9] = (-a[0] * c4 + a[1] * c2 - a[3] * c0) * inv;
                b[10] = (a[12] * s4 - a[13] * s2 + a[15] * s0) * inv;
                b[11] = (-a[8] * s4 + a[9] * s2 - a[11] * s0) * inv;

                b[12] = (-a[4] * c3 + a[5] * c1 - a[6] * c0) * inv;
                b[13] = (a[0] * c3 - a[1] * c1 + a[2] * c0) * inv;
                b[14] = (-a[12] * s3 + a[13] * s1 - a[14] * s0) * inv;
                b[15] = (a[8] * s3 - a[9] * s1 + a[10] * s0) * inv;

                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        result[r, c] = (float)b[r * 4 + c];
                    }
                }
                return result;
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x2 = q.x * 2f;
            float y2 = q.y * 2f;
            float z2 = q.z * 2f;
            float xx = q.x * x2;
            float yy = q.y * y2;
            float zz = q.z * z2;
            float xy = q.x * y2;
            float xz = q.x * z2;
            float yz = q.y * z2;
            float wx = q.w * x2;
            float wy = q.w * y2;
            float wz = q.w * z2;

            Matrix4x4 m = new Matrix4x4();
            m.m00 = (1f - (yy + zz)) * s.x;
            m.m10 = (xy + wz) * s.x;
            m.m20 = (xz - wy) * s.x;
            m.m30 = 0f;

            m.m01 = (xy - wz) * s.y;
            m.m11 = (1f - (xx + zz)) * s.y;
            m.m21 = (yz + wx) * s.y;
            m.m31 = 0f;

            m.m02 = (xz + wy) * s.z;
            m.m12 = (yz - wx) * s.z;
            m.m22 = (1f - (xx + yy)) * s.z;
            m.m32 = 0f;

            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
                }
            }
            return res;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            return new Vector4(
                lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
                lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
                lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
                lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
        }
    }
}
