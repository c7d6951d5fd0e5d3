/*
 * Drives the three powerup slot buttons on the HUD. They are shown when mana is full and at least
 * one slot holds a powerup, and hidden on death, on activation, or when mana drops to zero; button
 * taps are forwarded to the player as slot activations. Slot contents arrive through the
 * slots-changed event, which sets each button's icon and plays that slot's own show or hide
 * animation. While the activation hint has not yet been recorded in settings, showing the buttons
 * opens a modal hint over the first visible button and slows time by tweening the TimeScale
 * property. An animated dismissal restores time and records the hint as shown.
 */
using System;
using ZensaLor;
using UnityEngine;

[RequireComponent(typeof(GoAnimator))]
public class PowerupButtonController : MonoBehaviour
{
	public GoAnimator _goAnimator;
	public TapInputButton _buttonPowerup1;
	public TapInputButton _buttonPowerup2;
	public TapInputButton _buttonPowerup3;
	public HintDisplay _hintDisplayPrefab;
	public float _bulletTimeTransitionTime = 3f;
	public float _bulletTimeTimeScale = 0.1f;
	private bool _isVisible;
	private bool _hasPowerups;
	private HintDisplay _hintDisplayInstance;
	/// <summary>
	/// Read from settings once and then kept for the life of the static field; null means not read
	/// yet, so later changes to the stored value are not picked up here.
	/// </summary>
	private static bool? _powerupSlotsEnabled;
	private AbstractGoTween _tweenBulletTime;

	public static bool PowerupSlotsEnabled
	{
		get
		{
			if (!PowerupButtonController._powerupSlotsEnabled.HasValue)
			{
				// A missing setting defaults to 1, so the slots are enabled unless a different
				// value (for example 0) is stored.
				PowerupButtonController._powerupSlotsEnabled = new bool?(SettingsManager.GetInt("POWERUP_SLOTS_ENABLED", 1) == 1);
			}
			return PowerupButtonController._powerupSlotsEnabled.Value;
		}
	}

	public Color ColorRGB
	{
		get
		{
			// Only the first button's color is read, with alpha forced to 1, so just the RGB tint
			// is reported; the setter applies one tint to all three buttons.
			return this._buttonPowerup1._background.color.CombineRGBAndAlphaColors(1f);
		}
		set
		{
			// Each button keeps its own current alpha, so only the RGB part changes.
			this._buttonPowerup1._background.color = value.CombineRGBAndAlphaColors(this._buttonPowerup1.Alpha);
			this._buttonPowerup2._background.color = value.CombineRGBAndAlphaColors(this._buttonPowerup2.Alpha);
			this._buttonPowerup3._background.color = value.CombineRGBAndAlphaColors(this._buttonPowerup3.Alpha);
		}
	}

	public float TimeScale
	{
		get
		{
			return Time.timeScale;
		}
		set
		{
			// Writes are dropped while a GameStatus exists and the game is not playing, so a
			// bullet-time tween still running after play stops cannot change Time.timeScale.
			if (SingletonMonoBehaviour<GameStatus>.instance != null && !SingletonMonoBehaviour<GameStatus>.instance.IsGamePlaying)
			{
				return;
			}
			Time.timeScale = value;
		}
	}

	public bool HasShowPowerupActivationHint
	{
		get
		{
			return SettingsManager.GetInt("HAS_SHOWN_POWERUP_ACTIVATION_HINT", 0) == 1;
		}
		private set
		{
			// Stored as an int setting: 1 for true, 0 for false.
			SettingsManager.SetInt("HAS_SHOWN_POWERUP_ACTIVATION_HINT", (!value) ? 0 : 1);
		}
	}

	private void Awake()
	{
		// With the feature off, the object deactivates itself and returns before subscribing to
		// any event.
		if (!PowerupButtonController.PowerupSlotsEnabled)
		{
			base.gameObject.SetActive(false);
			return;
		}
		if (this._goAnimator == null)
		{
			this._goAnimator = base.GetComponent<GoAnimator>();
		}
		PlayerController.OnDied += new Action<StatisticType>(this.PlayerController_OnDied);
		PlayerController.OnManaPercentChanged += new Action<float, PlayerController.ManaPercentChangeReason>(this.PlayerController_OnManaPercentChanged);
		PlayerController.OnManaFull += new Action(this.PlayerController_OnManaFull);
		PlayerController.OnPowerupActivated += new Action<ItemType>(this.PlayerController_OnPowerupActivated);
		PowerupManager.OnPowerupSlotsChanged += new Action<ItemType[]>(this.PowerupManager_OnPowerupSlotsChanged);
		TapInput.OnPowerupButton += new Action<TapInput.PowerupButtonType>(this.TapInput_OnPowerupButton);
		// Starts hidden without visible animation: HideAll is jumped to its end and the three
		// per-slot hide animations are fast-forwarded.
		this.HideImmediate();
		this._goAnimator.TryGetAnimation("Hide1", false, false).FastForwardToEnd();
		this._goAnimator.TryGetAnimation("Hide2", false, false).FastForwardToEnd();
		this._goAnimator.TryGetAnimation("Hide3", false, false).FastForwardToEnd();
		// The initial slot contents are applied one frame later, through the same handler the
		// change event uses, by reading the PlayerController singleton's current slots.
		ActionUtils.CallNextFrame(this, delegate()
		{
			this.PowerupManager_OnPowerupSlotsChanged(SingletonMonoBehaviour<PlayerController>.instance.PowerupSlots);
		});
	}

