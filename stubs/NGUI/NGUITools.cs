// Stand-in for NGUI's NGUITools (NGUI 2.x): the helpers the game calls (camera and parent lookup, colliders, depth, destroy).
using UnityEngine;

public static class NGUITools
{
    public static Camera FindCameraForLayer(int layer)
    {
        int layerMask = 1 << layer;
        foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
        {
            Camera cam = o as Camera;
            if (cam != null && (cam.cullingMask & layerMask) != 0) return cam;
        }
        return null;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // A box collider around the object's widgets (added if missing).
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        if (go == null) return null;
        Collider col = go.GetComponent<Collider>();
        BoxCollider box = col as BoxCollider;
        if (box == null)
        {
            // The old collider is removed at once even in play mode, where NGUI calls
            // Object.Destroy instead.
            if (col != null) Object.DestroyImmediate(col);
            box = go.AddComponent<BoxCollider>();
        }
        int depth = CalculateNextDepth(go);
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
        box.isTrigger = true;
        box.center = b.center + Vector3.back * (depth * 0.25f);
        box.size = new Vector3(b.size.x, b.size.y, 0f);
        return box;
    }

    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
            depth = Mathf.Max(depth, w.depth);
        return depth + 1;
    }

    public static void Destroy(Object obj)
    {
        // NGUI destroys immediately when the game is not playing, but this stub always uses
        // Object.Destroy.
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }
}
