// Stand-in for UnityEngine.Mesh and MeshFilter: geometry arrays and bounds kept in memory.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;

        /// <summary>
        /// The getter returns the stored array itself, so writing its elements alters the mesh,
        /// where Unity's getter returns a copy.
        /// </summary>
        public Vector3[] vertices { get { return _vertices; } set { _vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public int vertexCount { get { return _vertices.Length; } }

        public void Clear() { _vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; normals = new Vector3[0]; colors = new Color[0]; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
        /// <summary>
        /// Does nothing here, whereas in Unity passing true frees the CPU-side copy and makes the
        /// mesh unreadable.
        /// </summary>
        public void UploadMeshData(bool markNoLogerReadable) { }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name + " Instance";
            m._vertices = (Vector3[])_vertices.Clone(); m.uv = (Vector2[])uv.Clone(); m.triangles = (int[])triangles.Clone();
            m.normals = (Vector3[])normals.Clone(); m.colors = (Color[])colors.Clone(); m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        bool _instanced;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; _instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (_mesh == null) { _mesh = new Mesh(); _instanced = true; }
                else if (!_instanced) { _mesh = _mesh.Copy(); _instanced = true; }
                return _mesh;
            }
            set { _mesh = value; _instanced = true; }
        }
    }
}
