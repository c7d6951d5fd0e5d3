// Stand-in for UnityEngine.Matrix4x4: a 4x4 transform matrix (identity, TRS, products, point/vector transforms).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        float[] m;

        float[] M { get { if (m == null) { m = new float[16]; } return m; } }

        public float this[int row, int column]
        {
            get { return m == null ? 0f : m[row * 4 + column]; }
            set { float[] c = (float[])M.Clone(); c[row * 4 + column] = value; m = c; }
        }

        public static Matrix4x4 identity
        {
            get { Matrix4x4 r = new Matrix4x4(); r.m = new float[16]; r.m[0] = r.m[5] = r.m[10] = r.m[15] = 1f; return r; }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 cx = q * new Vector3(s.x, 0f, 0f), cy = q * new Vector3(0f, s.y, 0f), cz = q * new Vector3(0f, 0f, s.z);
            Matrix4x4 r = new Matrix4x4();
            r.m = new float[] { cx.x, cy.x, cz.x, pos.x, cx.y, cy.y, cz.y, pos.y, cx.z, cy.z, cz.z, pos.z, 0f, 0f, 0f, 1f };
            return r;
        }

        public Vector3 MultiplyPoint(Vector3 v)
        {
            float[] a = M;
            Vector3 p = MultiplyPoint3x4(v);
            float w = a[12] * v.x + a[13] * v.y + a[14] * v.z + a[15];
            // When w is 0 the point comes back undivided here; Unity divides anyway, giving
            // infinities or NaN.
            return w != 0f ? p / w : p;
        }
        public Vector3 MultiplyPoint3x4(Vector3 v)
        {
            float[] a = M;
            return new Vector3(a[0] * v.x + a[1] * v.y + a[2] * v.z + a[3], a[4] * v.x + a[5] * v.y + a[6] * v.z + a[7], a[8] * v.x + a[9] * v.y + a[10] * v.z + a[11]);
        }
        public Vector3 MultiplyVector(Vector3 v)
        {
            float[] a = M;
            return new Vector3(a[0] * v.x + a[1] * v.y + a[2] * v.z, a[4] * v.x + a[5] * v.y + a[6] * v.z, a[8] * v.x + a[9] * v.y + a[10] * v.z);
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            float[] a = lhs.M, b = rhs.M, c = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    c[i * 4 + j] = a[i * 4] * b[j] + a[i * 4 + 1] * b[4 + j] + a[i * 4 + 2] * b[8 + j] + a[i * 4 + 3] * b[12 + j];
            Matrix4x4 r = new Matrix4x4();
            r.m = c;
            return r;
        }
    }
}