	private void OnEnable()
	{
		// Re-enabling while the buttons should be visible brings the hint back; OnDisable removed
		// it without marking it as shown.
		if (this._isVisible)
		{
			this.TryShowHintDisplay(true);
		}
	}

	private void OnDisable()
	{
		// A non-animated hide destroys the hint at once and leaves the shown flag false, so the
		// hint can appear again.
		this.HideHintDisplay(false);
	}

	private void OnDestroy()
	{
		PlayerController.OnDied -= new Action<StatisticType>(this.PlayerController_OnDied);
		PlayerController.OnManaPercentChanged -= new Action<float, PlayerController.ManaPercentChangeReason>(this.PlayerController_OnManaPercentChanged);
		PlayerController.OnManaFull -= new Action(this.PlayerController_OnManaFull);
		PlayerController.OnPowerupActivated -= new Action<ItemType>(this.PlayerController_OnPowerupActivated);
		PowerupManager.OnPowerupSlotsChanged -= new Action<ItemType[]>(this.PowerupManager_OnPowerupSlotsChanged);
		TapInput.OnPowerupButton -= new Action<TapInput.PowerupButtonType>(this.TapInput_OnPowerupButton);
	}

	private void HideImmediate()
	{
		this._isVisible = false;
		AbstractGoTween abstractGoTween = this._goAnimator.TryGetAnimation("HideAll", false, false);
		// Jumping to the total duration lands HideAll directly on its hidden end state.
		abstractGoTween.goToAndPlay(abstractGoTween.totalDuration);
		this.HideHintDisplay(false);
	}

	private void Show()
	{
		this._isVisible = true;
		// The hint is only tried once ShowAll has completed.
		this._goAnimator.TryPlayAnimation("ShowAll", false, delegate(AbstractGoTween a)
		{
			this.TryShowHintDisplay(true);
		});
	}

	private void Hide()
	{
		this._isVisible = false;
		this._goAnimator.TryPlayAnimation("HideAll", false, delegate(AbstractGoTween a)
		{
			this.HideHintDisplay(true);
		});
	}

