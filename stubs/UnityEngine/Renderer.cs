// Stand-in for UnityEngine.Renderer/MeshRenderer: materials, flags and bounds as state; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool _enabled = true;
        Material[] _materials = new Material[0];
        bool[] _instanced = new bool[0];
        public bool castShadows = true;
        public bool receiveShadows = true;
        public int lightmapIndex = -1;
        public Vector4 lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        /// <summary>
        /// In this stub, visibility means only that the renderer is enabled and its object is
        /// active in the hierarchy, whereas Unity's isVisible is true only while some camera
        /// actually sees the renderer.
        /// </summary>
        public bool isVisible { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) sharedMaterials = new Material[] { value }; else { _materials[0] = value; _instanced[0] = false; } }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); _instanced = new bool[_materials.Length]; }
        }
        public Material material
        {
            get { return _materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (_instanced.Length > 0) _instanced[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) Instance(i); return (Material[])_materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < _instanced.Length; i++) _instanced[i] = true; }
        }

        Material Instance(int i)
        {
            if (!_instanced[i] && _materials[i] != null)
            {
                Material m = new Material(_materials[i]);
                m.name = _materials[i].name + " (Instance)";
                _materials[i] = m;
            }
            _instanced[i] = true;
            return _materials[i];
        }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null) return new Bounds();
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 e = local.extents;
                Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }

    public sealed class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];
        public static LightmapData[] lightmaps { get { return s_Lightmaps; } set { s_Lightmaps = value ?? new LightmapData[0]; } }
    }

    public sealed class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static Color ambientLight = Color.black;
        public static Material skybox;
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public sealed class QualitySettings
    {
        static int s_Level = 3;
        public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// The applyExpensiveChanges flag is ignored here and the index is just stored after
        /// clamping to 0..5, whereas Unity uses the flag to decide whether costly settings such as
        /// anti-aliasing switch as well.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, 5); }
    }
}
