// Stand-in for UnityEngine.Matrix4x4 (Unity's core module): a 4x4 matrix, column vectors, fields mRowColumn as Unity has them.
using System;
using N = System.Numerics.Matrix4x4;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity => From(N.Identity);

        // Index as Unity's: row + column * 4.
        public float this[int index]
        {
            get => this[index % 4, index / 4];
            set => this[index % 4, index / 4] = value;
        }

        /// <summary>
        /// Row and column are each checked here, so (4, 0) throws; Unity checks only row + column *
        /// 4, so it reads m01 there.
        /// </summary>
        public float this[int row, int column]
        {
            get
            {
                Check(row, column);
                return ToN()[row, column];
            }
            set
            {
                Check(row, column);
                N n = ToN();
                n[row, column] = value;
                this = From(n);
            }
        }

        public Matrix4x4 inverse => N.Invert(ToN(), out N result) ? From(result) : default;

        public void SetRow(int index, Vector4 row)
        {
            for (int c = 0; c < 4; c++)
            {
                this[index, c] = row[c];
            }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 cx = q * new Vector3(s.x, 0f, 0f), cy = q * new Vector3(0f, s.y, 0f), cz = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = cx.x, m10 = cx.y, m20 = cx.z,
                m01 = cy.x, m11 = cy.y, m21 = cy.z,
                m02 = cz.x, m12 = cz.y, m22 = cz.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            return MultiplyPoint3x4(p) / w;
        }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => From(a.ToN() * b.ToN());

        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            Vector3 p = m.MultiplyVector(v) + new Vector3(m.m03, m.m13, m.m23) * v.w;
            return new Vector4(p.x, p.y, p.z, m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        private static void Check(int row, int column)
        {
            if ((uint)row > 3 || (uint)column > 3)
            {
                throw new IndexOutOfRangeException("Invalid matrix index!");
            }
        }

        // System.Numerics' Mij is row i-1, column j-1 here; its product and inverse are the plain ones.
        private N ToN() => new N(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);

        private static Matrix4x4 From(N n)
        {
            return new Matrix4x4
            {
                m00 = n.M11, m01 = n.M12, m02 = n.M13, m03 = n.M14,
                m10 = n.M21, m11 = n.M22, m12 = n.M23, m13 = n.M24,
                m20 = n.M31, m21 = n.M32, m22 = n.M33, m23 = n.M34,
                m30 = n.M41, m31 = n.M42, m32 = n.M43, m33 = n.M44
            };
        }
    }
}
