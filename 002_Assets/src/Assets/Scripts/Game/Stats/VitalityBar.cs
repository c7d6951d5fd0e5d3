/*
 * Drives a health slider and a mana pie, either setting them at once or tweening them through the
 * ManaDisplayPercent and HealthDisplayPercent properties, whose setters redraw the widgets.
 * UpdateDisplayMana and UpdateDisplayHealth clamp the target to 0–1 and skip it when it equals
 * what is already shown, unless forced. They cancel any running tween of the same bar before
 * starting a new one. A falling health value also shows a second "hurt" slider at the old level,
 * which fades away while the main slider drops. Each mana redraw raises OnVitalityBarDisplayChange
 * with the shown fraction.
 */
using System;
using UnityEngine;
using ZensaLor;

/// <summary>
/// Handles the vitality bar to show the current state of the information, such as health bar and mana bar decline/refill.
/// </summary>
public class VitalityBar : MonoBehaviour
{
    /// <summary>
    /// Raised with the mana fraction (0–1) on every mana redraw, including each step of a mana
    /// tween.
    /// </summary>
    public static Action<float> OnVitalityBarDisplayChange;

    public UISlider _healthBar;
    public UISlider _healthBarHurt;
    public UISprite _healthBarHurtForground;
    public UISprite _manaPie;
	public UISprite _manaPieEnd;
    public Transform _manaPieEndRotationAxis;
    /// <summary>
    /// Fraction of the pie sprite that counts as full mana; the fill amount is the mana fraction
    /// times this.
    /// </summary>
    public float _manaPieFullPercent;
    public float _manaPieEndRotationFull;
    public float _manaPieEndRotationEmpty;
    /// <summary>
    /// Mana fraction below which the pie end sprite is hidden.
    /// </summary>
    public float _manaPieEndHidePercent;

    private float _manaDisplayPercent;
    public float ManaDisplayPercent
    {
        get
        {
            return _manaDisplayPercent;
        }
		set
		{
            // Only a changed value redraws, so setting the same percent twice does no widget work
            // and raises no event.
            if(_manaDisplayPercent != value)
            { 
                _manaDisplayPercent = value;
                UpdateDisplayMana(_manaDisplayPercent);
            }
		}
    }

    private float _healthDisplayPercent;
    public float HealthDisplayPercent
    {
        get
        {
            return _healthDisplayPercent;
        }
        // Unlike the mana setter, this always writes the slider, even when the value is unchanged.
        set
        {
            _healthDisplayPercent = value;
            this._healthBar.sliderValue = value;
        }
    }
    public float HealthHurtAlpha
    {
        get
        {
            return _healthBarHurtForground.alpha;
        }
        set
        {
            this._healthBarHurtForground.alpha = value;
        }
    }

    /// <summary>
    /// Non-null only while a mana tween is alive; StopTweenManaDisplayPercent and the tween's
    /// completion set it back to null.
    /// </summary>
    private AbstractGoTween _tweenManaDisplayPercent;
    private bool IsTweenRunningMana
    {
        get
        {
            return _tweenManaDisplayPercent != null;
        }
    }

