/*
 * Wraps a Localization component to choose the active language file and fetch translated strings.
 * Awake reads the supported languages from configuration. It then selects the device language, or
 * the fallback, and sets the thread culture from the native system locale. Every lookup goes
 * through LocalizedText, which strips an optional bracketed scale tag and can turn literal \n
 * sequences into line breaks. Families of keys built from a format string and a numeric suffix are
 * counted by probing lookups.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

[RequireComponent(typeof(Localization))]
public class LocalizationManager : SingletonMonoBehaviour<LocalizationManager>, ISylatroManager
{
	/// <summary>
	/// Result of one lookup. The regex is unanchored, so a single-digit tag such as [1.5] is found
	/// anywhere and any text before it is dropped: "[1.5]Hello" gives scale 1.5 and text "Hello".
	/// </summary>
	public struct LocalizedText
	{
		public readonly string text;
		public readonly float? scale;

		public LocalizedText(string value, bool addLineFeeds)
		{
			Match match = Regex.Match(value, @"\[(\d(\.\d+)?)\](.*)");
			if (match.Success)
			{
				// float.Parse follows the current culture, so the dot is swapped for that
				// culture's separator first; under a comma culture "1.5" becomes "1,5" and still
				// parses as 1.5.
				string nds = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
				scale = float.Parse(match.Groups[1].Value.Replace(".", nds));
				value = match.Groups[3].Value;
			}
			else
			{
				scale = null;
			}

			if (addLineFeeds)
			{
				// Turns the two-character sequence backslash-n stored in the text into a real
				// newline.
				text = value.Replace(@"\n", "\n");
			}
			else
			{
				text = value;
			}
		}

		public override string ToString()
		{
			return text;
		}
	}


	private List<SystemLanguage> _supportedLanguages;
	public SystemLanguage _fallbackLanguage = SystemLanguage.English;
	private Localization _localization;
	
	void ISylatroManager.SetupPreInstantiation()
	{
		// Placeholder
	}

	bool ISylatroManager.CanBeInstantiated
	{
		get
		{
			return true;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();

		// Fetched first because the fallback check and the CurrentLanguage setter both read its
		// language list.
		_localization = GetComponent<Localization>();
		
		if (string.IsNullOrEmpty(GetLanguageFileName(_fallbackLanguage)))
		{
			Log.Error(this, "Fallback language file does not exist for {0}", _fallbackLanguage);	
		}
		
		Initialize(SylatroConfiguration.LOCALIZATIONMANAGER_SUPPORTED_LANGUAGES);
	}
	
	private void Initialize(SystemLanguage[] supportedLanguages)
	{
		_supportedLanguages = new List<SystemLanguage>(supportedLanguages);	
		// Goes through the setter, which needs _supportedLanguages filled on the line above.
		CurrentLanguage = Application.systemLanguage;
		// This culture is the one float.Parse in LocalizedText and string.Format in GetEx use.
		SetCurrentThreadLocale(SylatroNative.GetSystemLocale());
	}
	
	private SystemLanguage GetSystemLanguage(string languageFileName)
	{
		// Names that are not SystemLanguage values map to the fallback language.
		if (EnumUtil.IsDefinedCaseInsensitive(typeof(SystemLanguage), languageFileName))
		{
			return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), languageFileName);
		}
		
		return _fallbackLanguage;
	}
	
	private string GetLanguageFileName(SystemLanguage systemLanguage)
	{
		string systemLanguageString = systemLanguage.ToString();
		
		// Matches asset names exactly and case-sensitively against the enum name, so English needs
		// an asset named "English"; on no match it logs and returns null.
		foreach (TextAsset language in _localization.languages)
		{
			if (string.Compare(language.name, systemLanguageString) == 0)
			{
				return language.name;
			}
		}
		
		Log.Error(this, "Failed to find localization file for language {0}", systemLanguage);
		return null;
	}
	
	public SystemLanguage CurrentLanguage
	{
		get
		{
			return GetSystemLanguage(_localization.currentLanguage);
		}

		set
		{
			// Tries the requested language only if supported, else the fallback. If that yields no
			// file it retries the fallback, and if there is still none the active file is left
			// unchanged.
			string languageFileName = string.Empty;
			
			if (_supportedLanguages.Contains(value))
			{
				Log.Warning(this, "Attempting to use language {0} for localizations", value);
				languageFileName = GetLanguageFileName(value);
			}
			else
			{
				Log.Warning(this, "Unable to use language {0} for localizations it is not supported, falling back to {1}", value, _fallbackLanguage);
				languageFileName = GetLanguageFileName(_fallbackLanguage);
			}

			if (string.IsNullOrEmpty(languageFileName))
			{
				languageFileName = GetLanguageFileName(_fallbackLanguage);
			}

			if (!string.IsNullOrEmpty(languageFileName))
			{
				Log.Debug(this, "Selecting localization file {0}", languageFileName);
				_localization.currentLanguage = languageFileName;
			}
			else
			{
				Log.Error(this, "Unable to find localization file for language {0} or fallback language {1}", value, _fallbackLanguage);
			}
		}
	}

	private void SetCurrentThreadLocale(string locale)
	{
		Log.Debug(this, "Using locale of {0}", locale);
		try
		{
			// Passing false ignores user overrides of the culture; a bad locale name is caught and
			// logged, leaving the previous culture in place.
			Thread.CurrentThread.CurrentCulture = new CultureInfo(locale, false);
		}
		catch (System.Exception exception)
		{
			Log.Error(this, "Error setting .net locale to {0}: {1}", locale, exception);
		}
	}

	public SystemLanguage[] GetSupportedLanguages()
	{
		return _supportedLanguages.ToArray();
	}

	public string Get(string key)
	{
		return GetEx(key ?? string.Empty, false).text;
	}
	
	public LocalizedText GetEx(string key, bool addLineFeeds)
	{
		return new LocalizedText(_localization.Get(key ?? string.Empty), addLineFeeds);
	}

	public LocalizedText GetEx(string key, bool addLineFeeds, params object[] args)
	{
		// Arguments are formatted into the template before LocalizedText looks for a scale tag.
		return new LocalizedText(string.Format(_localization.Get(key ?? string.Empty), args), addLineFeeds);
	}

	public string GetWithLineFeeds(string key)
	{
		return GetEx(key ?? string.Empty, true).text;
	}

	public string GetNumber(float number, bool roundToThousands, string keySinglular, string keyPlural, string keyThousands)
	{
		// Always uses the thousands key after dividing, so 2500 is passed as 2.5.
		if (roundToThousands == true)
		{
			number /= 1000;
			return GetEx(keyThousands, false, number).text;
		}

		// Only values strictly between 0 and 2 are singular, e.g. 1 or 1.5; 0, negatives and 2 or
		// more use the plural key.
		if (number > 0 && number < 2)
		{
			return GetEx(keySinglular, false, number).text;
		}

		return GetEx(keyPlural, false, number).text;
	}
	
	/// <summary>
	/// Returns the largest N where an N exists for each localized string
	/// Assume that this is set up to be linear in the form of format{N}
	/// </summary>
	/// <returns>N</returns>
	public int GetMaxNumberOfLocalizedStrings(string formatter)
	{
		// Steps upward by 50 while the upper probe exists, then bisects between min (known
		// present) and max (known absent).
		int min,
			max = 50,
			loopCount = 0;
		
		bool finished = false;
		
		min = 1;
		string temp;
		
		// No entry for suffix 1 means the family is empty.
		if (!TryGetLocalizedStringWithNumericSuffix(formatter, min, out temp))
		{
			return 0;
		}
		
		while (finished == false)
		{
			loopCount++;
			
			bool foundMax = TryGetLocalizedStringWithNumericSuffix(formatter, max, out temp);
			if (foundMax)
			{
				min = max;
				max += 50;
			}
			else
			{
				// Trace with keys 1 to 73: 50 exists, so the range becomes 50..100; 100 and 75 are
				// missing; 62, 68, 71 and 73 exist; 74 is missing, leaving min 73 and max 74.
				int halfWay = min + (max - min) / 2;
				bool foundHalfWay = TryGetLocalizedStringWithNumericSuffix(formatter, halfWay, out temp);
				if (foundHalfWay == true)
				{
					min = halfWay;
				}
				else
				{
					max = halfWay;
				}
			}
			
			// check if we are finished
			if (min == max || min == max - 1)
			{
				finished = true;
			}		
			
			// Gives up after 100 passes and returns 0.
			if (loopCount >= 100)
			{
				Log.Error(this, "Looped through too many times to find {0} count.", formatter);
				min = 0;
				finished = true;
			}
		}
		
		return min;
	}
	
	public bool TryGetLocalizedStringWithNumericSuffix(string formatter, int suffix, out string returnString)
	{
		// Substitutes the suffix into {0}, e.g. "TIP_{0}" with 3 gives "TIP_3".
		string key = string.Format(formatter, suffix);
	
		// it simply returns the input if it fails
		string localized = GetEx(key, true).text;
		// A translation equal to its own key also counts as missing.
		if (key == localized)
		{
			returnString = string.Empty;
			return false;
		}
		
		returnString = localized;				
		return true;
	}
}
