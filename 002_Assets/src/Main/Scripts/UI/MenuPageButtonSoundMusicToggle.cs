/*
 * Toggles either sound or music. The state is stored in SettingsManager and applied to
 * AudioController categories. A slash sprite fills in when the audio is off and empties when it is
 * on. Awake applies the stored state, OnEnable redraws the slash instantly, and each release flips
 * the state with a short tween.
 */
using UnityEngine;

public class MenuPageButtonSoundMusicToggle : MenuPageButton
{
	public enum AudioToggleType
	{
		Sound,
		Music
	}

	public AudioToggleType _audioToggleType;
	public UIFilledSprite _slash;
	private const float _slashTweenDuration = 0.25f;

	/// <summary>
	/// Setting this both saves the preference and applies the volume at once.
	/// </summary>
	public bool IsToggledOn
	{
		get 
		{
			return _audioToggleType == AudioToggleType.Sound ? SettingsManager.SoundEnabled : SettingsManager.MusicEnabled; 
		}
		set
		{
			if (_audioToggleType == AudioToggleType.Sound)
			{
				SettingsManager.SoundEnabled = value;
			}
			else
			{
				SettingsManager.MusicEnabled = value;
			}

			SetAudioEnabled(_audioToggleType, value);
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Applies the saved preference as soon as the button loads.
		SetAudioEnabled(_audioToggleType, IsToggledOn);
	}

	private void OnEnable()
	{
		SetupForDisplay();
	}

	private void SetupForDisplay()
	{
		if (_slash != null)
		{
			// Fill 0 shows no slash (audio on), and fill 1 shows the full slash (audio off).
			_slash.fillAmount = IsToggledOn ? 0f : 1f;
		}
	}

	private void SetAudioEnabled(AudioToggleType audioToggleType, bool audioEnabled)
	{
		var newVolume = audioEnabled ? 1f : 0f;

		// For Music, only the category named "Music" is handled, and the loop stops there. For
		// Sound, every other category's volume is set to 1 or 0.
		foreach (var audioCategory in ClockStone.SingletonMonoBehaviour<AudioController>.Instance.AudioCategories)
		{
			if (audioToggleType == AudioToggleType.Music)
			{
				if (audioCategory.Name == "Music")
				{
					Log.Debug(this, "audioEnabled: {0}, AudioController.IsMusicEnabled(): {1}", audioEnabled, AudioController.IsMusicEnabled());

					// Enabling calls EnableMusic only when music is currently off; disabling calls
					// it every time.
					if ((audioEnabled && !AudioController.IsMusicEnabled()) || !audioEnabled)
					{
						AudioController.EnableMusic(audioEnabled);
					}

					break;
				}
			}
			else if (audioToggleType == AudioToggleType.Sound)
			{
				if (audioCategory.Name != "Music")
				{
					audioCategory.Volume = newVolume;
				}
			}
		}
	}

	protected override void OnPressUp()
	{
		base.OnPressUp();

		// The state toggles on release, after the base hook runs.
		if (IsToggledOn)
		{
			ToggleOff();
		}
		else
		{
			ToggleOn();
		}
	}

	private void ToggleOff()
	{
		IsToggledOn = false;

		if (_slash == null)
		{
			return;
		}

		// invert changes the fill direction, so the slash grows and shrinks from opposite ends.
		_slash.invert = false;

		// Stops an unfinished slash tween so the two tweens do not fight over fillAmount.
		Go.killAllTweensWithTarget(_slash);
		
		Go.to(_slash, _slashTweenDuration, new GoTweenConfig()
				.floatProp("fillAmount", 1f)
				.setEaseType(GoEaseType.QuartOut));
	}

	private void ToggleOn()
	{
		IsToggledOn = true;

		if (_slash == null)
		{
			return;
		}

		_slash.invert = true;

		Go.killAllTweensWithTarget(_slash);

		Go.to(_slash, _slashTweenDuration, new GoTweenConfig()
		      .floatProp("fillAmount", 0f)
		      .setEaseType(GoEaseType.QuartOut));
	}
}
