/*
 * Shows a MessageBox as a modal dialog page. The static display handler stores the box on the live
 * instance and calls Show, or falls back to the box's own default display. OnBeforeShow reads that
 * stored box to fill the labels, choose and size the icon, and stack title, icon, message and
 * buttons from the top edge downward, sizing the background from fixed paddings. A button click
 * records the result and hides the page, and OnAfterHide clears the stored box before passing the
 * result to its HandleResult.
 */
using UnityEngine;
using System;
using ZensaLor;

public class MenuPageMessageBox : MenuPageModalDialog
{
	#region Constants
	
	/// <summary>
	/// Layout sizes in UI units; the vertical ones are summed in OnBeforeShow into the background
	/// height.
	/// </summary>
	private const float BUTTON_HEIGHT     = 80f;
	
	private const float PADDING_EDGES     = 30f;
	
	private const float PADDING_MESSAGE   = 35f;
	
	private const float PADDING_ICON      = 15f;	
	
	private const float BUTTON_OFFSET     = 100f;
	
	private const float BUTTON_MAX_TEXT_WIDTH = 100f;
	
	#endregion
	
	
	#region Public Fields
	
	public UILabel _labelTitle;
	
	public UILabel _labelMessage;
	
	public UILabel _labelButtonPositive;
	
	public UILabel _labelButtonNegative;
	
	public UIWidget _backgroundContent;
	
	public UIWidget _backgroundShadow;
	
	public UISprite _icon;

	public UISprite _iconBackground;
	
	public Vector2 _iconMaxDimensions;

	public Transform _containerButtons;
	
	public Transform _buttonPositive;

	public Transform _buttonNegative;

	public Transform _containerContent;
	
	#endregion
	
	
	#region Private Properties
	
	/// <summary>
	/// Null until the first show; it then holds the unscaled button label scale.
	/// </summary>
	private Vector3? _buttonLabelDefaultScale;
	
	#endregion
	
	
	#region Private Fields

	/// <summary>
	/// Written by the button handlers and read in OnAfterHide once the hide animation finishes.
	/// </summary>
	private bool _lastResult;

	private MessageBox _currentMessageBox;
	
	#endregion
	
	#region Static
	
	private static InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageMessageBox> _instanceReference = new InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageMessageBox>();
	
	/// <summary>
	/// The box goes to its default display if the singleton manager is not awake or no instance is
	/// registered, so each box gets shown one way or the other.
	/// </summary>
	public static void SylatroConfiguration_MessageBoxDisplayHandler(MessageBox messageBox)
	{	
		if (!InactiveSingletonMonoBehaviorManager.IsAwake)
		{
			messageBox.ShowDefaultMessageBox(messageBox);
			return;
		}
		
		if (_instanceReference.HasInstance)
		{
			// This must be set before Show because OnBeforeShow reads _currentMessageBox for every
			// label and option.
			_instanceReference.Instance._currentMessageBox = messageBox;
			_instanceReference.Instance.Show();
		}
		else
		{
			Log.Warning(messageBox, "No instance of MenuPageMessageBox found. Showing default message box.");
			messageBox.ShowDefaultMessageBox(messageBox);
		}
	}
	
	#endregion
	
	
	#region Private/Protected Methods

	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		
		// Reset the content container to full scale while it is laid out
		_containerContent.localScale = Vector3.one; 
		
		// Cache the default scale of the button labels
		if (!_buttonLabelDefaultScale.HasValue)
		{
			// This is cached before any ScaleTextToFit call, so each later show starts from the
			// original scale rather than one already shrunk to fit a previous text.
			_buttonLabelDefaultScale = _labelButtonPositive.transform.localScale;
		}
		
		_labelTitle.text = _currentMessageBox.Title;
		_labelMessage.text = _currentMessageBox.Message;
		_labelButtonPositive.text = _currentMessageBox.ButtonPositiveText;
		_labelButtonNegative.text = _currentMessageBox.ButtonNegativeText;
		
		// The icon shows only when Context is a boxed IconType other than None; a null Context or
		// one of any other type hides it.
		bool showIcon = _currentMessageBox.Context is IconType && ((IconType)_currentMessageBox.Context) != IconType.None;
		
		bool iconIsSkill = false;
		
