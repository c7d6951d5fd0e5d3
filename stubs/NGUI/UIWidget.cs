// Stand-in for NGUI's UIWidget (NGUI 2.x): colour, alpha, depth, pivot and size (transform.localScale) state, no rendering.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] Color mColor = Color.white;
    [SerializeField] Pivot mPivot = Pivot.Center;
    [SerializeField] int mDepth;
    int mVisibleFlag = -1;
    UIPanel mPanel;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; mColor = c; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public int visibleFlag { get { return mVisibleFlag; } set { mVisibleFlag = value; } }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return mPanel;
        }
        set { mPanel = value; }
    }

    public virtual Texture mainTexture { get { return null; } set { } }
    public virtual Material material { get { return null; } set { } }

    // Size of the widget in its own local units; the pixel size is this times transform.localScale.
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    // Offset of the widget's top-left corner from its pivot, in relativeSize units.
    public Vector2 pivotOffset
    {
        get
        {
            int i = (int)mPivot;
            return new Vector2(-0.5f * (i % 3), 0.5f * (i / 3));
        }
    }

    /// <summary>
    /// NGUI also rounds the scale and half-pixel-shifts odd sizes; this stub rounds only the
    /// position.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        pos.x = Mathf.RoundToInt(pos.x);
        pos.y = Mathf.RoundToInt(pos.y);
        transform.localPosition = pos;
    }
}
