/*
 * Picks localized quip strings by type while avoiding an immediate repeat. The static constructor
 * counts the localized strings for each enum value, using a key built from the uppercased enum
 * name with a two-digit suffix (for example, 5 becomes "05"). This requires
 * LocalizationManager.instance to exist the first time the class is touched. Public methods first
 * remap GamePause to Hint for any language other than English.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RandomQuips
{
	private static Dictionary<RandomQuipType, int> _quipCounts = new Dictionary<RandomQuipType, int>(); // Key:RandomQuipType; Value:Count
	private static Dictionary<RandomQuipType, int> _lastQuipNumber = new Dictionary<RandomQuipType, int>(); // Key:RandomQuipType; Value:Number

	static RandomQuips()
	{
		string quipKeyFormatString = null;
		foreach (RandomQuipType quipType in System.Enum.GetValues(typeof(RandomQuipType)))
		{
			quipKeyFormatString = GetQuipKeyFormatString(quipType);
			_quipCounts[quipType] = LocalizationManager.instance.GetMaxNumberOfLocalizedStrings(quipKeyFormatString);
			// -1 never equals a chosen number, so the first pick is unrestricted.
			_lastQuipNumber[quipType] = -1;
		}
	}

	public static int Count(RandomQuipType quipType)
	{
		quipType = FilterQuipType(quipType);
		return _quipCounts[quipType];
	}

	public static string Get(RandomQuipType quipType, int index)
	{
		quipType = FilterQuipType(quipType);
		string quipKeyFormatString = GetQuipKeyFormatString(quipType);
		// Converts the 0-based index back to the 1-based suffix. For example, index 2 becomes
		// suffix 3, which is stored as the last number for repeat avoidance.
		int zeroIndex = index + 1;
		string value = string.Empty;
		bool didFindQuip = LocalizationManager.instance.TryGetLocalizedStringWithNumericSuffix(quipKeyFormatString, zeroIndex, out value);
		if (!didFindQuip) { Log.Error(string.Empty, "Could not find a {0} for formatter:{1}; with number:{2};", quipType, quipKeyFormatString, zeroIndex); value = string.Empty; }
		_lastQuipNumber[quipType] = zeroIndex;
		return value;
	}

	public static string Get(RandomQuipType quipType)
	{
		quipType = FilterQuipType(quipType);
		// The 1-based number is turned into an index here, and Get(quipType, index) adds the 1
		// back.
		int index = ChooseRandomQuipNumber(quipType, _lastQuipNumber[quipType]) - 1;
		return Get(quipType, index);
	}

	public static bool Contains(RandomQuipType quipType)
	{
		quipType = FilterQuipType(quipType);
		return _quipCounts[quipType] > 0;
	}

	private static string GetQuipKeyFormatString(RandomQuipType quipType)
	{
		return "LABEL_RANDOM_" + quipType.ToString().ToUpper() + "_{0:00}";
	}

	private static RandomQuipType FilterQuipType(RandomQuipType quipType)
	{
		if (quipType == RandomQuipType.GamePause && LocalizationManager.instance.CurrentLanguage != SystemLanguage.English)
		{
			quipType = RandomQuipType.Hint;
		}
		return quipType;
	}

	private static int ChooseRandomQuipNumber(RandomQuipType quipType, int lastQuipNumber)
	{
		// With a count of 0 or 1, the count itself is returned. A count of 0 leads to a lookup
		// with suffix 0, which logs an error and returns an empty string.
		if (_quipCounts[quipType] <= 1) { return _quipCounts[quipType]; }
		int chosenQuipNumber = lastQuipNumber;
		while (chosenQuipNumber == lastQuipNumber)
		{
			// Random.Range with integers excludes its upper bound. With a count of 3 and a last
			// number of 2, draws from 1 to 3 repeat until they produce 1 or 3.
			chosenQuipNumber = Random.Range(1, _quipCounts[quipType] + 1);
		}
		return chosenQuipNumber;
	}
}
