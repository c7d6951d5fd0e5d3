using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;
using Ionic.Zlib;

/// <summary>
/// Downloads an encrypted, compressed settings config, applies its overrides to SettingsManager,
/// and raises exactly one of OnSettingsUpdated or OnSettingsNotUpdated per download.
/// </summary>
public class SettingsUpdateManager : SingletonMonoBehaviour<SettingsUpdateManager>, ISylatroManager
{
	#region ISylatroManager
	
	void ISylatroManager.SetupPreInstantiation()
	{
	}
	
	bool ISylatroManager.CanBeInstantiated 

	{
		get 
		{
			return true;
		}
	}
	
	#endregion

	#region Delegates

	public static Action OnSettingsUpdated;
	public static Action OnSettingsNotUpdated;
	#endregion

	#region Private variables
		
	/// <summary>
	/// Last time setting was updated.
	/// </summary>
	static float _settingUpdateLastTime = float.MinValue;
		
	/// <summary>
	/// A global variable to avoid multiple concurrent checks for updates.
	/// </summary>
	static bool _isCheckingForUpdate = false;
	#endregion

	
	#region Public and private functions

	protected override void Awake()
	{
		base.Awake();

		// If we have upgraded then clear out old sylatro settings
		if(SettingsManager.IsUpgradeInstall)
		{
			// Removes the keys written by the previous server update so that its overrides do not
			// carry over into the new install.
			DeleteOldSylatroSettings("Upgrade install");
		}
	}
	
	/// <summary>
	/// Monobehaviour message allowing a check for updated settings when the app start.
	/// </summary>
	private void Start()
	{
		CheckForUpdates(false);
	}
		
	/// <summary>
	/// Monobehaviour message allowing a check for updated setting when the game is resumed.
	/// </summary>
	/// <param name='didPause'>
	/// True when app is paused, False when it is resumed.
	/// </param>
	private void OnApplicationPause(bool didPause)
	{
		if (!didPause)
		{
			CheckForUpdates(false);
		}
	}
	
	/// <summary>
	/// Returns immediately while a download is running, even when forceUpdate is true; that request
	/// is not queued.
	/// </summary>
	public static void CheckForUpdates(bool forceUpdate)
	{
		if(_isCheckingForUpdate)
		{
			return;
		}

		Log.Debug(instance, "CheckForUpdates(forceUpdate = {0})", forceUpdate);
				
		if(forceUpdate)
		{		
			// Force update, clear the Setting Id.
			SettingsManager.SettingUpdateId = string.Empty;
		}		

		// Do we need to get another setting update from the server?
		if(forceUpdate || IsTimeForUpdate(_settingUpdateLastTime))
		{
			_isCheckingForUpdate = true;

			instance.StartCoroutine(DownloadNewConfig(SettingsManager.GetSiteUrl(SettingsManager.SiteUrl.settings)));			
		}
	}
		
	private static bool IsTimeForUpdate(float lastUpdateTime)
	{		
		// _settingUpdateLastTime starts at float.MinValue, so the first check in each launch
		// always updates. For example, with a TTL of 300, a last update at 100 and the time now at
		// 450, 350 > 300 gives true.
		return ((Time.realtimeSinceStartup - lastUpdateTime) > SettingsManager.SettingUpdateTTL);
	}
		
	/// <summary>
	/// Creates a download proceess to download a new config from the server and process it.
	/// </summary>
	/// <param name='configURL'>
	/// Config UR.
	/// </param>
	private static IEnumerator DownloadNewConfig(string configURL)
	{
		bool settingsWereUpdated = false;
		// One timer spans all three attempts, so a timeout ends the retries rather than just the
		// current attempt.
		Timer settingsTimer = ZensaLor.Timer.StartNew(SettingsManager.SettingUpdateDownloadTimeout);
		bool timedOut = false;

		// Up to 3 attempts. A retry follows an HTTP error, a failed decode or a rejected config.
		for(var downloadRetryCount = 0; downloadRetryCount < 3; ++downloadRetryCount)
		{
			Log.Debug(instance, "Downloading new setting config from {0}", configURL);
			
			// Get the Settings
			WWW request = new WWW(configURL);
			// timedOut is reassigned every frame. A request that completes first leaves the loop
			// with timedOut false.
			while((!request.isDone && !(timedOut = settingsTimer.IsFinished(TimeType.RealTime))))
			{
				yield return new WaitForEndOfFrame();
			}
					
			if(timedOut)
			{
				// Unable to download the new settings Abandon this update.
				Log.Warning(instance, "Downloading new setting config timed out after {0} seconds", SettingsManager.SettingUpdateDownloadTimeout);
				break;
			}

			if (string.IsNullOrEmpty(request.error))
			{
				string configJson = TryDecodeConfig(request);

				if(configJson != null && ProcessNewConfig(configJson))
				{
					// Refresh the setting update time				
					_settingUpdateLastTime = Time.realtimeSinceStartup;
					
					// Save the changes.				
					settingsWereUpdated = true;
					break;
				}
			}
			else
			{
				Log.Debug(instance, "Failed to download new setting config: {0}", request.error);
			}
		}

		// Cleared before the events are raised so that handlers can call CheckForUpdates again.
		_isCheckingForUpdate = false;

		if(settingsWereUpdated)
		{
			// Handle successful setting updating...
			// Saving the settings.
			SettingsManager.Save(true);

			// Notify anyone that cares.
			ActionUtils.TryCall(OnSettingsUpdated);
		}
		else
		{
			// Handle failed setting update...

			// Notify anyone that cares.
			ActionUtils.TryCall(OnSettingsNotUpdated);
		}
	}

