/*
 * Persists the settings blob as one AES-encrypted file under Application.persistentDataPath:
 * SaveData encrypts and then overwrites the whole file, and ReadData reads and decrypts it. Setup
 * and Teardown only store and clear the external-update callback.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// An implementation of ISettingsStorageHandler that uses local file storage to save
/// and restore its data on.
/// </summary>
public class FileSettingsStorageHandler : ISettingsStorageHandler
{
  private const string SETTINGS_FILE_NAME = "AR3vqGHjQ4lE93YU";

  private System.Action _storeUpdatedExternallyCallback = null;

  public FileSettingsStorageHandler()
  {

  }

  public void Setup(System.Action storeUpdatedExternallyCallback)
  {
    _storeUpdatedExternallyCallback = storeUpdatedExternallyCallback;
  }

  public void Teardown()
  {
    _storeUpdatedExternallyCallback = null;
  }

  public void SaveData(byte[] data)
  {
    string filePath = Path.Combine(Application.persistentDataPath, SETTINGS_FILE_NAME);
    Log.Debug(this, "Writing encrypted settings data to {0}", filePath);

    byte[] encryptedData = SecurityUtils.AES_Encrypt(data);
    File.WriteAllBytes(filePath, encryptedData);
  }

  public byte[] ReadData()
  {
    string filePath = Path.Combine(Application.persistentDataPath, SETTINGS_FILE_NAME);
    Log.Debug(this, "Reading encrypted settings data from {0}", filePath);

    // A missing file, as before anything has been saved, returns null.
    if (!File.Exists(filePath))
    {
      Log.Warning(this, "Settings file does not exist, nothing to read.");
      return null;
    }

    // Read or decryption failures are logged and also return null, so callers cannot tell a
    // corrupt file from a missing one.
    try
    {
      byte[] encryptedData = File.ReadAllBytes(filePath);
      return SecurityUtils.AES_Decrypt(encryptedData);
    }
    catch (System.Exception ex)
    {
      Log.Error(this, "Unable to read settings file: {0}", ex);
      return null;
    }
  }
}