		// Only attempt to show the icon if we have an icon to show
		if (showIcon)
		{
			IconType iconType = ((IconType)_currentMessageBox.Context);
			
			// Icons whose enum names start with Skill or Level get the background sprite behind
			// them.
			iconIsSkill = IconNeedsBackground(iconType);
			
			_icon.enabled = true;
			_iconBackground.enabled = iconIsSkill;
			
			if (iconIsSkill)
			{
				// If the icon is a skill icon, set the initial size of the Image Background to be the
				// maximum dimensions allowed
				_iconBackground.transform.SetLocalScale(_iconMaxDimensions.x, _iconMaxDimensions.y, float.PositiveInfinity);
				// Set the skill icon to be slightly smaller than the maximum allowed to allow the
				// background to peek through
				_icon.ChangeSprite(iconType, _iconMaxDimensions * 0.9f);
			}
			else
			{
				// Without a background, the icon itself may use the full maximum size.
				_icon.ChangeSprite(iconType, _iconMaxDimensions);
			}
		}
		else
		{
			_icon.enabled = false;
			_iconBackground.enabled = false;
		}
		
		// Reset the scale of the button labels
		_labelButtonPositive.transform.localScale = _buttonLabelDefaultScale.Value;
		_labelButtonNegative.transform.localScale = _buttonLabelDefaultScale.Value;
		
		
		// Only the width is limited, to 100; float.MaxValue leaves the height effectively
		// unbounded.
		Vector2 buttonLabelMaxDimensions = new Vector2(BUTTON_MAX_TEXT_WIDTH, float.MaxValue);

		// Scale the label to fit within the buttons
		_labelButtonPositive.ScaleTextToFit(buttonLabelMaxDimensions);
		_labelButtonNegative.ScaleTextToFit(buttonLabelMaxDimensions);
		
		// An empty title counts as zero size, which removes both the title and its padding from
		// the layout below.
		Vector2 titleSize   = string.IsNullOrEmpty(_labelTitle.text) ? Vector2.zero : _labelTitle.CalculateScaledRelativeSize();
		Vector2 contentSize = _labelMessage.CalculateScaledRelativeSize();
		
		Vector2 backgroundSize = _backgroundContent.transform.localScale.ToVector2();
		// For skill icons the background is the larger element (the icon is 0.9 of its size), so
		// its scale sets the space reserved.
		Vector2 imageSize      = iconIsSkill ? _iconBackground.transform.localScale.ToVector2() : _icon.transform.localScale.ToVector2();
		
		// The height is summed top to bottom. With no title or icon and a message 100 high: 30 +
		// 100 + 35 + 80 + 30 = 275. A 40-high title adds 40 + 35, giving 350.
		backgroundSize.y = PADDING_EDGES;
		
		if (titleSize != Vector2.zero)
		{
			backgroundSize.y += titleSize.y + PADDING_MESSAGE;
		}
		
		if (showIcon)
		{
			backgroundSize.y += imageSize.y + PADDING_ICON;
		}
		
		backgroundSize.y += contentSize.y + PADDING_MESSAGE;
		
		backgroundSize.y += BUTTON_HEIGHT + PADDING_EDGES;
		
		// offsetY is a cursor that starts at the top edge and moves down; scaleY is reused here
		// only as a temporary for each y position.
		float offsetY, scaleY;
		
		scaleY = backgroundSize.y;
		
		_backgroundContent.transform.SetLocalScale(float.PositiveInfinity, scaleY, float.PositiveInfinity);
		
		// The background is centred on the origin, so its top edge sits at half its height.
		offsetY = backgroundSize.y / 2f;
		
		if (titleSize != Vector2.zero)
		{
			// Each element is centred by subtracting its padding plus half its height, placing it,
			// then subtracting the other half.
			offsetY -= PADDING_EDGES + titleSize.y / 2f;
			
			scaleY = offsetY;
			_labelTitle.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
			
			offsetY -= titleSize.y / 2f;
			
			if (showIcon)
			{
				// The gap between title and icon is PADDING_MESSAGE, matching the height sum
				// above.
				offsetY -= PADDING_MESSAGE + imageSize.y / 2f;
				
				scaleY = offsetY;
				_icon.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
				// The background copies the icon's position so it stays centred behind it.
				_iconBackground.transform.localPosition = _icon.transform.localPosition;
				
				offsetY -= imageSize.y / 2f;
				
				offsetY -= PADDING_ICON + contentSize.y / 2f;
			}
			else
			{
				offsetY -= PADDING_MESSAGE + contentSize.y / 2f;
			}
			
			scaleY = offsetY;
			_labelMessage.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
			
			offsetY -= contentSize.y / 2f;
		}
		else
		{
			// Without a title, the first element sits PADDING_EDGES below the top edge.
			if (showIcon)
			{
				offsetY -= PADDING_EDGES + imageSize.y / 2f;
				
				scaleY = offsetY;
				_icon.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
				_iconBackground.transform.localPosition = _icon.transform.localPosition;
				
				offsetY -= imageSize.y / 2f;
				
				offsetY -= PADDING_ICON + contentSize.y / 2f;
			}
			else
			{
				offsetY -= PADDING_EDGES + contentSize.y / 2f;
			}
			
			scaleY = offsetY;
			_labelMessage.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
		}
		
