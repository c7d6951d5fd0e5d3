// Stand-in for UnityEngine.Camera: settings as state plus a real perspective/orthographic projection over the Screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        float _aspect = -1f;

        public Camera() { s_All.Add(this); }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in LiveCameras())
                {
                    if (c.gameObject.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                // With no camera tagged MainCamera this falls back to the first live camera; Unity
                // returns null.
                return first;
            }
        }
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cams = LiveCameras();
                cams.Sort((a, b) => a.depth.CompareTo(b.depth));
                return cams.ToArray();
            }
        }

        static List<Camera> LiveCameras()
        {
            List<Camera> live = new List<Camera>();
            for (int i = s_All.Count - 1; i >= 0; i--)
            {
                Camera c = s_All[i];
                if (c == null) { s_All.RemoveAt(i); continue; }
                if (c.enabled && c.gameObject != null && c.gameObject._inScene && c.gameObject.activeInHierarchy) live.Add(c);
            }
            live.Reverse();
            return live;
        }

        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public float aspect
        {
            get { return _aspect > 0f ? _aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        Vector3 ToView(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromView(Vector3 view) { return transform.position + transform.rotation * view; }
        float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float h = HalfHeightAt(v.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(0.5f + v.x / (h * aspect) * 0.5f, 0.5f + v.y / h * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeightAt(position.z);
            return FromView(new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.rotation * Vector3.forward);
            return new Ray(near, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public int cullingMask = -1;
        public LightShadows shadows;
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Projector : Behaviour
    {
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
        public float fieldOfView = 60f;
        public float aspectRatio = 1f;
        public bool orthographic;
        public float orthographicSize = 10f;
        public int ignoreLayers;
        public Material material;
    }
}