    private AbstractGoTween _tweenHealthDisplayPercent;
    private bool IsTweenRunningHitPoints
    {
        get
        {
            return _tweenHealthDisplayPercent != null;
        }
    }

    
    /// <summary>
    /// When quicklyTweenToValue is above zero, this first runs a 0.2 s linear tween to that value
    /// after quickTweenDelay, then re-enters with the time left. For example, duration 1 with
    /// quickTweenDelay 0.1 leaves 0.7 s for the eased move to value. If that remainder is zero or
    /// less, the second step snaps instead.
    /// </summary>
    public void UpdateDisplayMana(float value, float duration, float delay = 0f, bool forceUpdate = false, bool useLinear = false, float quicklyTweenToValue = 0f, float quickTweenDelay = 0f)
    {
        value = Mathf.Clamp01(value);
        if (value == ManaDisplayPercent && !forceUpdate)
        {
            return;
        }
        
        StopTweenManaDisplayPercent();
        if(duration <= 0f)
        {
            // Zeroing the backing field makes the setter below see a change and redraw for any
            // nonzero value.
            if(forceUpdate)
            {
                _manaDisplayPercent = 0f;
            }
            ManaDisplayPercent = value;
        }
        else
        {
            GoEaseType easeType = useLinear ? GoEaseType.Linear : GoEaseType.ExpoOut;
            // The follow-up call passes no quick value, so it takes the plain branch, and its
            // equality test compares against the quick value just reached. The delay argument is
            // applied only to that second tween.
            if (quicklyTweenToValue > 0f)
            {
                _tweenManaDisplayPercent = Go.to(this, 0.2f, new GoTweenConfig()
                                            .floatProp("ManaDisplayPercent", quicklyTweenToValue)
                                            .setEaseType(GoEaseType.Linear)
				                            .onComplete((tween) => {
                                                UpdateDisplayMana(value, duration - 0.2f - quickTweenDelay, delay, forceUpdate, useLinear);
                                                return;
                                            })
                                            .setDelay(quickTweenDelay));
            
            }
            else
            {

                _tweenManaDisplayPercent = Go.to(this, duration, new GoTweenConfig()
                                            .floatProp("ManaDisplayPercent", value)
                                            .setEaseType(easeType)
                                            .onComplete((tween) => { StopTweenManaDisplayPercent(); return;})
                                            .setDelay(delay));
            }
        }
    }
    private void StopTweenManaDisplayPercent()
    {
        if(_tweenManaDisplayPercent != null)
        {
            _tweenManaDisplayPercent.destroy();
        }
        _tweenManaDisplayPercent = null;
    }
    private void UpdateDisplayMana(float value)
    {
        // Example: value 0.5 with _manaPieFullPercent 0.75 gives a fill of 0.375.
        _manaPie.fillAmount = value * _manaPieFullPercent;
        _manaPieEnd.gameObject.SetActive(value >= _manaPieEndHidePercent);
        // Rotation goes linearly from _manaPieEndRotationEmpty at empty to zero at full; with -270
        // and value 0.25 it is -202.5 degrees about z.
        float manaRotation = _manaPieEndRotationEmpty * (1f - value);
		_manaPieEndRotationAxis.transform.eulerAngles = new UnityEngine.Vector3(0, 0, manaRotation);
        ActionUtils.TryCall(OnVitalityBarDisplayChange, value);
    }

    public void UpdateDisplayHealth(float value, float duration, float delay = 0f, bool ForceUpdate = false, bool useLinear = false)
    {
        value = Mathf.Clamp01(value);
        if (value == HealthDisplayPercent && !ForceUpdate)
        {
            return;
        }

        StopTweenHealthDisplayPercent();
        if (duration <= 0f)
        {
            HealthDisplayPercent = value;
        }
        else if(value < HealthDisplayPercent)
        {
            // On damage, the hurt slider starts at the old level with full alpha, so the lost part
            // stays visible behind the main bar.
            this._healthBarHurt.gameObject.SetActive(true);
            _healthBarHurt.sliderValue = HealthDisplayPercent;
            this.HealthHurtAlpha = 1f;

            GoEaseType easeType = useLinear ? GoEaseType.Linear : GoEaseType.ExpoOut;

            // Completing the flow calls StopTweenHealthDisplayPercent, which hides the hurt slider
            // again.
            GoTweenFlow seq = new GoTweenFlow(new GoTweenCollectionConfig()
                                    .onComplete(tween => {
                                        StopTweenHealthDisplayPercent();
                                        return;
                                    }));
            // Both tweens start after the same delay. The hurt layer fades over the whole duration
            // while the main bar finishes dropping in half of it, e.g. a 1 s fade with a 0.5 s
            // drop.
            seq.insert(delay, new GoTween(this, duration, new GoTweenConfig()
                                        .floatProp("HealthHurtAlpha", 0f)
			                            .setEaseType(GoEaseType.SineIn)));
            
            seq.insert(delay, new GoTween(this, duration/2f, new GoTweenConfig()
                                        .floatProp("HealthDisplayPercent", value, false)
                                        .setEaseType(easeType)));
            
            seq.play();
            _tweenHealthDisplayPercent = seq;

        }
        else
        {
            // Healing, or a forced equal value, tweens the main bar alone, with no hurt layer.
            GoEaseType easeType = useLinear ? GoEaseType.Linear : GoEaseType.ExpoOut;
            _tweenHealthDisplayPercent = Go.to(this, duration, new GoTweenConfig()
                                        .floatProp("HealthDisplayPercent", value, false)
                                        .setEaseType(easeType)
                                        .onComplete((tween) => { StopTweenHealthDisplayPercent(); return; })
                                        .setDelay(delay));
        }
    }
    private void StopTweenHealthDisplayPercent()
    {
        // Because the hurt slider is hidden here first, a new update that cancels a damage
        // animation midway also removes the lagging hurt layer.
        _healthBarHurt.gameObject.SetActive(false);

        if (_tweenHealthDisplayPercent != null)
        {
            _tweenHealthDisplayPercent.destroy();
        }
        _tweenHealthDisplayPercent = null;
    }
}
