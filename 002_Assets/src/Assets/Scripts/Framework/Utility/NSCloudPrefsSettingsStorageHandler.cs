/*
 * Stores a settings blob in Unity PlayerPrefs under a single key. SaveData compresses, encrypts
 * and Base64-encodes the bytes, and ReadData undoes those steps in reverse order. A change
 * callback given to Setup is kept until Teardown. It is invoked when a change notification lists
 * the settings key.
 */
using System;

public class CloudPrefsSettingsStorageHandler: ISettingsStorageHandler
{
    private const string SETTINGS_KEY = "SAVE_DATA";

    private System.Action _storeUpdatedExternallyCallback;

    public void Setup(Action storeUpdatedExternallyCallback)
    {
        _storeUpdatedExternallyCallback = storeUpdatedExternallyCallback;
    }

    public void Teardown()
    {
        _storeUpdatedExternallyCallback = null;
    }

    public void SaveData(byte[] data)
    {
        byte[] compressedData = CompressionUtils.ZlibCompress(data);
        byte[] encryptedData = SecurityUtils.AES_Encrypt(compressedData);
        string base64String = Convert.ToBase64String(encryptedData);

        PrefsSetSettingsString(base64String);
    }

    public byte[] ReadData()
    {
        try
        {
            string base64String = PrefsGetSettingsString();
            if (string.IsNullOrEmpty(base64String))
            {
                Log.Warning(this, "No saved settings data was found");
                // An empty or missing entry yields null, the same result as a read that fails.
                return null;
            }

            // These steps must mirror SaveData backwards: Base64 decode, then decrypt, then
            // decompress. Any failure, such as corrupted text, is logged and returns null.
            byte[] encryptedData = Convert.FromBase64String(base64String);
            byte[] compressedData = SecurityUtils.AES_Decrypt(encryptedData);
            byte[] data = CompressionUtils.ZlibDecompressToByteArray(compressedData);

            return data;
        } catch (Exception e)
        {
            Log.Error(this, "Unable to read saved setting data: {0}", e);
        }
        return null;
    }

    #region Event Handlers
    private void ICLoudManager_keyValueStoreDidChangeEvent(System.Collections.Generic.List<System.Object> changedKeys)
	{
		Log.Debug(this, "iCloud reports the following keys were updated {0}", ((System.Collections.Generic.List<object>)changedKeys).ToStringEx());
		
		if (changedKeys.Contains(SETTINGS_KEY)) {
            ZensaLor.ActionUtils.TryCall(_storeUpdatedExternallyCallback);
		}
    }
    #endregion

    #region PlayerPrefs
    private string PrefsGetSettingsString()
    {
        return UnityEngine.PlayerPrefs.GetString(SETTINGS_KEY, string.Empty);
    }

    private void PrefsSetSettingsString(string data)
    {
        UnityEngine.PlayerPrefs.SetString(SETTINGS_KEY, data);
        // Save writes PlayerPrefs to storage immediately rather than leaving it to Unity later.
        UnityEngine.PlayerPrefs.Save();
    }
    #endregion
}