	/// <summary>
	/// Tries to take the WWW data (from the server), and decode it as a string of config data.
	/// Will return null if unable to decode it.
	/// </summary>
	/// <returns>
	/// The decode config.
	/// </returns>
	/// <param name='www'>
	/// The decoded config data.
	/// </param>
	static string TryDecodeConfig(WWW www)
	{
		// Check that the www.text is encoded. We detect this by trying to find the 'settings' text,
		// which only appears in plain, unencoded data. Such data is rejected.
		if(www.text.IndexOf("settings", StringComparison.Ordinal) > -1)
		{
			// Plain text containing "settings" is rejected. Only base64 of AES-encrypted zlib data
			// is accepted, decoded in that order.
			Log.Error(instance, "Downloaded config was not compressed and is therefore insecure, ignoring it!");
			return null;
		}

		// All valid settings are AES encrypted, so try to decrypt them
		try {
			// Convert the base64 encoded downloaded data into an byte array
			byte[] aesEncryptedData = Convert.FromBase64String(www.text);
			
			// Decrypt it.
			Log.Debug(instance, "Attempting to decrypt config...");
			byte[] compressedData = SecurityUtils.AES_Decrypt(aesEncryptedData);
			
			// We are expecting a decrypted, compressed block of data. So now try and Implode
			// the data
			Log.Debug(instance, "Decrypted config of {0:N0} bytes to {1:N0} bytes", aesEncryptedData.Length, compressedData.Length);
			Log.Debug(instance, "Attempting to decompress config...");			
			string decompressedData = CompressionUtils.ZlibDecompressToString(compressedData);
			
			Log.Debug(instance, "Decompressed config of {0:N0} bytes to {1:N0} bytes", compressedData.Length, decompressedData.Length);
			
			return decompressedData;
		}
		catch(System.Exception) {

			// Log the unsuccessful download time, we may have the wrong key.
			Log.Error(instance, "Failed to decode downloaded config, the app secret key may be wrong");
			// Any failure in base64, decryption or decompression ends here with null, which counts
			// as a failed attempt.
			return null;
		}
	}
		
