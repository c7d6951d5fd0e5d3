using UnityEngine;

// Base of the game's scene-1 start-up object: decides new install versus upgrade, writes the installed
// date and version, publishes the game load progress for the splash and hides the splash once loading is done.
public abstract class StartupBase : MonoBehaviour
{
	private static float _gameLoadProgress;
	private bool _isGameLoaded;

	public static float GameLoadProgress
	{
		get { return _gameLoadProgress; }
	}

	protected virtual void Start()
	{
		_gameLoadProgress = 0f;
		string currentVersion = SylatroNative.GetApplicationVersion().ToStringShort();
		string installedVersion = SettingsManager.InstalledVersion;

		if (SettingsManager.IsNewInstall)
		{
			Log.Debug(this, "New install of version {0}", currentVersion);
			SettingsManager.SetReadOnlySettingInstalledDate();
			SettingsManager.SetReadOnlySettingInstalledVersion();
			SettingsManager.Save();
			OnNewInstall();
		}
		else if (SettingsManager.IsUpgradeInstall)
		{
			Log.Debug(this, "Upgrade install from version {0} to {1}", installedVersion, currentVersion);
			SettingsManager.SetReadOnlySettingInstalledVersion();
			SettingsManager.Save();
			OnUpgradeInstall(installedVersion, currentVersion);
		}
	}

	protected virtual void Update()
	{
		if (_isGameLoaded)
		{
			return;
		}

		_gameLoadProgress = Mathf.Clamp01(GetGameLoadProgress());
		// the menus read the item catalogue, which PurchaseManager parses in the background
		if (_gameLoadProgress >= 1f && ItemTypeDataStore.IsLoaded)
		{
			_isGameLoaded = true;
			Log.Debug(this, "Game loaded, hiding splash screen");
			SplashScreenManager.HideSplashScreen();
		}
	}

	protected virtual void OnNewInstall()
	{
	}

	protected virtual void OnUpgradeInstall(string oldVersion, string currentVersion)
	{
	}

	protected virtual float GetGameLoadProgress()
	{
		return 1f;
	}
}
