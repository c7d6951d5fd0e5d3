/*
 * Queues notifications and shows them one at a time. The static entry points wrap a title, message
 * and icon and pass them to the registered instance, which enqueues them and, when idle, schedules
 * Show after a real-time delay. Each show dequeues one notification, sets the text and icon, and
 * widens the background from collapsed to a width fitted to the text. When the widening ends, Hide
 * is scheduled after the display duration. OnAfterHide shows again while the queue is not empty,
 * and the tweens drive the alpha properties by their name strings.
 */
using UnityEngine;
using System.Collections;
using System;
using ZensaLor;
using System.Collections.Generic;
using System.Linq;

public class MenuPageNotificationWindow : MenuPage
{
	#region Private Constructs
	
	/// <summary>
	/// Immutable once constructed; the two-argument constructor uses IconType.None for the icon.
	/// </summary>
	private class NotificationMessage
	{
		public NotificationMessage(string title, string message) : this(title, message, IconType.None)
		{
		}
		
		public NotificationMessage(string title, string message, IconType icon)
		{
			Title = title;
			Message = message;
			Icon = icon;
		}
		
		public string Title { get; private set; }
		
		public string Message { get; private set; }
		
		public IconType Icon { get; private set; }
		
		public override string ToString()
		{
			return string.Format("[NotificationMessage: Title={0}, Message={1}, Icon={2}]", Title, Message, Icon);
		}
	}
	
	#endregion
	
	
	#region Public Fields
	
	
	public UIAlign _anchorPoint;
	
	
	public Transform _container;
	
	
	public UISprite _background;
	
	
	public UILabel _title;
	
	
	public UILabel _message;
	
	
	public UISprite _icon;
	
	
	public UISprite _iconSkillBackground;
	
	
	public Vector2 _iconMaxDimensions;
	
	
	public Vector2 _iconSkillMaxDimensions;
		
	
	/// <summary>
	/// Seconds of real time between the first enqueue while idle and the Show call.
	/// </summary>
	public float _notificationDisplayDelay = 0.5f;
	
	
	/// <summary>
	/// Seconds of real time the fully widened window stays up before Hide is called.
	/// </summary>
	public float _notificationDisplayDuration = 3.0f;
	
	#endregion
	
	
	#region Private Fields
	
	
	/// <summary>
	/// Set once in Awake to twice the icon's local x; for example, an icon at x 40 gives 80.
	/// </summary>
	private float _backgroundWidthCollapsed;

	
	/// <summary>
	/// Recomputed on each show from the current text widths.
	/// </summary>
	private float _backgroundWidthExpanded;
	
	
	private float _iconAndBackgroundAlpha;
	
	
	private float _textAlpha;
	
	
	private float _iconAlpha;
	
	
	private Queue<NotificationMessage> _notificationQueue = new Queue<NotificationMessage>();
	
	
	/// <summary>
	/// This stops a burst of enqueues during the delay from scheduling several Show calls;
	/// OnBeforeShow clears it.
	/// </summary>
	private bool _isWaitingForDelayedNotificationDisplay;
	
	#endregion

	#region Static
	
	private static InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageNotificationWindow> _instanceReference = new InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageNotificationWindow>();
	
	#endregion
	
	#region Private Methods
	
	protected override void Awake()
	{
		base.Awake();
		
		_backgroundWidthCollapsed = _icon.transform.localPosition.x * 2f;
	}
	
	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		
		// Play the notification sound
		AudioController.Play("MenuNotification");

		// Grab the notification from the queue (or create a default one)
		NotificationMessage notification = _notificationQueue.Count > 0 ? _notificationQueue.Dequeue() : new NotificationMessage("HMMM....", "All your base are belong to us!", IconType.ZombieHeadBloody);
		
		// This one flag chooses both the background's visibility and which maximum size the icon
		// is fitted into.
		bool iconIsSkill = notification.Icon.GetRequiresBackground();
		
		// Decide whether or not to show the skill sprite
		_iconSkillBackground.gameObject.SetActive(iconIsSkill);
		
		// Set the icon - since we're using auto-resize lets pass in the max
		// possible sprite dimensions
		_icon.ChangeSprite(notification.Icon, iconIsSkill ? _iconSkillMaxDimensions : _iconMaxDimensions);
		