		// The button row centre lies BUTTON_HEIGHT/2 + PADDING_EDGES above the bottom edge. For a
		// height of 275: -(275 - 140) / 2 = -67.5, and the bottom edge at -137.5 plus 30 plus 40
		// gives -67.5.
		scaleY = -(backgroundSize.y - (BUTTON_HEIGHT + PADDING_EDGES * 2)) / 2f;
		_containerButtons.transform.SetLocalPosition(float.PositiveInfinity, scaleY, float.PositiveInfinity);
		
		
		// With two buttons, positive sits at x -100 and negative at x +100; a lone positive button
		// is centred at x 0.
		if (_currentMessageBox.ShowNegativeButton)
		{
			_buttonNegative.gameObject.SetActive(true);
			_buttonNegative.SetLocalPosition(BUTTON_OFFSET, float.PositiveInfinity, float.PositiveInfinity);
			_buttonPositive.SetLocalPosition(-BUTTON_OFFSET, float.PositiveInfinity, float.PositiveInfinity);
		}
		else
		{
			_buttonNegative.gameObject.SetActive(false);
			_buttonPositive.SetLocalPosition(0, float.PositiveInfinity, float.PositiveInfinity);
		}
		
		// Set the content container initial scale to be zero
		// i.e. it will start with animation
		_containerContent.localScale = Vector3.zero; 
	}
	
	private bool IconNeedsBackground(IconType iconType)
	{
		string iconString = iconType.ToString();
		// Matching ignores case under the current culture, against the enum value's name string.
		return iconString.StartsWith("Skill", StringComparison.CurrentCultureIgnoreCase) ||
			   iconString.StartsWith("Level", StringComparison.CurrentCultureIgnoreCase);
	}
	
	private void PositiveButton_OnClick()
	{
		// The result is stored rather than reported now; it is delivered in OnAfterHide once
		// hiding completes.
		_lastResult = true;
		
		this.Hide();
	}
	
	private void NegativeButton_OnClick()
	{
		_lastResult = false;
		
		this.Hide();
	}
	
	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		
		// The field is cleared before HandleResult runs, so a new box shown from inside that
		// callback through the static handler keeps its reference instead of having it set to
		// null.
		MessageBox currentMessageBox = _currentMessageBox;
		
		_currentMessageBox = null;
		
		currentMessageBox.HandleResult(_lastResult);
	}
	
	protected override AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
	{
		// Both tweens update independently of the time scale, so the dialog animates even when
		// game time is scaled down.
		GoTweenFlow menuShowTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		float animationDuration = .5f;
		// The content grows from the zero scale set at the end of OnBeforeShow, with a BackOut
		// overshoot, while the shadow fades to half alpha.
		menuShowTween.insert(0, _containerContent.LocalScaleTo(animationDuration, Vector3.one, false, false, GoEaseType.BackOut, GoUpdateType.TimeScaleIndependentUpdate));
		menuShowTween.insert(0, _backgroundShadow.AlphaTo(animationDuration, 0.5f, false, false, null, GoUpdateType.TimeScaleIndependentUpdate));
		return menuShowTween;
	}
	
	protected override AbstractGoTween GetMenuHideTween(MenuPageStackDirection direction)
	{
		GoTweenFlow menuHideTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		float animationDuration = .3f;
		// Hiding reverses the show tween in 0.3 seconds: it shrinks the content to zero with
		// BackIn and fades the shadow out fully.
		menuHideTween.insert(0, _containerContent.LocalScaleTo(animationDuration, Vector3.zero, false, false, GoEaseType.BackIn, GoUpdateType.TimeScaleIndependentUpdate));
		menuHideTween.insert(0, _backgroundShadow.AlphaTo(animationDuration, 0f, false, false, null, GoUpdateType.TimeScaleIndependentUpdate));
		return menuHideTween;
	}
			
	public override float GetAnimationDuration(bool show, MenuPageStackDirection direction)
	{
		// These values must stay equal to the animationDuration values in the two tween getters
		// (0.5 and 0.3).
		return show ? 0.5f : 0.3f;
	}
	
	#endregion
}
