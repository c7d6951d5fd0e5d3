/*
 * Shows queued banner notifications on the HUD. ShowNotification enqueues a message and starts
 * showing it only when no tween is running. Each notification runs a GoTweenFlow that slides the
 * contents in from the right and fades in, holds, then fades out and slides off to the left. When
 * the flow completes it stops the tween and shows the next queued item after the interval delay. A
 * non-null _tween is what marks a notification as showing. StopTween resets position, alpha and
 * visibility, and disabling also clears the queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDIYFNotification : MonoBehaviour
{
    public float _padding = 40.0f;
    public float _notificationIntervalDelay = 0.5f;
    public float _notificationDisplayDuration = 1.5f;
    
    public UILabel _label;
    public UISprite _icon;
    public Transform _contentsContainer;
    public UISprite _background;

    private AbstractGoTween _tween;

    private readonly Queue<IYFNotification> _notificationQueue = new Queue<IYFNotification>();

    /// <summary>
    /// Immutable queue entry holding the message key, icon and optional sound.
    /// </summary>
    private class IYFNotification
    {
        public IYFNotification(string message, IconType icon, string soundName)
        {
            Message = message;
            Icon = icon;
            SoundName = soundName;
        }

        public string Message { get; private set; }
        public IconType Icon { get; private set; }
        public string SoundName { get; private set; }

        public override string ToString()
        {
            return string.Format("[IYFNotification: Message={0}, Icon={1}, SoundName={2}]", Message, Icon, SoundName);
        }
    }

    private void Awake()
    {
        _background.transform.SetLocalScale(Screen.width * 2, float.PositiveInfinity, float.PositiveInfinity);
        // Starts hidden and idle.
        StopTween();
    }

    public void ShowNotification(string message, IconType icon = IconType.None, string soundName = "")
    {
        _notificationQueue.Enqueue(new IYFNotification(message, icon, soundName));

        // When a notification is running, its completion handler dequeues this one later.
        if (IsShowingNotification == false)
        {
            ShowNextNotification(0.0f);
        }
    }

    private void ShowNextNotification(float delay)
    {
        if (_notificationQueue.Count > 0)
        {
            ShowNotification(_notificationQueue.Dequeue(), delay);
        }
    }

    private void ShowNotification(IYFNotification iyfNotification, float delay)
    {
        _icon.ChangeSprite(iyfNotification.Icon);
        _label.LocalizeText(iyfNotification.Message);

        _contentsContainer.gameObject.SetActive(true);
        _background.gameObject.SetActive(true);
        // The icon is shown only when the sprite name is not empty.
        _icon.gameObject.SetActive(!string.IsNullOrEmpty(_icon.spriteName));

        AlignIconAndLabel();

        // The completion handler chains the queue: reset, then show the next item after
        // _notificationIntervalDelay.
        var tweenFlow = new GoTweenFlow(new GoTweenCollectionConfig().onComplete(delegate(AbstractGoTween tween)
        {
            StopTween();
            ShowNextNotification(_notificationIntervalDelay);
        }));

        var delayCurrent = delay;
        // Slides in to the center from the off-screen position set by StopTween.
        var localPassiveTweenContainer = _contentsContainer.LocalPositionTo(0.3f, Vector3.zero, false, false, GoEaseType.BackOut);

        if (string.IsNullOrEmpty(iyfNotification.SoundName) == false)
        {
            localPassiveTweenContainer.setOnStartHandler(delegate(AbstractGoTween tween) { AudioController.Play(iyfNotification.SoundName); });
        }

        tweenFlow.insert(delayCurrent, localPassiveTweenContainer);
        tweenFlow.insert(delayCurrent, new GoTween(this, 0.3f, new GoTweenConfig().floatProp("Alpha", 1.0f)));

        // Example: with delay 0.5, the fade-in ends at 0.8; a 1.5 hold then starts the fade-out at
        // 2.3, which ends at 2.6.
        delayCurrent += 0.3f + _notificationDisplayDuration;

        tweenFlow.insert(delayCurrent, new GoTween(this, 0.3f, new GoTweenConfig().floatProp("Alpha", 0.0f)));
        tweenFlow.insert(delayCurrent, _contentsContainer.LocalPositionTo(0.3f, new Vector3(-Screen.width, 0.0f, 0.0f), false, false, GoEaseType.BackIn));

        _tween = tweenFlow;
        tweenFlow.play();
    }

    private void AlignIconAndLabel()
    {
        if (_icon.gameObject.activeSelf == false)
        {
            _label.transform.SetLocalPosition(0.0f, float.PositiveInfinity, float.PositiveInfinity);
            return;
        }

        var iconWidth = _icon.transform.localScale.x;
        var labelWidth = _label.MeasureText().x;
        // Centers the pair: the label shifts right by half of (icon + padding) and the icon left
        // by half of (label + padding); icon 50, label 200 and padding 40 give label +45 and icon
        // -120.
        var paddedIconWidth = (iconWidth + _padding) / 2.0f;
        var paddedLabelWidth = (labelWidth + _padding) / 2.0f;

        _label.transform.SetLocalPosition(paddedIconWidth, float.PositiveInfinity, float.PositiveInfinity);
        _icon.transform.SetLocalPosition(-paddedLabelWidth, float.PositiveInfinity, float.PositiveInfinity);
    }

    public float Alpha
    {
        get { return _label.alpha; }
        set
        {
            _label.alpha = value;
            _icon.alpha = value;
            // The background tops out at 75% opacity.
            _background.alpha = value * 0.75f;
        }
    }

    private void StopTween()
    {
        if (_tween != null)
        {
            _tween.destroy();
        }

        _tween = null;

        // Parks the contents one screen width to the right, where the next slide-in starts.
        _contentsContainer.SetLocalPosition(Screen.width, float.PositiveInfinity, float.PositiveInfinity);
        Alpha = 0.0f;

        _contentsContainer.gameObject.SetActive(false);
        _background.gameObject.SetActive(false);
    }

    public bool IsShowingNotification { get { return _tween != null; } }

    private void OnDisable()
    {
        StopTween();
        // Dropping the queue keeps stale messages from showing after re-enabling.
        _notificationQueue.Clear();
    }
}