	/// <summary>
	/// Processes the new config and pushed it into the Settings Manager.
	/// </summary>
	/// <param name='json'>
	/// A json string containg the setting updates.
	/// </param>
	/// <returns>
	/// Whether the newconfig was processed successfully
	/// </returns>
	private static bool ProcessNewConfig(string json)
	{		
		// Needs "settings", "id" and "ttl". Otherwise this returns false and the attempt is
		// retried.
		var config = json.hashtableFromJson();
		
		if(config != null && 
		   config.ContainsKey("settings") && 
		   config.ContainsKey("id") &&
		   config.ContainsKey("ttl"))
		{
			var id = config["id"].ToString();
			if(SettingsManager.SettingUpdateId == id)
			{
				Log.Debug(instance, "Config is already the latest version, nothing to do.");
				// Returning true here still makes the caller save and raise OnSettingsUpdated,
				// without any setting being touched.
				return true;
			}

			// JSON numbers arrive boxed as double, so they must be unboxed as double before
			// narrowing to float.
			var ttl = (float) (double) config["ttl"];			
			var settingOverrides = (ArrayList) config["settings"];


			var currentVersion = SylatroNative.GetApplicationVersion();
			
			var settingKeys = new List<string>();

			// Clear out the last update settings have been updated by the Sylatro
			// - do this now in case there is a conflict with the duplicate keys.
			DeleteOldSylatroSettings("Settings update");

			foreach(Hashtable setting in settingOverrides)
			{
				// Entries lacking "key" or "value" are skipped silently.
				if(setting != null && setting.ContainsKey("key") && setting.ContainsKey("value"))
				{
					var key = setting["key"].ToString();
					var value = setting["value"];

					if(SettingsManager.IsReadOnlySettingKey(key))
					{
						Log.Warning(instance, "Found illegal (ReadOnly) setting update key {0}, ignoring...", key);
						continue;
					}
					
					var isWriteOnce = SettingsManager.IsWriteOnceSetting(key);
					// A write-once key is written only if absent. It is also left out of
					// settingKeys, so later cleanups never delete it.
					if (isWriteOnce && SettingsManager.HasKey(key))
					{
						Log.Warning(instance, "Already written to write once setting {0}, ignoring server value {1}", key, value);
						continue;
					}

					if(!IsSettingVersionValid(currentVersion, TryGetValue<string>(setting, "version_from"), TryGetValue<string>(setting, "version_to")))
					{
						Log.Warning(instance, "Setting {0} does not meet version requirements, ignoring server value {1}", key, value);
						continue;
					}
					
					// Push the update into the Settings Manager.
					if(value.GetType() == typeof(double))
					{
						Log.Debug(instance, "Updating float setting {0} = {1}", key, value);
						SettingsManager.SetFloat(key, (float) (double) value);
						Log.Debug(instance, "Value {0}", SettingsManager.GetFloat(key));
					}
					else
					{
						var stringValue = value.ToString().ToUpper();						
						if(stringValue == "TRUE" || stringValue == "FALSE")
						{
							Log.Debug(instance, "Updating boolean setting {0} = {1}", key, value);
							SettingsManager.SetInt(key, (stringValue == "TRUE" ? 1 : 0));
							Log.Debug(instance, "Value {0}", SettingsManager.GetInt(key) == 1);
						}
						else
						{
							Log.Debug(instance, "Updating string setting {0} = {1}", key, value);
							SettingsManager.SetString(key, value.ToString());
							Log.Debug(instance, "Value {0}", SettingsManager.GetString(key));
						}
					}
					
					if (!isWriteOnce)
					{
						// Recorded keys are the ones DeleteOldSylatroSettings removes on the next
						// update or upgrade.
						settingKeys.Add(key);
					}
					
				}
			}
			
			// Update the settings manager with the new latest TTL and Id
			SettingsManager.SettingUpdateTTL = ttl;
			// Stored only after every entry is applied, so a later identical id is skipped.
			SettingsManager.SettingUpdateId = id;

			// Save off the setting keys that we update to be cleared out later.
			SettingsManager.SetString("LAST_SETTING_UPDATE_KEYS", settingKeys.ToCommaSeparatedString());
			
			Log.Debug(instance, "Processed setting config successfully");
			return true;
		}

		Log.Debug(instance, "Unable to translate json setting config: {0}", json);
		return false;
	}

	/// <summary>
	/// Deletes the sylatro settings last set on the device.
	/// </summary>
	private static void DeleteOldSylatroSettings(string reason)
	{
		// Clear out the last update settings have been updated by the Sylatro
		string keysJson = SettingsManager.GetString("LAST_SETTING_UPDATE_KEYS", "ITEM_TYPE_DATA_CONFIGURATION");
		var settingKeys = keysJson.ToStringList();
		Log.Debug(instance, "Deleting old sylatro settings, reason: {0}, settings: [{1}]", reason, keysJson);
		settingKeys.ForEach(i => {
			SettingsManager.DeleteKey(i);
		});

		SettingsManager.DeleteKey("LAST_SETTING_UPDATE_KEYS");

	}

	/// <summary>
	/// An absent key yields default(T), which is null for string.
	/// </summary>
	private static T TryGetValue<T>(Hashtable hashTable, object key)
	{
		if(hashTable.Contains(key))
			return (T)hashTable[key];
		return default(T);	
	}

	/// <summary>
	/// Both bounds are inclusive, and an empty bound is ignored. For example, from "1.2" and to
	/// "1.4" accept 1.3 but reject 1.5. An unparsable bound rejects the setting. Version ranks
	/// missing components lower, so "1.4" &lt; 1.4.0 and a to-bound of "1.4" excludes 1.4.0.
	/// </summary>
	private static bool IsSettingVersionValid(Version currentVersion, string versionFrom, string versionTo)
	{
		try
		{
			// If a version is passed in, check that the current application version is greater than or equal to the version_from number
			if(!string.IsNullOrEmpty(versionFrom) && new Version(versionFrom) > currentVersion)
				return false;
		
			// If a version is passed in, check that the current application version is less than or equal to the version_to number
			if(!string.IsNullOrEmpty(versionTo) && new Version(versionTo) < currentVersion)
				return false;
		}
		catch 
		{
			return false;
		}

		return true;
	}
	
	#endregion
}
