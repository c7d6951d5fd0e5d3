/*
 * Base class for scrolling menu pages built on a draggable panel, which stays disabled from before
 * a page is shown until the show completes, and again from before a hide. Initialize makes the
 * colliders under the panel draggable. Before each hide, the footer offset is recomputed from
 * where the content was scrolled, and the content's y is reset to 0. Content height is reported as
 * a fixed 2000.
 */
using UnityEngine;
using System;

public class MenuPageScrollable : MenuPageScroll
{
    public UIDraggableScrollPanel _draggableScrollPanel;

     public bool ScrollingEnabled
    {
        get
        {
            return _draggableScrollPanel.enabled;
        }
        protected set
        {
            _draggableScrollPanel.enabled = value;
        }
    }

    protected override float CalculateScrollContentHeight()
    {
        // The same height is reported whatever the content holds.
        return 2000f;
    }

    protected override void Initialize()
    {
        base.Initialize();
        SetupCollidersToDragContents();
    }

    protected override void OnAfterShow(MenuPageStackDirection direction)
    {
        base.OnAfterShow(direction);
        ScrollingEnabled = true;
    }

    protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        // Content y returns to 0, and dragging is blocked while the show transition runs;
        // OnAfterShow turns it back on.
        _scrollContentPanel.transform.SetLocalPosition(Single.PositiveInfinity, 0f, Single.PositiveInfinity);
        ScrollingEnabled = false;
        base.OnBeforeShow(direction);
    }

    protected override void OnBeforeHide(MenuPageStackDirection direction)
    {
        ScrollingEnabled = false;
        // Runs before the base hide, while the content still holds its scrolled position.
        ResetScrollFooterOffsetToScrolledPanelPosition();
        base.OnBeforeHide(direction);
    }

    protected void ResetScrollFooterOffsetToScrolledPanelPosition()
    {
        float scrollHeaderYPosition = _scrollHeader.transform.localPosition.y;
        float scrollFooterYPosition = _scrollFooter.transform.localPosition.y;
        float distanceBetweenHeaderAndFooter = Mathf.Abs(scrollHeaderYPosition - scrollFooterYPosition);
        // Example: header y 400 and footer y -300 give 700; with content y 100 and footer scale y
        // 1, 700 - (100 + 1 + 30) = 569, which divided by activeHeight 720 is about 0.79, so the
        // offset becomes (0, -0.79).
        float calculatedScrollFooterYPosition = distanceBetweenHeaderAndFooter - (_scrollContentPanel.transform.localPosition.y + _scrollFooter.transform.localScale.y + 30f);
        float fractionOfActiveHeightBetweenHeaderAndFooter = calculatedScrollFooterYPosition / UIRoot.activeHeight;
        // The content position is read above before this reset, so these lines must stay in this
        // order.
        _scrollContentPanel.transform.SetLocalPosition(Single.PositiveInfinity, 0f, Single.PositiveInfinity);
        ScrollFooterOffset = new Vector2(0f, -fractionOfActiveHeightBetweenHeaderAndFooter);
    }

    protected void SetupCollidersToDragContents()
    {
        // Inactive children are included. A collider gets UIDragPanelContents only if its layer is
        // in the UI camera's event mask and it has none yet, so repeated calls after new content
        // is added create no duplicates.
        var colliders = _draggableScrollPanel.GetComponentsInChildren<Collider>(true);
        LayerMask eventReceiverMask = UICamera.eventHandler.eventReceiverMask;
        foreach (var collider in colliders)
        {
            if (eventReceiverMask.IncludesLayer(collider.gameObject.layer) && collider.GetComponent<UIDragPanelContents>() == null)
            {
                collider.gameObject.AddComponent<UIDragPanelContents>();
            }
        }
    }

}