		// Set the message title and contents
		_message.text = notification.Message;
		_title.text = notification.Title;
		
		// Set the initial opacity
		IconAndBackgroundAlpha = 0f;
		// The IconAndBackgroundAlpha setter already zeroed the icon alpha, so every element now
		// starts invisible for the show tween.
		TextAlpha = 0f;
		
		// The title's x position serves as padding on each side. With x 90, a message 300 wide and
		// a title 200 wide, the expanded width is 90*2 + 300 = 480.
		float paddingWidth = _title.transform.localPosition.x;
		
		float messageWidth = Mathf.Max(_message.CalculateScaledRelativeSize().x, _title.CalculateScaledRelativeSize().x);
		
		_backgroundWidthExpanded = paddingWidth * 2 + messageWidth;
		
		Vector3 backgroundScale = _background.transform.localScale;
		// The background starts collapsed; the show tween widens it to _backgroundWidthExpanded.
		backgroundScale.x = _backgroundWidthCollapsed;
		_background.transform.localScale = backgroundScale;
		
		// The container is shifted left by half the expanded width, for example -240 when the
		// width is 480.
		_container.localPosition = new Vector3(-_backgroundWidthExpanded / 2, 0, 0);
		
		// Clearing the flag here lets a later enqueue, made while idle, schedule a new delayed
		// show.
		_isWaitingForDelayedNotificationDisplay = false;
	}
	
	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		
		// We have another queued notification to show:
		if (_notificationQueue.Count > 0)
		{
			// A queued notification is shown at once, without _notificationDisplayDelay.
			Show();
		}
	}
	
	
	#endregion
	
	#region Public Methods
	
	public static void ShowAchievementUnlockedNotification(AchievementType achievementType)
	{
		// The title is the localized ACHIEVEMENT_UNLOCKED_NOTIFICATION string, and the message is
		// the achievement's name.
		ShowNotificationMessage(SingletonMonoBehaviour<LocalizationManager>.instance.Get("ACHIEVEMENT_UNLOCKED_NOTIFICATION"), achievementType.GetName(), IconType.AchievementUnlocked);
	}
	
	public static void ShowNotificationMessage(string title, string message)
	{
		ShowNotificationMessage(new NotificationMessage(title, message));
	}
	
	public static void ShowNotificationMessage(string title, string message, IconType icon)
	{
		ShowNotificationMessage(new NotificationMessage(title, message, icon));
	}
	
	private static void ShowNotificationMessage(NotificationMessage notificationMessage)
	{
		if (_instanceReference.HasInstance)
		{
			_instanceReference.Instance.ShowNotificationMessageInternal(notificationMessage);
		}
		else
		{
			// Without an instance, the notification is logged and dropped rather than queued.
			Log.Error(notificationMessage, "No instance of MenuPageNotificationWindow found");
		}
	}
	
	private void ShowNotificationMessageInternal(NotificationMessage notificationMessage)
	{
		// Queue the notification to be shown
		_notificationQueue.Enqueue(notificationMessage);
		
		// If we're not showing we wait `notificationDisplayDelay` to show.
		if (!IsShowing && !_isWaitingForDelayedNotificationDisplay)
		{
			_isWaitingForDelayedNotificationDisplay = true;
			// The delay uses real time, so it runs even when game time is scaled.
			ActionUtils.CallDelayed(this, _notificationDisplayDelay, TimeType.RealTime, Show);
		}
	}

	/// <summary>
	/// This is the completion callback of the widening tween, so the visible time runs from the end
	/// of widening plus _notificationDisplayDuration.
	/// </summary>
	private void NotificationDisplayTimerTrigger(AbstractGoTween tween)
	{
		ActionUtils.CallDelayed(this, _notificationDisplayDuration, TimeType.RealTime, Hide);
	}
	
	protected override AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
	{
		float durationLength = 0.25f;
		float delay = 0f;
		
		GoTweenFlow menuShowTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		
		menuShowTween.insert(0, GetContainerFadeTween(durationLength * 2, 1f));
		// Timeline: background and icon fade in from 0 to 0.5 s, widening runs from 0.25 to 0.75
		// s, text fades in from 0.4 to 0.65 s, and the icon pulse starts at 0.5 s.
		menuShowTween.insert(durationLength, GetContainerResizeTween(durationLength * 2, _backgroundWidthExpanded, NotificationDisplayTimerTrigger));
		
		delay = 0.4f;
		
		menuShowTween.insert(delay, GetTextFadeTween(durationLength, 1));
		// The pulse ping-pongs IconAlpha toward 0.3 for six iterations.
		menuShowTween.insert(delay + 0.1f, GetIconPulseTween(durationLength * 3, 0.3f));
		return menuShowTween;
	}
	
	protected override AbstractGoTween GetMenuHideTween(MenuPageStackDirection direction)
	{
		float durationLength = 0.25f;
		
		GoTweenFlow menuShowTween = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		
		menuShowTween.insert(0, GetTextFadeTween(durationLength, 0));
		// Text fades out from 0 to 0.25 s while the strip shrinks from 0 to 0.5 s, then the
		// background and icon fade out from 0.25 to 0.75 s.
		menuShowTween.insert(0, GetContainerResizeTween(durationLength * 2, _backgroundWidthCollapsed));
		menuShowTween.insert(durationLength, GetContainerFadeTween(durationLength * 2, 0));
		
		return menuShowTween;
	}
	
	public override float GetAnimationDuration(bool show, MenuPageStackDirection direction)
	{
		// This is 0.75 s for both directions, which matches the hide flow; the show flow's icon
		// pulse, starting at 0.5 s, runs past it.
		return 0.25f * 3f;
	}
	
	#endregion
	
	#region Tween Setters/Getters
	
	/// <summary>
	/// The tweens address this property by the string "IconAndBackgroundAlpha", so renaming it
	/// breaks them. Its setter also drives IconAlpha.
	/// </summary>
	public float IconAndBackgroundAlpha
	{
		get { return _iconAndBackgroundAlpha; }
		set
		{
			_iconAndBackgroundAlpha = value;
			
			_background.alpha = _iconAndBackgroundAlpha;
			
			IconAlpha = _iconAndBackgroundAlpha;
		}
	}
	
	public float TextAlpha
	{
		get { return _textAlpha; }
		set
		{
			_textAlpha = value;
			
			_message.alpha = _textAlpha;
			_title.alpha = _textAlpha;
		}
	}
	
	/// <summary>
	/// Covers the icon and its skill background together; the pulse tween sets it by name.
	/// </summary>
	public float IconAlpha
	{
		get { return _iconAlpha; }
		set
		{
			_iconAlpha = value;
			
			_icon.alpha = _iconAlpha;
			_iconSkillBackground.alpha = _iconAlpha;
		}
	}
	
	#endregion
	
	#region Tween Getters
	
	private AbstractGoTween GetIconPulseTween(float duration, float minAlpha)
	{
		return new GoTween(this, duration, new GoTweenConfig()
			.floatProp("IconAlpha", minAlpha, false)
			.setEaseType(GoEaseType.Linear)
			.setIterations(6, GoLoopType.PingPong)
			.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
	
	private AbstractGoTween GetContainerFadeTween(float duration, float targetAlpha)
	{
		return new GoTween(this, duration, new GoTweenConfig()
			.floatProp("IconAndBackgroundAlpha", targetAlpha, false)
			.setEaseType(GoEaseType.ExpoOut)
			.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
	
	/// <summary>
	/// Only x changes; y and z are read when the tween is created. The optional handler runs when
	/// the tween completes.
	/// </summary>
	private AbstractGoTween GetContainerResizeTween(float duration, float width, Action<AbstractGoTween> onCompleteHandler = null)
	{
		return new GoTween(
			_background.transform,
			duration,
			new GoTweenConfig().scale(new Vector3(width, _background.transform.localScale.y, _background.transform.localScale.z), false)
				.setEaseType(GoEaseType.ExpoOut)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate), onCompleteHandler);
	}
	
	private AbstractGoTween GetTextFadeTween(float duration, float targetAlpha)
	{
		return new GoTween(
			this,
			duration,
			new GoTweenConfig()
				.floatProp("TextAlpha", targetAlpha, false)
				.setEaseType(GoEaseType.ExpoOut)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
	
	#endregion
}
