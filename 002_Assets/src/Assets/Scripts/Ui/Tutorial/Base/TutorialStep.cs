/*
 * The base for one tutorial panel. The player must perform an action _iterationsMax times before
 * the panel fades out and reports completion. Show resets state, widens the background to fit the
 * title, and fades the widgets in; only then does OnShowComplete let subclasses subscribe to
 * gameplay events. Each action calls CompleteStep, usually after a highlight animation. The last
 * one sets the Int32.MinValue sentinel and hides with a fade, and OnHideComplete then calls the
 * hide and completion callbacks set by SetCallBackHandlers. _hasCalledHide allows one hide per
 * Show, and the widget colors captured in Awake are restored on show, reset and hide.
 */
using ZensaLor;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TutorialStep : MonoBehaviour {
    /// <summary>
    /// Lower bound for the background's x scale the first time it is measured.
    /// </summary>
    private const float MIN_BACKGROUND_WIDTH = 410f;

    public UILabel _title;
    public UISprite _background;
    public UIWidget[] _widgets;
    /// <summary>
    /// How many times the player must perform the action before the step counts as done.
    /// </summary>
    public int _iterationsMax = 3;

    /// <summary>
    /// Cleared by Show and set by Hide, so repeated hide requests for one showing do nothing.
    /// </summary>
    private bool _hasCalledHide;
    private bool _isFadingIn;
    private bool _isFadingOut;
    private float _durationFadeOut;
    private float _durationHighlight;
    private Color _colorHighlight;
    private Dictionary<UIWidget, Color> _widgetsOriginalColor;
    /// <summary>
    /// Counts finished iterations; Int32.MinValue means the step is done, see IsComplete.
    /// </summary>
    private int _iterationCurrent;
    private bool _isVisible;
    private AbstractGoTween _fadeTween;
    /// <summary>
    /// Null until the first Show; the default width is captured only once.
    /// </summary>
    private float? _defaultBackgroundWidth;
    private Action<TutorialController.TutorialType> _tutorialController_onTutorialStepComplete;
    private Action _tutorialController_onTutorialStepHide;

    public abstract TutorialController.TutorialType TutorialType {
        get;
    }

    public virtual void Awake() {
        if (_widgets.Length == 0) {
            // An empty inspector array means every widget on this object and its children takes
            // part.
            _widgets = GetComponentsInChildren<UIWidget>();
        }

        // A widget must not appear twice in _widgets, because Dictionary.Add throws on a duplicate
        // key.
        _widgetsOriginalColor = new Dictionary<UIWidget, Color>(_widgets.Length);
        foreach (UIWidget widget in _widgets) {
            _widgetsOriginalColor.Add(widget, widget.color);
        }
    }

    public void SetCallBackHandlers(Action<TutorialController.TutorialType> onTutorialStepComplete, Action onTutorialStepHide) { 
        _tutorialController_onTutorialStepComplete = onTutorialStepComplete;
        _tutorialController_onTutorialStepHide = onTutorialStepHide;
    }

    public virtual void Show(float durationFadeIn, float durationFadeOut, float durationHighlight, Color colorHighlight) {
        _iterationCurrent = 0;
        _isFadingIn = true;
        _hasCalledHide = false;
        _durationHighlight = durationHighlight;
        _colorHighlight = colorHighlight;
        _isVisible = true;

        gameObject.SetActive(true);
        ScaleBackgroundWidthUpToFitText(_title);           
        ResetWidgetsToOriginalColor();
        // Virtual, so subclasses also clear their per-iteration flags here.
        Reset();
        _durationFadeOut = durationFadeOut;

        if (durationFadeIn > 0.0f) {
            // Handlers are wired only when the fade-in ends, so player actions during the fade-in
            // do not count.
            FadeWidgets(true, durationFadeIn, OnShowComplete);
        } else {
            // Stops any fade still running from an earlier show or hide before the step completes
            // at once.
            if (_fadeTween != null) {
                _fadeTween.destroy();
                _fadeTween = null;
            }
            OnShowComplete();
        }
    }

    /// <summary>
    /// Example: a first call with scale x 300 sets it to 410. A title 350 wide needs 350 + 120 =
    /// 470, which is more than 410, so the scale becomes 470. A title 200 wide (320) leaves it at
    /// 410. The width is never reset after the first call, so it only grows.
    /// </summary>
    protected void ScaleBackgroundWidthUpToFitText(UILabel label) {
        if (_defaultBackgroundWidth == null) {
            _defaultBackgroundWidth = _background.transform.localScale.x > MIN_BACKGROUND_WIDTH
                ? _background.transform.localScale.x
                : MIN_BACKGROUND_WIDTH;
            _background.transform.SetLocalScale(_defaultBackgroundWidth.Value);
        }

        UILocalizeAndScale localizeAndScale = label.GetComponent<UILocalizeAndScale>();
        if (localizeAndScale != null) {
            // Localizing before measuring makes the width fit the text actually shown.
            localizeAndScale.Localize();
            localizeAndScale.enabled = false;
        }

        float padding = 120f;
        float labelWidth = label.CalculateScaledRelativeSize().x;
        if (labelWidth + padding > _background.transform.localScale.x) {
            _background.transform.SetLocalScale(labelWidth + padding);
        }
    }

    protected virtual void Reset() {
        ResetWidgetsToOriginalColor();
    }

    protected virtual void OnShowComplete() {
        _isFadingIn = false;
        // If Hide ran during the fade-in, the handlers are never wired.
        if (!_hasCalledHide) {
            WireEventHandlers();
        }
    }

    protected virtual void OnHideComplete(bool isStepComplete) {
        gameObject.SetActive(false);
        ResetWidgetsToOriginalColor();
        _isFadingOut = false;
        _isVisible = false;
        // The hide callback runs before the completion callback, so the controller clears its
        // current step before it advances to the next one.
        ActionUtils.TryCall(_tutorialController_onTutorialStepHide);
        if (isStepComplete) {
            ActionUtils.TryCall(_tutorialController_onTutorialStepComplete, TutorialType);
        }
    }

    private void ResetWidgetsToOriginalColor() {
        if (_widgetsOriginalColor != null) {
            foreach(KeyValuePair<UIWidget, Color> keyValuePair in _widgetsOriginalColor) {
                keyValuePair.Key.color = keyValuePair.Value;
            }
        }
    }

    /// <summary>
    /// Fading in sets each widget's alpha to 0 and tweens it back to its captured alpha. Fading out
    /// tweens every widget to 0, since toAlpha stays 0. All tweens start at time 0 and run in
    /// parallel, and the callback fires once when the whole flow ends.
    /// </summary>
    private void FadeWidgets(bool fadeIn, float duration, Action onCompleteCallBack) {
        if (_fadeTween != null) {
            _fadeTween.destroy();
        }

        GoTweenFlow tween = new GoTweenFlow();
        float toAlpha = 0f;

        foreach (UIWidget widget in _widgets) {
            if (fadeIn) {
                toAlpha = _widgetsOriginalColor[widget].a;
                widget.alpha = 0f;
            }

            tween.insert(0f, widget.AlphaTo(duration, toAlpha, 
                easeType: fadeIn 
                    ? GoEaseType.ExpoIn
                    : GoEaseType.ExpoOut
            ));
        }

        tween.setOnCompleteHandler(tween1 => onCompleteCallBack());
        tween.autoRemoveOnComplete = true;
        tween.play();

        _fadeTween = tween;
    }

    public void CompleteStep() {
        CompleteStep(IterationCurrent);
    }

    public void CompleteStep(int iterationCurrent) {
        Log.Debug(this, "CompleteStep(iterationCurrent: {0})", iterationCurrent);

        // Example with _iterationsMax 3: the first and second calls only reset; the third sets the
        // sentinel and hides with a fade, reporting completion.
        _iterationCurrent++;
        if (_iterationCurrent < _iterationsMax) {
            Reset();
        } else {
            _iterationCurrent = Int32.MinValue;
            Hide(false, true);
        }
    }

    public virtual void Hide(bool immediate, bool isStepComplete) {
        Log.Debug(this, "Hide(immediate: {0}, isStepComplete: {1})", immediate, isStepComplete);

        if (_hasCalledHide) {
            return;
        }

        // Unwired before the fade-out, so player events during the fade do not advance the step.
        UnwireEventHandlers();

        _hasCalledHide = true;
        _isFadingOut = true;

        // An immediate hide, or a zero fade-out time, finishes synchronously, and the callbacks
        // have run by the time Hide returns.
        if (!immediate && _durationFadeOut > 0.0f) {
            FadeWidgets(false, _durationFadeOut, () => {
                OnHideComplete(isStepComplete);
            });
        } else {
            OnHideComplete(isStepComplete);
        }
    }

    protected virtual void WireEventHandlers() {
        Log.Debug(this, "WireEventHandlers()");
    }

    protected virtual void UnwireEventHandlers() {
        Log.Debug(this, "UnwireEventHandlers()");
    }

    public void OnDisable() {
        // Hide's SetActive(false) also triggers this, so subclasses may be unwired twice; removing
        // a handler that is not attached from a C# event does nothing.
        UnwireEventHandlers();
    }

    public bool IsFadingIn {
        get {
            return _isFadingIn;
        }
    }

    public bool IsFadingOut {
        get {
            return _isFadingOut;
        }
    }

    public int IterationCurrent {
        get {
            return _iterationCurrent;
        }
    }

    public bool IsVisible {
        get {
            return _isVisible;
        }
    }

    public bool IsComplete {
        get {
            return _iterationCurrent == Int32.MinValue;
        }
    }

    /// <summary>
    /// Hook for subclasses to keep some widgets from taking the highlight color.
    /// </summary>
    protected virtual bool CanChangeColorOfWidget(UIWidget widget) {
        return true;
    }

    /// <summary>
    /// Tints each original widget with _colorHighlight, then animates a duplicate of it to twice
    /// the scale and zero alpha over _durationHighlight. All duplicates animate in parallel and are
    /// destroyed before the callback runs. The originals stay tinted until Reset or
    /// UnhighlightWidget.
    /// </summary>
    protected void HighlightWidgets(Action OnCompleteCallBack, params UIWidget[] widgets) {
        GoEaseType gotweenEaseType = GoEaseType.ExpoOut;

        GoTweenFlow tweenFlow = new GoTweenFlow();
        List<UIWidget> duplicateWidgets = new List<UIWidget>(widgets.Length);

        foreach (UIWidget widget in widgets) {
            if (!_widgetsOriginalColor.ContainsKey(widget)) {
                Log.Debug(this, "Could not find widget in da list?!!?!?");
            }
            if (CanChangeColorOfWidget(widget)) {
                widget.color = _colorHighlight;
            }
            UIWidget widgetDuplicate = widget.DuplicateWidget();
            duplicateWidgets.Add(widgetDuplicate);

            GoTween tweenTransform = new GoTween(
                widgetDuplicate.transform,
                _durationHighlight,
                new GoTweenConfig()
                    .scale(widget.transform.localScale * 2f, true)
                    .setEaseType(gotweenEaseType)
            );

            GoTween tweenAlpha = new GoTween(
                widgetDuplicate,
                _durationHighlight,
                new GoTweenConfig()
                    .floatProp("alpha", 0f)
                    .setEaseType(gotweenEaseType)
            );

            tweenFlow.insert(0, tweenTransform);
            tweenFlow.insert(0, tweenAlpha);
        }

        tweenFlow.setOnCompleteHandler(tween =>
            HighlightWidgetsOnCompleteHandler(OnCompleteCallBack, duplicateWidgets));
        tweenFlow.play();
    }

    private void HighlightWidgetsOnCompleteHandler(Action OnCompleteCallBack, List<UIWidget> duplicateWidgets) {
        foreach (UIWidget widget in duplicateWidgets) {
            NGUITools.Destroy(widget.gameObject);
        }

        ActionUtils.TryCall(OnCompleteCallBack);
    }

    protected void UnhighlightWidget(UIWidget widget) {
        Color originalColor;
        // Only widgets captured in Awake can be restored; any other widget keeps its current
        // color.
        if (_widgetsOriginalColor.TryGetValue(widget, out originalColor)) {
            widget.color = originalColor;
        }
    }

    protected void HighlightWidgetsAndCompleteStep(params UIWidget[] widgets) {
        // Completion waits for the highlight animation to finish.
        HighlightWidgets(() => CompleteStep(_iterationCurrent), widgets);   
    }
}
