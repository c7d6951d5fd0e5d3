/*
 * Pulses a warning widget as an active powerup nears its end. On activation it schedules the first
 * pulse so that all pulses together finish about when the remaining powerup time runs out. Each
 * pulse is a tween flow that holds the widget fully visible for one _duration, then fades it out
 * while scaling it up over another. When a flow completes it starts the next, until _iterations
 * pulses have played or the indicator is no longer allowed. StopPulse clears both the pending
 * delay coroutine and the running flow and hides the widget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZensaLor;
using UnityEngine;

public class PowerupEndingIndicator : MonoBehaviour
{
	public float _duration = 1f;
	public int _iterations = 3;
	public float _scaleFactor = 2f;
	public bool _debugStartPulse;
	public GoEaseType _pulseEaseType;
	public GoEaseType _fadeEaseType;
	private Vector3 _localScaleDefault;
	private UIWidget _widget;
	private AbstractGoTween _tween;
	private int _iterationsLeft;

	public float TotalDuration
	{
		get
		{
			// Each pulse is a hold plus a fade, so 3 iterations of 1 s take 6 s.
			return (float)this._iterations * 2f * this._duration;
		}
	}

	public bool CanShowIndicator
	{
		get
		{
			// The knockback-invincibility powerup never gets the warning.
			return PlayerController.PowerupManager.IsUsingPowerup && PlayerController.PowerupManager.CurrentPowerup != ItemType.PowerupKnockbackInvincibility;
		}
	}

	private void Awake()
	{
		this._localScaleDefault = base.transform.localScale;
		this._widget = base.GetComponent<UIWidget>();
		this._widget.enabled = false;
		PlayerController.OnPowerupActivated += new Action<ItemType>(this.PlayerController_OnPowerupActivated);
		GameStatus.OnGameStart += new Action<bool>(this.GameStatus_OnGameStart);
	}

	private void OnDestroy()
	{
		PlayerController.OnPowerupActivated -= new Action<ItemType>(this.PlayerController_OnPowerupActivated);
		GameStatus.OnGameStart -= new Action<bool>(this.GameStatus_OnGameStart);
	}

	private void Update()
	{
		if (this._debugStartPulse)
		{
			this._debugStartPulse = false;
			this.StartPulse();
		}
	}

	private void PlayerController_OnPowerupActivated(ItemType powerup)
	{
		this.StopPulse();
		if (this.CanShowIndicator)
		{
			// The delay is the remaining time minus the total pulse time; for example, 10 s left
			// and 6 s of pulses gives a 4 s delay.
			this.StartPulseDelayed(PlayerController.PowerupManager.GetPowerupDurationRemaining() - this.TotalDuration);
		}
	}

	private void GameStatus_OnGameStart(bool isRevive)
	{
		this.StopPulse();
	}

	public void StartPulseDelayed(float delay)
	{
		// Stopping this component's coroutines first leaves at most one pending start.
		CoroutineManager.StopAllCoroutines(this);
		CoroutineManager.StartCoroutine(this, this.StartPulseDelayedCoroutine(delay));
	}

	private IEnumerator StartPulseDelayedCoroutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		this.StartPulse();
		yield break;
	}

	public void StartPulse()
	{
		// Checked again here because the powerup may have ended or changed during the delay.
		if (!this.CanShowIndicator)
		{
			return;
		}
		this.StopPulse();
		this._iterationsLeft = this._iterations;
		this.StartPulseInternal();
	}

	private void StartPulseInternal()
	{
		this._widget.enabled = true;
		this._widget.alpha = 1f;
		// Alpha and scale are reset for each pulse because the previous pulse left the widget
		// faded out and enlarged.
		base.transform.localScale = this._localScaleDefault;
		GoTweenFlow goTweenFlow = new GoTweenFlow(new GoTweenCollectionConfig().onComplete(delegate(AbstractGoTween tween)
		{
			this.StopPulse();
			if (this.CanShowIndicator)
			{
				// The count drops before the test: with _iterationsLeft at 3, the completions
				// leave 2 and 1, which start new pulses, then 0, which stops. That makes three
				// pulses in all.
				if ((this._iterationsLeft -= 1) > 0)
				{
					this.StartPulseInternal();
				}
			}
		}));
		// An empty tween on this component fills 0 to _duration, giving the hold before the fade.
		goTweenFlow.insert(0f, new GoTween(this, this._duration, new GoTweenConfig(), null));
		AbstractGoTween abstractGoTween = this._widget.AlphaTo(this._duration, 0f, false, false, new GoEaseType?(this._fadeEaseType), null);
		abstractGoTween.PlaySoundOnStart("PowerupEndingPulse");
		// The fade and the scale-up both start at _duration and run side by side.
		goTweenFlow.insert(this._duration, abstractGoTween);
		goTweenFlow.insert(this._duration, base.transform.LocalScaleTo(this._duration, this._localScaleDefault * this._scaleFactor, false, false, new GoEaseType?(this._pulseEaseType), null));
		goTweenFlow.play();
		this._tween = goTweenFlow;
	}

	public void StopPulse()
	{
		CoroutineManager.StopAllCoroutines(this);
		if (this._tween != null)
		{
			this._tween.destroy();
		}
		this._tween = null;
		this._widget.enabled = false;
	}
}
