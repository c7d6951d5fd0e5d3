/*
 * Drives the in-game HUD: score and best score, combo label, kill/coin/gem counts, health and mana
 * bar, powerup indicator, colour flashes and pressed-state feedback for the on-screen attack and
 * jump buttons. Awake resolves each label's authored text as a localization key into a format
 * string and subscribes to player, score, input, pickup and lightmap events for the page's whole
 * lifetime. OnAfterShow adds game-status, enemy and statistics handlers that OnBeforeHide removes
 * again, and it calls ResetDisplay to pull the current state from the player and score singletons.
 * A combo grows the combo label with each hit, and a coroutine shrinks and fades it when the combo
 * ends, spawning mana particles that fly to the bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPageHUD : MenuPage
{
	public UILabel _labelCombo;
	
	public UILabel _labelScore;
	
	public UILabel _labelScoreBest;
	
	public UILabel _labelKillCount;
	
	public UILabel _labelCoinCount;
	
	public UILabel _labelGemCount;
	
	public UISprite _buttonAttack;
	
	public UISprite _buttonJump;
	
	public GameObject _buttonPause;
	
	public VitalityBar _vitalityBar;
	
	public HurtFlasher _hurtFlasher;
	
	public Transform _manaParticleSourceCombo;
	
	public UIAlign _manaParticleSourcePickup;
	
	public Transform _manaParticleDestination;
	
	public HurtFlasher _warpZoneDarkness;
	
	public FPS _fpsDisplay;
	
	public PowerupIndicator _powerupIndicator;
	
	public HUDIYFNotification _iyfNotification;
	
	public AttackSourceNotifier _attackSourceNotifierPrefab;
	
	public MenuPage _menuPagePaused;
	
	/// <summary>
	/// Applied to the best-score label once the current run's score becomes a high score.
	/// GameStatus_OnGameStart restores it to the score label's colour on a fresh start.
	/// </summary>
	public Color _oldHighscoreBeaten = Color.red;
	
	public Color _flashColorHurt = Color.red;
	
	public Color _flashColorPickup = Color.green;
	
	public Color _flashColorPickupMana = Color.blue;
	
	/// <summary>
	/// Alpha of the attack or jump sprite while its button is held. The up alpha is used on release
	/// and on every reset.
	/// </summary>
	public float _arcadeButtonDownAlpha = 1f;
	
	public float _arcadeButtonUpAlpha = 0.5f;
	
	/// <summary>
	/// Format strings for the six labels, resolved in Awake from the labels' authored text. Each
	/// count or score is inserted through string.Format.
	/// </summary>
	private string _textFormatCombo;
	
	private string _textFormatKillCount;
	
	private string _textFormatCoinCount;
	
	private string _textFormatGemCount;
	
	private string _textFormatScore;
	
	private string _textFormatScoreBest;
	
	/// <summary>
	/// Drives the combo label's grow and shrink animation. The tilt flag flips on every combo
	/// update so the label rocks between +5 and -5 degrees.
	/// </summary>
	private UIScale _labelComboUIScale;
	private bool _labelComboTiltLeft;
	
	/// <summary>
	/// Effects spawned by ShowManaParticles. ResetDisplay destroys them all through
	/// HideManaParticles.
	/// </summary>
	private List<ParticleEffect> _activeManaParticles;
	
	/// <summary>
	/// Latch that keeps the high-score colour change and notification to once per run. Only a
	/// non-revive game start clears it.
	/// </summary>
	private bool _isHighscore;
	
	protected override void Awake()
	{
		base.Awake();
		// Outside play mode, nothing is subscribed and no localization lookups happen.
		if (!Application.isPlaying)
		{
			return;
		}
		_activeManaParticles = new List<ParticleEffect>();
		_textFormatCombo = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelCombo.text);
		_textFormatKillCount = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelKillCount.text);
		_textFormatGemCount = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelGemCount.text);
		_textFormatCoinCount = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelCoinCount.text);
		_textFormatScore = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelScore.text);
		_textFormatScoreBest = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_labelScoreBest.text);
		_labelComboUIScale = _labelCombo.GetComponent<UIScale>();
		// These subscriptions stay for the page's lifetime whether or not it is shown. That is why
		// the mana handlers check activeInHierarchy themselves.
		ScoreManager.OnScoreUpdated += ScoreManager_OnScoreUpdated;
		ZombitsuScoreManager.OnComboCountUpdated += ZombieSlashScoreManager_OnComboCountUpdated;
		ZombitsuScoreManager.OnComboEnded += ZombieSlashScoreManager_OnComboEnded;
		TapInput.OnButtonDown += TapInput_OnButtonDown;
		TapInput.OnButtonUp += TapInput_OnButtonUp;
		PlayerController.OnManaPercentChanged += PlayerController_OnManaPercentChanged;
		PlayerController.OnHitPointsPercentChanged += PlayerController_OnHitPointsPercentChanged;
		PlayerController.OnPowerupPercentChanged += PlayerController_OnPowerupPercentChanged;
		PlayerController.OnPowerupActivated += PlayerController_OnPowerupActivated;
		PlayerController.OnPowerupPickedUp += PlayerController_OnPowerupPickedUp;
		PlayerController.OnWarpZoneLightsOutEnter += PlayerController_OnWarpZoneLightsOutEnter;
		PlayerController.OnWarpZoneExit += PlayerController_OnWarpZoneExit;
		PlayerController.OnDied += PlayerController_OnDied;
		PlayerController.OnHurt += PlayerController_OnHurt;
		PlayerController.OnManaExpended += PlayerController_OnManaExpended;
		ObstaclePickup.OnPickupRemoved += ObstaclePickup_OnPickupRemoved;
		// Success and failure share one handler, so a Landing tile lifts the darkness either way.
		LevelGenerator.OnLightmapsLoadSuccess += LevelGenerator_OnLightmapsLoad;
		LevelGenerator.OnLightmapsLoadFailure += LevelGenerator_OnLightmapsLoad;
		// Clearing the label keeps the key text from showing before the first combo.
		_labelCombo.text = string.Empty;
		ResetDisplay();
	}

	/// <summary>
	/// Resyncs every display element with live game state. It runs at Awake and on every show.
	/// </summary>
	private void ResetDisplay()
	{
		HideManaParticles();
		SetHUDButtonAlpha(TapInput.TapButtonType.Attack, _arcadeButtonUpAlpha);
		SetHUDButtonAlpha(TapInput.TapButtonType.Jump, _arcadeButtonUpAlpha);
		_powerupIndicator.Reset();
		// With no player yet, the bars are left as they are.
		if (SingletonMonoBehaviour<PlayerController>.instance != null)
		{
			// The Reset reason makes the mana handler zero the bar and reset the indicator first,
			// then snap straight to the current value with no delay.
			PlayerController_OnHitPointsPercentChanged(SingletonMonoBehaviour<PlayerController>.instance.HitPointsPercent, PlayerController.ManaPercentChangeReason.Reset);
			PlayerController_OnManaPercentChanged(SingletonMonoBehaviour<PlayerController>.instance.ManaPercent, PlayerController.ManaPercentChangeReason.Reset);
			// Knockback invincibility is never shown in the indicator, which matches
			// PlayerController_OnPowerupPercentChanged.
			if (PlayerController.PowerupManager.IsUsingPowerup && PlayerController.PowerupManager.CurrentPowerup != ItemType.PowerupKnockbackInvincibility)
			{
				_powerupIndicator.ShowPowerup(PlayerController.PowerupManager.CurrentPowerup);
			}
		}
		ScoreManager_OnScoreUpdated(SingletonMonoBehaviour<ScoreManager>.instance.GetScore(ScoreType.Points));
		// A combo count of 0 takes the comboCount <= 1 branch and blanks the label, unless a
		// tutorial is showing.
		ZombieSlashScoreManager_OnComboCountUpdated(0, 0);
		bool active = ShowOnScreenButtons();
		_buttonAttack.gameObject.SetActive(active);
		_buttonJump.gameObject.SetActive(active);
		UpdateSecondaryScoreDisplay();
	}

	private bool ShowOnScreenButtons()
	{
		return true;
	}

	protected override void OnAfterShow(MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);
		// Re-enabled because pausing disables the collider.
		_buttonPause.collider.enabled = true;
		ResetDisplay();
		// These handlers are only live while the page is shown; OnBeforeHide removes each one.
		GameStatus.OnGameStart += GameStatus_OnGameStart;
		GameStatus.OnGameUnpause += GameStatus_OnGameUnpaused;
		GameStatus.OnGamePause += GameStatus_OnGamePaused;
		ObstacleEnemy.OnBeginSpecialAttackNotify += ObstacleEnemy_OnBeginSpecialAttackNotify;
		StatisticsManager.OnStatisticsUpdated += StatisticsManager_OnStatisticsUpdated;
	}

	/// <summary>
	/// Refreshes the counters only if at least one changed statistic is a coin, gem or kill. An
	/// empty array causes no update.
	/// </summary>
	private void StatisticsManager_OnStatisticsUpdated(StatisticType[] statisticTypes)
	{
		bool update = false;
		foreach (StatisticType statisticType in statisticTypes)
		{
			if (statisticType == StatisticType.PickedUpCoin || statisticType == StatisticType.PickedUpGem || statisticType == StatisticType.EnemyKilled)
			{
				update = true;
				break;
			}
		}
		if (update)
		{
			UpdateSecondaryScoreDisplay();
		}
	}

	private void UpdateSecondaryScoreDisplay()
	{
		_labelKillCount.text = string.Format(_textFormatKillCount, SingletonMonoBehaviour<ZombitsuScoreManager>.instance.KillCount);
		_labelCoinCount.text = string.Format(_textFormatCoinCount, SingletonMonoBehaviour<ZombitsuScoreManager>.instance.CoinCount);
		_labelGemCount.text = string.Format(_textFormatGemCount, SingletonMonoBehaviour<ZombitsuScoreManager>.instance.GemCount);
	}

	private void ObstacleEnemy_OnBeginSpecialAttackNotify(IAttackHitSender attackHitSender)
	{
		// A pooled instance is used. It is null when the pool has none available, and then no
		// notifier appears.
		GameObject gameObject = ObjectPoolController.Instantiate(_attackSourceNotifierPrefab.gameObject);
		if (gameObject == null)
		{
			Log.Warning(this, "No instances of AttackSourceNotifier available");
			return;
		}
		AttackSourceNotifier component = gameObject.GetComponent<AttackSourceNotifier>();
		component.gameObject.SetActive(true);
		// Gets the HUD transform and the prefab's own scale, so the instance matches the prefab's
		// size.
		component.Initialize(base.transform, _attackSourceNotifierPrefab.transform.localScale, attackHitSender);
	}

	private void GameStatus_OnGameStart(bool isRevive)
	{
		// The darkness overlay is shown at once at each game start. FlashOut in the warp-zone exit
		// or lightmap-load handlers lifts it.
		_warpZoneDarkness.ShowImmediate(Color.black);
		_buttonPause.collider.enabled = true;
		// A revive keeps the high-score latch, so the new-highscore notification isn't repeated
		// within a run.
		if (!isRevive)
		{
			_isHighscore = false;
			_labelScoreBest.color = _labelScore.color;
		}
	}

	private void GameStatus_OnGamePaused()
	{
		_buttonPause.collider.enabled = false;
	}

	private void GameStatus_OnGameUnpaused()
	{
		_buttonPause.collider.enabled = true;
	}

	protected override void OnBeforeHide(MenuPageStackDirection direction)
	{
		base.OnBeforeHide(direction);
		// Stops a running HideComboDisplay mid-fade. The next ResetDisplay blanks the label.
		StopAllCoroutines();
		SingletonMonoBehaviour<TutorialController>.instance.HideTutorials();
		GameStatus.OnGameStart -= GameStatus_OnGameStart;
		GameStatus.OnGameUnpause -= GameStatus_OnGameUnpaused;
		GameStatus.OnGamePause -= GameStatus_OnGamePaused;
		ObstacleEnemy.OnBeginSpecialAttackNotify -= ObstacleEnemy_OnBeginSpecialAttackNotify;
		StatisticsManager.OnStatisticsUpdated -= StatisticsManager_OnStatisticsUpdated;
	}

	private void PlayerController_OnManaPercentChanged(float manaPercent, PlayerController.ManaPercentChangeReason manaPercentChangeReason)
	{
		// Reset first zeroes the bar without forcing it, even when the page is inactive. When
		// active, the value is then applied below.
		if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.Reset)
		{
			_vitalityBar.UpdateDisplayMana(0f, 0f, 0f, forceUpdate: false, useLinear: false, 0f, 0f);
			_powerupIndicator.Reset();
		}
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		bool updateImmediate = false;
		bool useLinear = false;
		float quickTweenDelay = 0f;
		float quicklyTweenToValue = 0f;
		// Defaults give a 2 second delay with no tween duration; Damage and unlisted reasons keep
		// them. For example, a Pickup that fills mana to 1 flashes, spawns 20 particles and
		// animates over 0.8 s after 2 s.
		float animationChangeDelay = 2f;
		float animationChangeDuration = 0f;
		// Timed powerups drive the bar through PlayerController_OnPowerupPercentChanged, so this
		// reason leaves it alone.
		if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.PowerupUsedTimed)
		{
			return;
		}
		if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.Pickup)
		{
			_hurtFlasher.Flash(_flashColorPickupMana);
			ShowManaParticles(manaPercent == 1f ? 20 : 10, _manaParticleSourcePickup.transform);
			animationChangeDuration = 0.8f;
		}
		else if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.Combo)
		{
			animationChangeDuration = 0.8f;
		}
		else if (manaPercentChangeReason != PlayerController.ManaPercentChangeReason.Damage)
		{
			// Pickups during a powerup don't touch the bar.
			if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.PickupDuringPowerup)
			{
				return;
			}
			// Damage during a powerup snaps the bar to the new value and hides the indicator.
			if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.DamageDuringPowerup)
			{
				animationChangeDuration = 0f;
				animationChangeDelay = 0f;
				updateImmediate = true;
				_powerupIndicator.HidePowerup();
			}
			else if (manaPercentChangeReason == PlayerController.ManaPercentChangeReason.Reset)
			{
				updateImmediate = true;
				animationChangeDuration = 0f;
				animationChangeDelay = 0f;
			}
		}
		_vitalityBar.UpdateDisplayMana(manaPercent, animationChangeDuration, animationChangeDelay, updateImmediate, useLinear, quicklyTweenToValue, quickTweenDelay);
	}

	private void PlayerController_OnPowerupPercentChanged(float powerupPercent)
	{
		// Only timed powerups other than knockback invincibility are drawn, forced and linear, in
		// the mana bar.
		if (gameObject.activeInHierarchy && !(PlayerController.PowerupManager.CurrentPowerup == ItemType.PowerupKnockbackInvincibility) && PlayerController.PowerupManager.CurrentPowerup != ItemType.None)
		{
			_vitalityBar.UpdateDisplayMana(powerupPercent, 0f, 0f, forceUpdate: true, useLinear: true, 0f, 0f);
		}
	}

	private void PlayerController_OnHitPointsPercentChanged(float healthPercent, PlayerController.ManaPercentChangeReason manaPercentChangeReason)
	{
		// Health always tweens over 2 s, forced, whatever the reason.
		_vitalityBar.UpdateDisplayHealth(healthPercent, 2f, 0f, ForceUpdate: true, useLinear: false);
	}

	private void ObstaclePickup_OnPickupRemoved(ObstaclePickup obstaclePickup)
	{
		// Only a sword pickup that was removed because it died raises the notification. It shows
		// the level-0 weapon name and icon.
		if (obstaclePickup.IsDead && obstaclePickup._pickupType == ItemType.PickupSamuraiSword)
		{
			_iyfNotification.ShowNotification(ItemType.WeaponSamuraiSword.GetName(0), ItemType.WeaponSamuraiSword.GetIcon(0), "MenuNotificationPowerupActivated");
		}
	}

	private void PlayerController_OnPowerupPickedUp(ItemType powerupType)
	{
		_hurtFlasher.Flash(_flashColorPickup);
	}

	private void PlayerController_OnPowerupActivated(ItemType powerupType)
	{
		_hurtFlasher.Flash(_flashColorPickup);
		_powerupIndicator.ShowPowerup(powerupType);
		// Purchased level 1 gives index 0, and level 0 is clamped by Max to 0 as well. Level 3
		// gives index 2.
		int level = Mathf.Max(0, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(powerupType) - 1);
		_iyfNotification.ShowNotification(powerupType.GetName(level), powerupType.GetIcon(level), "MenuNotificationPowerupActivated");
	}

	private void PlayerController_OnWarpZoneLightsOutEnter()
	{
		// Avoids restarting a fade that is already running.
		if (!_warpZoneDarkness.IsFlashing)
		{
			_warpZoneDarkness.FlashIn(Color.black);
		}
	}

	private void PlayerController_OnWarpZoneExit(bool isPlayerRespawn)
	{
		// With lightmaps on, this exit leaves the darkness. LevelGenerator_OnLightmapsLoad lifts
		// it for a Landing tile.
		if (!PerformanceManager.UseLightmaps)
		{
			_warpZoneDarkness.FlashOut(Color.black, immediate: false);
		}
	}

	private void LevelGenerator_OnLightmapsLoad(CompoundLevelTile compoundLevelTile)
	{
		if (compoundLevelTile._warpZoneType == WarpZoneType.Landing)
		{
			_warpZoneDarkness.FlashOut(Color.black, immediate: false);
		}
	}

	private void PlayerController_OnDied(StatisticType statisticType)
	{
		_hurtFlasher.Flash(_flashColorHurt);
	}

	private void PlayerController_OnHurt()
	{
		_hurtFlasher.Flash(_flashColorHurt);
	}

	private void PlayerController_OnManaExpended()
	{
		_powerupIndicator.HidePowerup();
	}

	private void TapInput_OnButtonDown(TapInput.TapButtonType tapButtonType)
	{
		// Pressed feedback appears only during unpaused play, but release always restores the up
		// alpha.
		if (SingletonMonoBehaviour<GameStatus>.instance.IsGamePlaying && !SingletonMonoBehaviour<GameStatus>.instance.IsGamePaused)
		{
			SetHUDButtonAlpha(tapButtonType, _arcadeButtonDownAlpha);
		}
	}

	private void TapInput_OnButtonUp(TapInput.TapButtonType tapButtonType)
	{
		SetHUDButtonAlpha(tapButtonType, _arcadeButtonUpAlpha);
	}

	private void SetHUDButtonAlpha(TapInput.TapButtonType tapButtonType, float alpha)
	{
		// Button types other than Attack and Jump are ignored.
		switch (tapButtonType)
		{
		case TapInput.TapButtonType.Attack:
			_buttonAttack.alpha = alpha;
			break;
		case TapInput.TapButtonType.Jump:
			_buttonJump.alpha = alpha;
			break;
		}
	}

	private void ScoreManager_OnScoreUpdated(CurrentScore score)
	{
		// Only Points scores update these labels.
		if (score.ScoreType != ScoreType.Points)
		{
			return;
		}
		_labelScore.text = string.Format(_textFormatScore, score.Value);
		_labelScoreBest.text = string.Format(_textFormatScoreBest, score.HighScore);
		// The latch ensures the colour change and notification fire on the first high-score update
		// of a run only.
		if (score.IsHighScore && !_isHighscore)
		{
			_isHighscore = true;
			_labelScoreBest.color = _oldHighscoreBeaten;
			// The colour still changes in the tutorial area, but no notification is shown there.
			if (SingletonMonoBehaviour<LevelGenerator>.instance.CurrentLevelTileArea != LevelTileArea.Tutorial)
			{
				_iyfNotification.ShowNotification("MENU_HUD_NEW_HIGHSCORE", IconType.None, "MenuNotificationPowerupActivated");
			}
		}
	}

	private void ZombieSlashScoreManager_OnComboCountUpdated(int comboCount, int killCount)
	{
		// While a tutorial is up, the label is left unchanged.
		if (SingletonMonoBehaviour<TutorialController>.instance.IsAnyTutorialShowing)
		{
			return;
		}
		// A combo of 0 or 1 blanks the label.
		if (comboCount <= 1)
		{
			_labelCombo.text = string.Empty;
			return;
		}
		_labelCombo.text = string.Format(_textFormatCombo, comboCount);
		// Alpha is restored because HideComboDisplay fades it out.
		_labelCombo.alpha = 1f;
		// Scale grows 0.05 per hit from 0.65: a combo of 2 gives 0.70 and 10 gives 1.10. It
		// reaches the 1.5 cap at 18.
		float scale = Mathf.Clamp(0.65f + (float)(comboCount - 1) * 0.05f, 0f, 1.5f);
		_labelComboUIScale.UpdateScale(scale);
		_labelCombo.transform.localRotation = Quaternion.Euler(0f, 0f, _labelComboTiltLeft ? (-5f) : 5f);
		_labelComboTiltLeft = !_labelComboTiltLeft;
	}

	private void ZombieSlashScoreManager_OnComboEnded(int comboCount, int killCount)
	{
		// Started by name so the name-based stop can cancel an earlier fade before restarting. The
		// final combo count becomes the particle count.
		StopCoroutine("HideComboDisplay");
		StartCoroutine("HideComboDisplay", comboCount);
	}

	private IEnumerator HideComboDisplay(int particleCount)
	{
		// Particles are spawned only when no powerup is active and mana isn't full.
		if (!PlayerController.PowerupManager.IsUsingPowerup && SingletonMonoBehaviour<PlayerController>.instance.ManaPercent < 1f)
		{
			ShowManaParticles(particleCount, _manaParticleSourceCombo);
		}
		float animationDuration = 1f;
		float shrunkScale = _labelComboUIScale.CurrentScale;
		// Scale falls linearly from its current value to zero over about 1 second, and alpha falls
		// at 1 per second. If the scale is already 0, the loop is skipped and the text clears at
		// once.
		float scaleStepPerSecond = shrunkScale / animationDuration;
		float alphaStepPerSecond = 1f / animationDuration;
		while (shrunkScale > 0f)
		{
			shrunkScale -= scaleStepPerSecond * Time.deltaTime;
			_labelComboUIScale.UpdateScale(shrunkScale);
			_labelCombo.alpha -= alphaStepPerSecond * Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}
		_labelCombo.text = string.Empty;
	}

	private void HideManaParticles()
	{
		// Destroys every tracked effect, then empties the list so none is destroyed twice.
		foreach (ParticleEffect activeManaParticle in _activeManaParticles)
		{
			activeManaParticle.Destroy();
		}
		_activeManaParticles.Clear();
	}

	private void ShowManaParticles(int particleCount, Transform particleSource)
	{
		// At most 30 particles are used; a 45-hit combo gives 30.
		particleCount = Mathf.Min(30, particleCount);
		// The effect is reparented to the HUD at unit scale. If no effect is returned, nothing is
		// tracked or initialized.
		ParticleEffect particleEffect = ParticleEffectManager.Play("ManaParticles", _manaParticleSourceCombo.position, null);
		if (particleEffect != null)
		{
			_activeManaParticles.Add(particleEffect);
			particleEffect.transform.parent = base.transform;
			particleEffect.transform.localScale = Vector3.one;
			particleEffect.GetComponent<ParticleEffectMana>().Initialize(particleCount, particleSource, _manaParticleDestination);
		}
	}

	private void ButtonPause_Click()
	{
		SingletonMonoBehaviour<GameStatus>.instance.PauseGame();
	}

	public override bool HasFocus
	{
		get
		{
			// The HUD loses focus while the paused page is showing over it.
			return base.HasFocus && !_menuPagePaused.IsShowing;
		}
	}
}
