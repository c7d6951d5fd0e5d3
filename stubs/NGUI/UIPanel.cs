// Stand-in for NGUI's UIPanel (NGUI 2.x): alpha and clip rectangle state, visibility and constrain maths, no draw calls.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] Vector4 mClipRange = Vector4.zero;

    public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

    // x, y: centre of the clipped area in the panel's local space; z, w: its width and height (zero: no clipping).
    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }

    bool clips { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

    public bool IsVisible(UIWidget w)
    {
        if (w == null || !w.enabled || !w.gameObject.activeInHierarchy || w.alpha < 0.001f) return false;
        if (!clips) return true;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, w.transform);
        float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
        return b.max.x >= mClipRange.x - hx && b.min.x <= mClipRange.x + hx && b.max.y >= mClipRange.y - hy && b.min.y <= mClipRange.y + hy;
    }

    // Offset that brings the rectangle min..max (panel space) inside the clipped area; a larger rectangle must cover it.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
        if (!clips)
        {
            float adj = UIRoot.GetPixelSizeAdjustment(gameObject);
            hx = Screen.width * 0.5f * adj;
            hy = Screen.height * 0.5f * adj;
        }
        return new Vector3(
            ConstrainAxis(min.x, max.x, mClipRange.x - hx, mClipRange.x + hx),
            ConstrainAxis(min.y, max.y, mClipRange.y - hy, mClipRange.y + hy), 0f);
    }

    static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
    {
        bool larger = max - min > areaMax - areaMin;
        if (larger ? min > areaMin : min < areaMin) return areaMin - min;
        if (larger ? max < areaMax : max > areaMax) return areaMax - max;
        return 0f;
    }
}
