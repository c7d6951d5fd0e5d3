/*
 * An edit-mode test component driven by inspector checkboxes. On each Update it checks the boolean
 * flags, resets any flag that is set and runs its action once. The actions cover an AES round trip
 * of a fixed string and writing values with PlayerPrefs, then reading them back through both
 * SettingsManager and PlayerPrefs. Other actions store an inspector-entered key and save, then
 * read back, sample settings.
 */
using UnityEngine;
using System.Text;

[ExecuteInEditMode]
public class CryptoPrefsTest : MonoBehaviour {
	public bool _test = false;
	public bool _saveData = false;
	public bool _readData = false;
	public bool _writeKey = false;
	public string _keyValue;
	public bool _pullData = false;

	void Update()
	{
		if (_test) {
			_test = false;
			string text = "Hello World";
			byte[] ciphertext = SecurityUtils.AES_Encrypt (Encoding.UTF8.GetBytes (text));
			Log.Debug (this, "Encrypted text length: {0}", ciphertext.Length);
			byte[] plaintext = SecurityUtils.AES_Decrypt (ciphertext);
			text = Encoding.UTF8.GetString (plaintext);
			Log.Debug (this, "Decrypted text: {0}", text);
		}
		if (_pullData) {
			_pullData = false;
			// Values are written with plain PlayerPrefs and then read through SettingsManager, so
			// the logs compare how each reads the same keys.
			PlayerPrefs.SetInt ("PPINT", 42);
			PlayerPrefs.SetFloat ("PPFLOAT", 42.4f);
			PlayerPrefs.SetString ("PPSTRING", "BOOOOOYAH");
			Log.Debug (this, "PPINT via CryptoPrefs is {0}", SettingsManager.GetInt ("PPINT"));
			Log.Debug (this, "PPFLOAT via CryptoPrefs is {0}", SettingsManager.GetFloat ("PPFLOAT"));
			Log.Debug (this, "PPSTRING via CryptoPrefs is {0}", SettingsManager.GetString ("PPSTRING"));
			Log.Debug (this, "PPINT via PlayerPrefs is {0}, HasKey: {1}", PlayerPrefs.GetInt ("PPINT"), PlayerPrefs.HasKey ("PPINT"));
			Log.Debug (this, "PPFLOAT via PlayerPrefs is {0}, HasKey: {1}", PlayerPrefs.GetFloat ("PPFLOAT"), PlayerPrefs.HasKey ("PPFLOAT"));
			Log.Debug (this, "PPSTRING via PlayerPrefs is {0}, HasKey: {1}", PlayerPrefs.GetString ("PPSTRING"), PlayerPrefs.HasKey ("PPSTRING"));
		}
		if (_writeKey) {
			_writeKey = false;
			SettingsManager.SetString ("KEY", _keyValue);
		}
		if (_saveData) {
			_saveData = false;
			SettingsManager.SetString ("NAME", "Hello my name is John!");
			SettingsManager.SetInt ("INT", 1);
			SettingsManager.SetFloat ("FLOAT", 34.45f);
			SettingsManager.Save(false);
		}
		if (_readData) {
			_readData = false;
			Log.Debug (this, "Saved NAME data was: {0}", SettingsManager.GetString ("NAME"));
			Log.Debug (this, "Saved INT data was: {0}", SettingsManager.GetInt ("INT"));
			Log.Debug (this, "Saved FLOAT data was: {0}", SettingsManager.GetFloat ("FLOAT"));
			// Reads the key stored as a float through GetInt, logging what a read with a
			// mismatched type returns.
			Log.Debug (this, "Saved FLOAT as INT data was: {0}", SettingsManager.GetInt ("FLOAT"));
		}
	}

	/// <summary>
	/// Logs reads of absent keys with and without defaults, then reads of a key that was just
	/// written.
	/// </summary>
	void Test()
	{
		Log.Debug (this, "Non-existent string w/o default: {0}", SettingsManager.GetString ("NES"));
		Log.Debug (this, "Non-existent string w/ default: {0}", SettingsManager.GetString ("NES", "Hello World"));
		Log.Debug (this, "Non-existent float w/o default: {0}", SettingsManager.GetFloat ("NEF"));
		Log.Debug (this, "Non-existent float w/ default: {0}", SettingsManager.GetFloat ("NEF", 21));
		SettingsManager.SetFloat ("EF", 42);
		Log.Debug (this, "Existing float w/o default: {0}", SettingsManager.GetFloat ("EF"));
		Log.Debug (this, "Existing float w/ default: {0}", SettingsManager.GetFloat ("EF", 21));
	}
}
