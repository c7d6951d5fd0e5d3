/*
 * Uses the pause button as a powerup indicator. While a powerup is shown, an endless ping-pong
 * tween of Rotation turns the pause button away and then turns the powerup icon in, and back
 * again. Separately, a background flashes whenever the vitality bar reports a display value of
 * exactly 1. Reset and HidePowerup both set Rotation to 0, where the pause button is unturned and
 * the icon sits at 90 degrees.
 */
using System;
using ZensaLor;
using UnityEngine;

public class PowerupIndicator : MonoBehaviour
{
	public float _transitionDuration = 1f;
	public float _loopPauseStart = 1f;
	public float _loopPauseEnd = 2f;
	public AlphaFlasher _backgroundFullMana;
	public UISprite _icon;
	public Vector2 _iconMaxSize = new Vector2(60f, 60f);
	public GoEaseType _easeType;
	public Transform _pauseButton;
	private AbstractGoTween _tween;
	private float _rotation;
	private bool _isShowingPowerup;

	public float Rotation
	{
		get
		{
			return this._rotation;
		}
		set
		{
			// The first half (0 to 0.5) turns the pause button from 0 to -90 degrees while the
			// icon holds at 90; the second half turns the icon from 90 back to 0. For example,
			// 0.25 gives button -45 and icon 90, and 0.75 gives button -90 and icon 45.
			float z = (value <= 0.5f) ? (-90f * (value * 2f)) : -90f;
			this._pauseButton.SetLocalEulerAngles(float.PositiveInfinity, z, float.PositiveInfinity);
			z = ((value <= 0.5f) ? 90f : (90f * (1f - (value - 0.5f) * 2f)));
			this._icon.transform.SetLocalEulerAngles(float.PositiveInfinity, z, float.PositiveInfinity);
			this._rotation = value;
		}
	}

	private void Start()
	{
		VitalityBar.OnVitalityBarDisplayChange += new Action<float>(this.VitalityBarFill_OnVitalityBarFillDisplayChange);
	}

	private void OnDestroy()
	{
		VitalityBar.OnVitalityBarDisplayChange -= new Action<float>(this.VitalityBarFill_OnVitalityBarFillDisplayChange);
	}

	private void VitalityBarFill_OnVitalityBarFillDisplayChange(float fillPercent)
	{
		// Flashes only at exactly 1; any other value stops the flashing.
		if (fillPercent == 1f)
		{
			this._backgroundFullMana.StartFlashing();
		}
		else
		{
			this._backgroundFullMana.StopFlashing(false);
		}
	}

	public void Reset()
	{
		this.StopTween();
		this.Rotation = 0f;
		this._backgroundFullMana.StopFlashing(true);
		this._isShowingPowerup = false;
	}

	public void ShowPowerup(ItemType powerup)
	{
		this._isShowingPowerup = true;
		this._backgroundFullMana.StopFlashing(false);
		this._icon.ChangeSprite(powerup.GetIcon(0), new Vector2?(this._iconMaxSize));
		this.StartTween();
	}

	public void HidePowerup()
	{
		// With no powerup shown there is nothing to undo, so the rotation is left alone.
		if (!this._isShowingPowerup)
		{
			return;
		}
		this.StopTween();
		this.Rotation = 0f;
		this._isShowingPowerup = false;
	}

	private void StartTween()
	{
		this.StopTween();
		this.Rotation = 0f;
		// With -1 iterations the chain loops forever, and PingPong plays it forward and then
		// backward, so each delay is passed at both turnarounds. Halving the delays makes each end
		// pause equal its setting; for example, _loopPauseEnd 2 gives 1 s + 1 s at rotation 1.
		GoTweenChain goTweenChain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong));
		goTweenChain.appendDelay(this._loopPauseStart / 2f);
		goTweenChain.append(new GoTween(this, this._transitionDuration, new GoTweenConfig().floatProp("Rotation", 1f, false).setEaseType(this._easeType), null));
		goTweenChain.appendDelay(this._loopPauseEnd / 2f);
		goTweenChain.play();
		this._tween = goTweenChain;
	}

	private void StopTween()
	{
		if (this._tween != null)
		{
			this._tween.destroy();
		}
		this._tween = null;
	}
}
