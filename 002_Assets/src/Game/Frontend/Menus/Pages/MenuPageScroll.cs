using UnityEngine;
using ZensaLor;

public class MenuPageScroll : MenuPage
{
	#region Constants
	
	public const float SCROLL_CONTENT_WIDTH          = 620f;
	
	#endregion
	
	#region Private Constants
	
	/// <summary>
	/// Not constant. The footer offsets are recomputed on every show by RecalculateDisplayOffsets,
	/// and the clipping width is set in Initialize.
	/// </summary>
	protected Vector2 SCROLL_FOOTER_HIDDEN_OFFSET;
	
	protected Vector2 SCROLL_FOOTER_VISIBLE_OFFSET;
	
	protected static Vector2 SCROLL_HEADER_VISIBLE_OFFSET_TOP = new Vector2(0f, 0.0f);
	
	protected static Vector2 SCROLL_HEADER_HIDDEN_OFFSET_TOP = new Vector2(0f, 0.3f);
	
	protected float SCROLL_CONTENT_CLIPPING_WIDTH;
	
	#endregion

	#region Public Fields
	
	
	public UIAlign _scrollAnchor;


	public GameObject _scrollHeader;
	
	
	public UIAlign _scrollBody;
	
	
	public UIAlign _scrollFooter;
	
	public UIWidget _backgroundShadow;
	
	public UIPanel _scrollContentPanel;
	
	
	public float _menuShowHideDuration = 1.0f;
    private GoEaseType _menuShowHideEaseType = GoEaseType.ExpoOut;


	
	#endregion
	
	#region Private Fields
	
	private bool _isAlignmentStale;
	
	private bool _isScrollContentPanelClippingStale;

	#endregion
	
	#region Private Methods

	protected override void Initialize()
	{
		base.Initialize();
		
		// Screen width in UI units, e.g. a 1920x1080 screen with activeHeight 720 gives 1280.
		SCROLL_CONTENT_CLIPPING_WIDTH = Screen.width * ((float)UIRoot.activeHeight / (float)Screen.height);
	}
	
	protected virtual float CalculateScrollContentHeight()
	{
		// Default to a full height screen being allowed
		return UIRoot.activeHeight;
	}
	
	protected virtual float CalculateScrollContentHeightMinimum()
	{
		// Footer height plus half the header height, subtracted from the full UI height. For
		// example, 720 - (60 + 100/2) = 610.
		float scaledFooterHeight = _scrollFooter.transform.localScale.y + (_scrollHeader.transform.localScale.y / 2);
		
		// Calculate the normal height (in full screen width) that would fix once the header and footer are fixed being used
		float scaledHeight = UIRoot.activeHeight - scaledFooterHeight;
		
		return scaledHeight;
	}
	
	protected virtual void RecalculateDisplayOffsets()
	{
		float scaledFooterHeight, scaledHeightMinimum, scaledHeightMaximum, scaledHeight;
		
		scaledFooterHeight = _scrollFooter.transform.localScale.y + (_scrollHeader.transform.localScale.y / 2);
		
		// Calculate the normal height (in full screen width) that would fix once the header and footer are fixed being used
		scaledHeightMinimum = CalculateScrollContentHeightMinimum();

		// Grab the current height of the content from the overridden method
		scaledHeight = scaledHeightMinimum;
		scaledHeightMaximum = CalculateScrollContentHeight();
		
		// Content has the same height as the screen, don't do expanded height calculations
		if (scaledHeightMaximum == UIRoot.activeHeight)
		{
			scaledHeight = scaledHeightMinimum;
		}
		
		// Content height is bigger than the screen height and so must expand with padding on its top/bottom
		else if (scaledHeightMaximum > scaledHeightMinimum)
		{
			// Set the content height to the max required height
			scaledHeight = scaledHeightMaximum;
		}
		
		// Offsets are fractions of activeHeight and are negative downward. With the example
		// numbers, visible = -(610 + 110) / 720 = -1 and hidden = -50/720 ≈ -0.07.
		SCROLL_FOOTER_HIDDEN_OFFSET  = new Vector2(0f, -(50f / UIRoot.activeHeight));
		SCROLL_FOOTER_VISIBLE_OFFSET = new Vector2(0f, -((scaledHeight + scaledFooterHeight) / UIRoot.activeHeight));
		
		float scaleY;
		
		scaleY = scaledHeight;
		_scrollBody.transform.SetLocalScale(float.PositiveInfinity, scaleY, float.PositiveInfinity);
	}
	
	protected void RecalculateScrollContentPanelClipping()
	{
		// The y of the header's lower edge, using its parent's position.
		float headerY = _scrollHeader.transform.parent.localPosition.y - _scrollHeader.transform.localScale.y / 2f;
		
		// Once the header's lower edge is at or above the top of the screen, the whole screen
		// height is clipped.
		if (headerY >= UIRoot.activeHeight / 2f)
		{
			_scrollContentPanel.clipRange = new Vector4(0f, 0f, SCROLL_CONTENT_CLIPPING_WIDTH, UIRoot.activeHeight);
		}
		else
		{
			// Otherwise the clip runs from the screen bottom up to the header's lower edge. With
			// activeHeight 720 and headerY 200, height = 560 and centre = -80 before the panel's
			// own y is subtracted.
			float paddedRootHeight = Mathf.Min(UIRoot.activeHeight, UIRoot.activeHeight / 2f + headerY);
			
			headerY = -(UIRoot.activeHeight - paddedRootHeight) / 2;
			headerY -= _scrollContentPanel.transform.localPosition.y;
			
			_scrollContentPanel.clipRange = new Vector4(0f, headerY, SCROLL_CONTENT_CLIPPING_WIDTH, paddedRootHeight);
		}
	}
	
	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		
		// Set the background shadow to be 0f initially as it
		// has an animation
		if (_backgroundShadow != null)
		{
			_backgroundShadow.alpha = 0f;
		}
		
