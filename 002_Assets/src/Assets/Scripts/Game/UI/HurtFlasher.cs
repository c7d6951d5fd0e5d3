/*
 * Controls the alpha of one UIWidget to flash a colour: FlashIn fades it up and leaves it shown,
 * FlashOut fades it from full to zero, and Flash chains both. Only one tween runs at a time, and
 * each call stops the previous one. A FlashOut that arrives during a FlashIn is deferred until the
 * fade-in completes.
 */
using UnityEngine;

/// <summary>
/// Fades a flash in and then fades it back out during gameplay. Useful for indicatiing that the player is in hurt.
/// </summary>
[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class HurtFlasher : MonoBehaviour
{
    /// <summary>
    /// Serialized but hidden so the cached component reference is kept; Awake fills it when empty,
    /// also in edit mode.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private UIWidget _widget;
    private AbstractGoTween _tween;
    private bool _isFlashingIn;

    public float _easeInTime = 1;
    public float _easeOutTime = 2;
    public GoEaseType _easeInType = GoEaseType.ExpoIn;
    public GoEaseType _easeOutType = GoEaseType.ExpoOut;

    void Awake()
    {
        if (_widget == null)
        {
            _widget = base.GetComponent<UIWidget>();
        }
        HideWidget();
    }

    public void FlashIn(Color color)
    {
    	Log.Debug(this, "FlashIn()");
        StopTween();

        _widget.color = color;
        ShowWidget();

        _isFlashingIn = true;
        _tween = _widget.AlphaTo(_easeInTime, 1f, false, true, _easeInType);
        // When the fade-in finishes, StopTween clears both the flag and the tween, so IsFlashing
        // turns false while the widget stays fully visible.
        _tween.setOnCompleteHandler(tween => { StopTween(); });
    }

    public void ShowImmediate(Color color)
    {
        _widget.color = color;
        _widget.alpha = 1f;
    }

    public void FlashOut(Color color, bool immediate = false)
    {
        if (_isFlashingIn && !immediate) //queue this to happen after flash in is complete.
        {
            Log.Debug(this, "FlashOut(): queued!");
            // Replaces the fade-in's completion handler, so the fade-out begins from full alpha
            // right after it; only the last queued colour is used.
            _tween.setOnCompleteHandler(tween => { FlashOut(color, true); });
            return;
        }

        Log.Debug(this, "FlashOut()");
        StopTween();

        _widget.color = color;
        ShowWidget();
        _widget.alpha = 1;

        _tween = _widget.AlphaTo(_easeOutTime, 0f, false, true, _easeOutType);
        _tween.setOnCompleteHandler(tween => { HideWidget(); });
    }

    public void Flash(Color color)
    {
        Log.Debug(this, "Flash()");

        _widget.color = color;
        ShowWidget();

        StopTween();
        GoTweenChain flasher = new GoTweenChain();
        _tween = flasher;
        flasher.setOnCompleteHandler(tween => { HideWidget(); });
        flasher.append(_widget.AlphaTo(_easeInTime, 1f, false, false, _easeInType));
        flasher.append(_widget.AlphaTo(_easeOutTime,  0f, false, false, _easeOutType));
        flasher.play();
    }

    public bool IsFlashing
    {
        get
        {
            return _tween != null;
        }
    }

    public bool IsVisible
    {
        get
        {
            return _widget.visibleFlag == -1;
        }
    }

    private void StopTween()
    {
        Log.Debug(this, "StopTween()");

        _isFlashingIn = false;
        if (_tween != null)
        {
            _tween.destroy();
        }
        _tween = null;
    }

    void OnDisable()
    {
        HideWidget();
    }

    void HideWidget()
    {
        _widget.alpha = 0;
        StopTween();
    }

    void ShowWidget()
    {
        // Resetting alpha to 0 makes each fade start from transparent; FlashOut then sets it to 1
        // itself.
        _widget.alpha = 0;
    }
}