	private void EnableBulletTime()
	{
		this.StopBulletTimeTween();
		// Tweens this component's TimeScale property, which writes Time.timeScale, on unscaled
		// time so that the slowdown does not slow the tween itself. With the defaults, time goes
		// from 1 to 0.1 over 3 real seconds, falling fastest at the start (ExpoOut).
		this._tweenBulletTime = Go.to(this, this._bulletTimeTransitionTime, new GoTweenConfig().floatProp("TimeScale", this._bulletTimeTimeScale, false).setEaseType(GoEaseType.ExpoOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}

	private void DisableBulletTime()
	{
		this.StopBulletTimeTween();
		// Returns time to 1 over the same transition time; with ExpoIn the change is slow at first
		// and fastest at the end.
		this._tweenBulletTime = Go.to(this, this._bulletTimeTransitionTime, new GoTweenConfig().floatProp("TimeScale", 1f, false).setEaseType(GoEaseType.ExpoIn).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}

	private void StopBulletTimeTween()
	{
		// Destroying the previous tween first stops an enable tween and a disable tween from
		// writing TimeScale at the same time.
		if (this._tweenBulletTime != null)
		{
			this._tweenBulletTime.destroy();
		}
		this._tweenBulletTime = null;
	}

	private void TryShowHintDisplay(bool animate)
	{
		// Once the settings flag is set, the hint is never shown again.
		if (this.HasShowPowerupActivationHint)
		{
			return;
		}
		TapInputButton tapInputButton = null;
		// Picks the first visible button in slot order 1, 2, 3; if none is visible there is
		// nothing to point at.
		if (this._buttonPowerup1.IsVisible)
		{
			tapInputButton = this._buttonPowerup1;
		}
		else if (this._buttonPowerup2.IsVisible)
		{
			tapInputButton = this._buttonPowerup2;
		}
		else if (this._buttonPowerup3.IsVisible)
		{
			tapInputButton = this._buttonPowerup3;
		}
		if (tapInputButton == null)
		{
			return;
		}
		// Any earlier hint is removed without animation first, so at most one instance exists.
		this.HideHintDisplay(false);
		this.EnableBulletTime();
		// The hint receives this transform and the chosen button background's local position.
		this._hintDisplayInstance = this._hintDisplayPrefab.ShowModal(base.transform, tapInputButton._background.transform.localPosition, "LABEL_HINT_ACTIVATE_POWERUP", true);
	}

	private void HideHintDisplay(bool animate)
	{
		if (this._hintDisplayInstance != null)
		{
			// Time is eased back to 1 only for an animated dismissal, during play, while still
			// slowed; a non-animated hide leaves TimeScale where it is.
			if (animate && SingletonMonoBehaviour<GameStatus>.instance.IsGamePlaying && this.TimeScale < 1f)
			{
				this.DisableBulletTime();
			}
			if (animate)
			{
				// Only animated dismissals record the hint as seen: powerup activation, or the end
				// of Hide's animation.
				this.HasShowPowerupActivationHint = true;
			}
			this._hintDisplayInstance.HideAndDestroy(animate);
		}
		this._hintDisplayInstance = null;
	}

	private void SetPowerupButtonIconAndVisibility(ItemType powerupType, TapInputButton button, string showHideAnimationName)
	{
		// The icon variant is the purchased upgrade level minus one, clamped at 0: level 3 gives
		// variant 2, and level 0 or 1 gives variant 0. ItemType.None maps to IconType.None, which
		// marks an empty slot.
		IconType iconType = (powerupType != ItemType.None) ? powerupType.GetIcon(Mathf.Max(0, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(powerupType) - 1)) : IconType.None;
		// A hidden button that gains a powerup gets its icon first and then plays its slot
		// animation with the flag true; a visible button that loses its powerup plays the
		// animation with the flag false.
		if (!button.IsVisible && iconType != IconType.None)
		{
			button.SetIcon(iconType);
			this._goAnimator.TryPlayAnimation(showHideAnimationName, true, null);
		}
		else if (button.IsVisible && iconType == IconType.None)
		{
			// The old icon stays until the hide animation finishes, so the button never blanks out
			// while still on screen.
			this._goAnimator.TryPlayAnimation(showHideAnimationName, false, delegate(AbstractGoTween a)
			{
				button.SetIcon(iconType);
			});
		}
		else
		{
			// When visibility does not change, only the icon is set; this also covers one powerup
			// replacing another.
			button.SetIcon(iconType);
		}
	}

	private void PowerupManager_OnPowerupSlotsChanged(ItemType[] powerupTypes)
	{
		bool hasPowerups = this._hasPowerups;
		// Reads indexes 0 to 2, which map to buttons 1 to 3.
		this._hasPowerups = (powerupTypes[0] != ItemType.None || powerupTypes[1] != ItemType.None || powerupTypes[2] != ItemType.None);
		this.SetPowerupButtonIconAndVisibility(powerupTypes[0], this._buttonPowerup1, "Hide1");
		this.SetPowerupButtonIconAndVisibility(powerupTypes[1], this._buttonPowerup2, "Hide2");
		this.SetPowerupButtonIconAndVisibility(powerupTypes[2], this._buttonPowerup3, "Hide3");
		// Shows automatically only when the slots go from empty to holding something, while the
		// buttons are hidden and mana is already full; otherwise showing waits for OnManaFull.
		if (!hasPowerups && this._hasPowerups && !this._isVisible && SingletonMonoBehaviour<PlayerController>.instance.ManaPercent >= 1f)
		{
			this.Show();
		}
	}

	private void PlayerController_OnDied(StatisticType statisticType)
	{
		this.Hide();
	}

	private void PlayerController_OnManaPercentChanged(float manaPercent, PlayerController.ManaPercentChangeReason manaPercentChangeReason)
	{
		// Reacts only to exactly zero; for example, 0.01 leaves the buttons as they are.
		if (manaPercent == 0f)
		{
			this.HideImmediate();
		}
	}

	private void PlayerController_OnManaFull()
	{
		if (this._hasPowerups)
		{
			this.Show();
		}
	}

	private void PlayerController_OnPowerupActivated(ItemType powerup)
	{
		// The hint is dismissed with animation first, so time is restored and the shown flag is
		// saved before the buttons hide.
		this.HideHintDisplay(true);
		this.Hide();
	}

	private void TapInput_OnPowerupButton(TapInput.PowerupButtonType powerupButtonType)
	{
		// Button types 1 to 3 map to slot indexes 0 to 2; any other type is ignored.
		switch (powerupButtonType)
		{
		case TapInput.PowerupButtonType.Powerup1:
			SingletonMonoBehaviour<PlayerController>.instance.TryActivatePowerupSlotInSlot(0);
			break;
		case TapInput.PowerupButtonType.Powerup2:
			SingletonMonoBehaviour<PlayerController>.instance.TryActivatePowerupSlotInSlot(1);
			break;
		case TapInput.PowerupButtonType.Powerup3:
			SingletonMonoBehaviour<PlayerController>.instance.TryActivatePowerupSlotInSlot(2);
			break;
		}
	}
}
