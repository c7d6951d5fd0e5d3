// Stand-in for NGUI's NGUIMath (NGUI 2.x): pixel/UV rectangles and widget bounds.
using UnityEngine;

public static class NGUIMath
{
    public static Rect ConvertToPixels(Rect rect, int width, int height, bool round)
    {
        Rect r = new Rect(rect.x * width, rect.y * height, rect.width * width, rect.height * height);
        if (round)
            r = new Rect(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), Mathf.RoundToInt(r.width), Mathf.RoundToInt(r.height));
        return r;
    }

    // World-space bounds of every active widget under the transform.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return WidgetBounds(trans, null);
    }

    // Bounds of every active widget under child, in root's local space.
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        return WidgetBounds(child, root);
    }

    static Bounds WidgetBounds(Transform under, Transform space)
    {
        bool found = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in under.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            Vector2 size = w.relativeSize;
            Vector2 offset = w.pivotOffset;
            float x0 = offset.x * size.x, y0 = offset.y * size.y;
            Vector3[] corners = {
                new Vector3(x0, y0, 0f), new Vector3(x0 + size.x, y0, 0f),
                new Vector3(x0, y0 - size.y, 0f), new Vector3(x0 + size.x, y0 - size.y, 0f) };
            foreach (Vector3 c in corners)
            {
                Vector3 v = w.transform.TransformPoint(c);
                if (space != null) v = space.InverseTransformPoint(v);
                if (!found) { min = v; max = v; found = true; }
                else { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            }
        }
        if (!found) return new Bounds(space != null ? Vector3.zero : under.position, Vector3.zero);
        Bounds b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }
}
