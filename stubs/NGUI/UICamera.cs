// Stand-in for NGUI's UICamera (NGUI 2.x): camera list, current touch, raycasts, and clicks delivered as OnPress/OnClick messages.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject current;
        public GameObject pressed;
    }

    static List<UICamera> mList = new List<UICamera>();

    public static MouseOrTouch currentTouch;

    public LayerMask eventReceiverMask = -1;

    Camera mCam;

    public Camera cachedCamera
    {
        get
        {
            if (mCam == null) mCam = GetComponent<Camera>();
            return mCam;
        }
    }

    public static UICamera eventHandler
    {
        get
        {
            foreach (UICamera cam in mList)
                if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy) return cam;
            return null;
        }
    }

    public static Camera mainCamera
    {
        get
        {
            UICamera handler = eventHandler;
            return handler != null ? handler.cachedCamera : null;
        }
    }

    void Awake() { if (!mList.Contains(this)) mList.Add(this); }
    void OnDestroy() { mList.Remove(this); }

    // The first collider under the screen position that an active UI camera sees and sends events to.
    public static bool Raycast(Vector3 inPos, out RaycastHit hit)
    {
        foreach (UICamera uic in mList)
        {
            if (uic == null || !uic.enabled || !uic.gameObject.activeInHierarchy) continue;
            Camera cam = uic.cachedCamera;
            if (cam == null) continue;
            Ray ray = cam.ScreenPointToRay(inPos);
            int mask = cam.cullingMask & (int)uic.eventReceiverMask;
            float dist = cam.farClipPlane - cam.nearClipPlane;
            if (Physics.Raycast(ray, out hit, dist, mask)) return true;
        }
        hit = new RaycastHit();
        return false;
    }

    // A tap on the target, as a UI camera delivers it: OnPress(true), OnPress(false), OnClick.
    // Returns false (and sends nothing) if the target is missing or inactive, or its collider is disabled (no ray hits it).
    public static bool SimulateClick(GameObject target)
    {
        if (target == null || !target.activeInHierarchy) return false;
        Collider collider = target.GetComponent<Collider>();
        if (collider != null && !collider.enabled) return false;
        MouseOrTouch touch = new MouseOrTouch();
        Camera cam = mainCamera;
        if (cam != null) touch.pos = cam.WorldToScreenPoint(target.transform.position);
        touch.current = target;
        touch.pressed = target;
        currentTouch = touch;
        try
        {
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        finally
        {
            currentTouch = null;
        }
        return true;
    }
}
