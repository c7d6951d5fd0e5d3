// Stand-in for UnityEngine.Collider: keeps world bounds from its transform; the base of the plain physics stand-in.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        bool _enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        public Collider() { s_All.Add(this); }

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public PhysicMaterial material
        {
            // When a shared material exists, it is returned itself rather than a copy for this
            // collider as in Unity, so edits reach every collider that uses it.
            get { if (sharedMaterial == null) sharedMaterial = new PhysicMaterial(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }
        public Rigidbody attachedRigidbody { get { return gameObject == null ? null : gameObject.GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldBounds(); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            return Physics.RayHit(this, WorldBounds(), ray.origin, ray.direction, distance, out hitInfo);
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize(Vector3 scale) { return scale; }

        internal bool IsLive
        {
            get { return this != null && _enabled && gameObject != null && gameObject._inScene && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// Each shape is taken as its LocalSize box turned with the transform, so a rotated sphere
        /// or capsule gets wider bounds than in Unity. For example, a sphere of radius 0.5 turned
        /// 45° about Y spans 0.5×(0.707+0.707)≈0.71 each side in x, not 0.5.
        /// </summary>
        internal Bounds WorldBounds()
        {
            Transform t = transform;
            if (t == null) return new Bounds(LocalCenter, LocalSize(Vector3.one));
            Vector3 s = t.lossyScale;
            Vector3 abs = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 ext = LocalSize(abs) * 0.5f;
            Vector3 ax = t.TransformDirection(Vector3.right), ay = t.TransformDirection(Vector3.up), az = t.TransformDirection(Vector3.forward);
            Vector3 we = new Vector3(
                Mathf.Abs(ax.x) * ext.x + Mathf.Abs(ay.x) * ext.y + Mathf.Abs(az.x) * ext.z,
                Mathf.Abs(ax.y) * ext.x + Mathf.Abs(ay.y) * ext.y + Mathf.Abs(az.y) * ext.z,
                Mathf.Abs(ax.z) * ext.x + Mathf.Abs(ay.z) * ext.y + Mathf.Abs(az.z) * ext.z);
            return new Bounds(t.TransformPoint(LocalCenter), we * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize(Vector3 scale) { return Vector3.Scale(size, scale); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize(Vector3 scale)
        {
            float d = radius * 2f * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z));
            return new Vector3(d, d, d);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize(Vector3 scale) { return CapsuleSize(radius, height, direction, scale); }

        internal static Vector3 CapsuleSize(float radius, float height, int direction, Vector3 scale)
        {
            int a = Mathf.Clamp(direction, 0, 2);
            float r = 0f;
            for (int i = 0; i < 3; i++) if (i != a) r = Mathf.Max(r, scale[i]);
            float d = radius * 2f * r;
            Vector3 size = new Vector3(d, d, d);
            size[a] = Mathf.Max(height * scale[a], d);
            return size;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Vector3 LocalCenter { get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; } }
        internal override Vector3 LocalSize(Vector3 scale) { return Vector3.Scale(sharedMesh != null ? sharedMesh.bounds.size : Vector3.one, scale); }
    }
}
