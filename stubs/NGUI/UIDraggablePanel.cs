// Stand-in for NGUI's UIDraggablePanel and UIDragPanelContents (NGUI 2.x): drags move the panel, release restricts it and reports.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
    public enum DragEffect { None, Momentum, MomentumAndSpring }

    public delegate void OnDragFinished();

    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public Vector3 scale = new Vector3(0f, 1f, 0f);
    public OnDragFinished onDragFinished;

    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    // Bounds of the panel's widgets in the panel's local space.
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null)
        {
            Vector4 cr = panel.clipRange;
            cr.x -= relative.x;
            cr.y -= relative.y;
            panel.clipRange = cr;
        }
    }

    public void RestrictWithinBounds()
    {
        if (panel == null) return;
        Bounds b = bounds;
        Vector3 offset = panel.CalculateConstrainOffset(b.min, b.max);
        if (offset.magnitude > 0.001f) MoveRelative(offset);
    }

    public void Press(bool pressed)
    {
        if (!enabled || !gameObject.activeInHierarchy || pressed) return;
        if (dragEffect == DragEffect.MomentumAndSpring) RestrictWithinBounds();
        if (onDragFinished != null) onDragFinished();
    }

    // Moves the panel by the current touch's delta along the drag axes (screen pixels to UI units).
    public virtual void Drag()
    {
        if (!enabled || !gameObject.activeInHierarchy || UICamera.currentTouch == null) return;
        Vector2 delta = UICamera.currentTouch.delta * UIRoot.GetPixelSizeAdjustment(gameObject);
        MoveRelative(Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale));
    }

    // The mouse wheel does not scroll (NGUI 2.x's default wheel factor is zero).
    public virtual void Scroll(float delta) { }
}

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void Start()
    {
        if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }

    void OnPress(bool pressed) { if (enabled && draggablePanel != null) draggablePanel.Press(pressed); }
    void OnDrag(Vector2 delta) { if (enabled && draggablePanel != null) draggablePanel.Drag(); }
    void OnScroll(float delta) { if (enabled && draggablePanel != null) draggablePanel.Scroll(delta); }
}