		RecalculateDisplayOffsets();
		
		// Starts with the footer tucked up and the header above the screen, so the show tween
		// slides both in.
		ScrollFooterOffset = SCROLL_FOOTER_HIDDEN_OFFSET;
		ScrollAnchorOffset = SCROLL_HEADER_HIDDEN_OFFSET_TOP;
		
		RecalculateScrollContentPanelClipping();
		
		// Play scroll sound
		AudioController.Play("MenuScrollRollDown");
	}

	public override void AlignChildren()
	{
		base.AlignChildren();
		
		if (_isScrollContentPanelClippingStale)
		{
			RecalculateScrollContentPanelClipping();
			
			_isScrollContentPanelClippingStale = false;
		}		
	}
	
	protected override void OnAfterShow(MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);
		
		Log.Debug(this, "OnAfterShow()");
	}
	
	protected override void OnBeforeHide(MenuPageStackDirection direction)
	{
		base.OnBeforeHide(direction);
		
		// Play scroll sound
		AudioController.Play("MenuScrollRollUp");
	}
	
	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		
		Log.Debug(this, "OnAfterHide()");
	}
	
	/// <summary>
	/// Offsets can be set by tweens many times in a frame. Alignment runs at most once per frame,
	/// and only while showing.
	/// </summary>
	protected virtual void Update()
	{
		if (IsShowing && _isAlignmentStale)
		{
			_isAlignmentStale = false;
			
			AlignChildren();
		}
	}
	
	#endregion
	
	#region Properties
	
	public Vector2 ScrollAnchorOffset
	{
		get { return _scrollAnchor._relativeOffset; }
		set { 
			_scrollAnchor._relativeOffset = value; 
			
			// Moving the header changes the clip area, so clipping is also recomputed on the next
			// AlignChildren. The footer setter only marks alignment.
			_isAlignmentStale = true;
			
			_isScrollContentPanelClippingStale = true;
		}
	}
	
	public Vector2 ScrollFooterOffset
	{
		get { return _scrollFooter._relativeOffset; }
		set {
				_scrollFooter._relativeOffset = value;
				
				_isAlignmentStale = true;
			}
	}
	
	#endregion
	
	#region Tween Getters
	
	
	protected override AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
	{
		GoTweenFlow menuShowTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		
		// Slide down the scroll header
		menuShowTween.insert(0, GetShowHideScrollHeaderTween(_menuShowHideDuration, SCROLL_HEADER_VISIBLE_OFFSET_TOP));
		
		// Wait a little before sliding down the footer and setting the height of the body
		float scrollFooterInsertTime = (_menuShowHideDuration * 0.2f);
		menuShowTween.insert(scrollFooterInsertTime, GetShowHideScrollBodyTween(_menuShowHideDuration, SCROLL_FOOTER_VISIBLE_OFFSET));
		
		// Tween the background shadow in too...
		if (_backgroundShadow != null)
		{
			menuShowTween.insert(0, _backgroundShadow.AlphaTo((scrollFooterInsertTime + _menuShowHideDuration), 0.5f, false, false, _menuShowHideEaseType, GoUpdateType.TimeScaleIndependentUpdate));
		}

		return menuShowTween;
	}
	
	protected override AbstractGoTween GetMenuHideTween(MenuPageStackDirection direction)
	{
		GoTweenFlow menuHideTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		
		// Determine if we have a footer or not before we animate the out the header
		if (ScrollFooterOffset.y < SCROLL_FOOTER_HIDDEN_OFFSET.y)
		{
			// Bring down the footer and set the body height accordingly
			menuHideTween.insert(0, GetShowHideScrollBodyTween(_menuShowHideDuration, SCROLL_FOOTER_HIDDEN_OFFSET));
			
			// Slide up the scroll header
			menuHideTween.insert(0, GetShowHideScrollHeaderTween(_menuShowHideDuration, SCROLL_HEADER_HIDDEN_OFFSET_TOP));
		}
		else
		{
			// Slide up the scroll header
			menuHideTween.insert(0, GetShowHideScrollHeaderTween(_menuShowHideDuration, SCROLL_HEADER_HIDDEN_OFFSET_TOP));	
		}
		
		// Tween the background shadow out too...
		if (_backgroundShadow != null)
		{
			menuHideTween.insert(0, _backgroundShadow.AlphaTo(_menuShowHideDuration, 0f, false, false, _menuShowHideEaseType, GoUpdateType.TimeScaleIndependentUpdate));
		}
		
		return menuHideTween;
	}
	
	public override float GetAnimationDuration(bool show, MenuPageStackDirection direction)
	{
		return show ? _menuShowHideDuration * 0.2f + _menuShowHideDuration : _menuShowHideDuration;
	}
	
    protected AbstractGoTween GetShowHideScrollHeaderTween(float duration, Vector2 offsetTo)
    {
        return new GoTween(
            this,
            duration,
            new GoTweenConfig()
            .vector2Prop("ScrollAnchorOffset", offsetTo, false)
            .setEaseType(_menuShowHideEaseType)
            .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
    }

    protected AbstractGoTween GetShowHideScrollBodyTween(float duration, Vector2 offsetTo)
    {
        return new GoTween(
            this,
            duration,
            new GoTweenConfig()
                .vector2Prop("ScrollFooterOffset", offsetTo, false)
                .setEaseType(_menuShowHideEaseType)
                .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
    }
	#endregion
}
