/*
 * Parses an advertising JSON string into lookups: which reward item a video advertising point
 * grants, which key each advertising system uses for each advertising point, and an ordered list
 * of interstitial fallback systems. The constructor does all parsing inside one try block and sets
 * IsValid only when every section parses. Any exception is logged together with the key being read
 * and leaves IsValid false. Handlers query the parsed maps through the Try methods, matching by
 * point in one direction and by case-insensitive key in the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class AdvertisingConfiguration
{
    public AdvertisingConfiguration(string configuration)
    {
        IsValid = false;
        // Each lookup assigns the key it is about to read inside the call, so the catch can report
        // which section failed.
        string key = string.Empty;

        try
        {
            Hashtable jsonData = configuration.hashtableFromJson();

            Hashtable videoRewardItemsData = jsonData.GetValueAsHashtable(key = "VideoRewardItems", true);
            _videoRewardItems = ParseVideoRewardItems(videoRewardItemsData);

            Hashtable advertisingPointMapData = jsonData.GetValueAsHashtable(key = "AdvertisingPointMap", true);
            _advertisingPointMap = ParseAdvertisingPointMap(advertisingPointMapData);

            // When an earlier section throws, this property keeps its default of null.
            InterstitialAdvertisingSystemFallbacks = jsonData.GetValueAsEnumArray<AdvertisingSystem>(key = "InterstitialAdvertisingSystemFallbacks", false);

            IsValid = true;
        }
        catch (Exception exception)
        {
            if (key != null)
            {
                Log.Error(this, "Error parsing advertising configuration json on key '{0}':\n{1}", key, exception);
            }
            else
            {
                Log.Error(this, "Error parsing advertising configuration json: {0}", exception);
            }
            // The object is still built on failure, with IsValid false and possibly null maps, so
            // the lookup methods below would throw on a null map; callers must check IsValid
            // first.
            return;
        }

        if (IsValid)
        {
            Log.Debug(this, "Succesfully parsed advertising configuration json");
        }     
    }

    public bool IsValid
    {
        get;
        private set;
    }

    public AdvertisingSystem[] InterstitialAdvertisingSystemFallbacks
    {
        get;
        private set;
    }

    /// <summary>
    /// Builds a new RewardItem from the stored key on each call, or returns null when the point has
    /// no entry; the keys already passed RewardItem.IsValid during parsing.
    /// </summary>
    public RewardItem GetVideoRewardItem(AdvertisingPoint advertisingPoint)
    {
        RewardItem rewardItem = null;
        string rewardItemKey = null;
        if (_videoRewardItems.TryGetValue(advertisingPoint, out rewardItemKey))
        {
            rewardItem = new RewardItem(rewardItemKey);
        }

        return rewardItem;
    }

	/// <summary>
	/// Returns the value stored for the given point; false, with key left null, when the system has
	/// no map or the map has no entry for that point.
	/// </summary>
	public bool TryGetAdvertisingPointKeyForAdvertisingPoint(AdvertisingSystem advertisingSystem, AdvertisingPoint advertisingPoint, out string key)
    {
        key = null;

        Dictionary<AdvertisingPoint, string> advertisingPointMap = null;
        if (!_advertisingPointMap.TryGetValue(advertisingSystem, out advertisingPointMap))
        {
            return false;
        }

        foreach (KeyValuePair<AdvertisingPoint, string> pair in advertisingPointMap)
        {
            if (pair.Key == advertisingPoint)
            {
                key = pair.Value;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reverse lookup: the key is compared case-insensitively with each stored value and the first
    /// match in map order wins. On failure the out value is game_launch, which is also a real
    /// point, so only the return value tells success.
    /// </summary>
    public bool TryGetAdvertisingPointForAdvertisingPointKey(AdvertisingSystem advertisingSystem, string key, out AdvertisingPoint advertisingPoint)
    {
        advertisingPoint = AdvertisingPoint.game_launch;

        Dictionary<AdvertisingPoint, string> advertisingPointMap = null;
        if (!_advertisingPointMap.TryGetValue(advertisingSystem, out advertisingPointMap))
        {
            return false;
        }

        foreach (KeyValuePair<AdvertisingPoint, string> pair in advertisingPointMap)
        {
            if (string.Compare(key, pair.Value, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                advertisingPoint = pair.Key;
                return true;
            }
        } 
        
        return false;
    }

    /// <summary>
    /// Each JSON key must parse, ignoring case, to an AdvertisingSystem, and each value must be a
    /// nested object. An unknown name throws, a bad cast throws, and two names that parse to the
    /// same system throw from Dictionary.Add; the constructor turns any of these into IsValid
    /// false.
    /// </summary>
    private Dictionary<AdvertisingSystem, Dictionary<AdvertisingPoint, string>> ParseAdvertisingPointMap(Hashtable data)
    {
        Dictionary<AdvertisingSystem, Dictionary<AdvertisingPoint, string>> result = new Dictionary<AdvertisingSystem, Dictionary<AdvertisingPoint, string>>(data.Count);

        AdvertisingSystem parsedAdvertisingSystem = AdvertisingSystem.None;
        foreach (DictionaryEntry pair in data)
        {
            if (!EnumUtil.TryParse((string)pair.Key, true, out parsedAdvertisingSystem))
            {
                throw new Exception(string.Format("Invalid advertising system {0}", pair.Key));
            }

            result.Add(parsedAdvertisingSystem, ParseAdvertisingPointMapAdvertisingSystemEntry((Hashtable)pair.Value));
        }

        return result;
    }

    /// <summary>
    /// Same rules one level down: keys parse to AdvertisingPoint ignoring case, and values are cast
    /// to string.
    /// </summary>
    private Dictionary<AdvertisingPoint, string> ParseAdvertisingPointMapAdvertisingSystemEntry(Hashtable data)
    {
        Dictionary<AdvertisingPoint, string> result = new Dictionary<AdvertisingPoint, string>(data.Count);

        AdvertisingPoint parsedAdvertisingPoint = AdvertisingPoint.game_launch;
        foreach (DictionaryEntry pair in data)
        {
            if (!EnumUtil.TryParse((string)pair.Key, true, out parsedAdvertisingPoint))
            {
                throw new Exception(string.Format("Invalid advertising point {0}", pair.Key));
            }

            result.Add(parsedAdvertisingPoint, (string)pair.Value);
        }

        return result;
    }

    /// <summary>
    /// Stores the reward item's Key rather than the raw JSON text; a value that does not produce a
    /// valid RewardItem stops parsing with an exception.
    /// </summary>
    private Dictionary<AdvertisingPoint, string> ParseVideoRewardItems(Hashtable data)
    {
        Dictionary<AdvertisingPoint, string> result = new Dictionary<AdvertisingPoint, string>(data.Count);

        AdvertisingPoint parsedAdvertisingPoint = AdvertisingPoint.game_launch;
        RewardItem rewardItem = null;
        foreach (DictionaryEntry pair in data)
        {
            if (!EnumUtil.TryParse((string)pair.Key, true, out parsedAdvertisingPoint))
            {
                throw new Exception(string.Format("Invalid advertising point {0}", pair.Key));
            }

            rewardItem = new RewardItem((string)pair.Value);

            if (!rewardItem.IsValid)
            {
                throw new Exception(string.Format("Invalid reward item '{0}' for advertising point {1}", pair.Value, pair.Key));
            }

            Log.Debug(this, "Found reward item {0} for video advertising point {1}", rewardItem.Key, parsedAdvertisingPoint);
            result.Add(parsedAdvertisingPoint, rewardItem.Key);
        }

        return result;
    }

    /// <summary>
    /// Null until the constructor has parsed this section.
    /// </summary>
    private Dictionary<AdvertisingPoint, string> _videoRewardItems;
    private Dictionary<AdvertisingSystem, Dictionary<AdvertisingPoint, string>> _advertisingPointMap;
}
