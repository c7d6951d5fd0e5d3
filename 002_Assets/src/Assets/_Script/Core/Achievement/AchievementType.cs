/*
 * Attaches achievement metadata to enum fields through an attribute and reads it back with
 * extension methods on AchievementType. Each getter finds the enum field named after the value and
 * reads its attribute by reflection on every call. When the field has no attribute, the getter
 * falls back to a default. A reverse lookup maps a Google Play Games Services identifier back to
 * its enum value.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class AchievementTypeAttribute : Attribute
{
    private string _name;
    private string _nameKey;

    public AchievementTypeAttribute(string nameKey, int rewardValue = 0, CurrencyType rewardCurrencyType = CurrencyType.Coins, ItemType levelType = ItemType.None, bool isSecret = false)
    {
        _nameKey = nameKey;
        RewardValue = rewardValue;
        RewardCurrencyType = rewardCurrencyType;
        // A type whose category is not Level is stored as None, so GetLevelType returns only Level
        // types or None.
        LevelType = (levelType.GetCategory() == ItemTypeCategory.Level) ? levelType : ItemType.None;
        IsSecret = isSecret;
    }

    public int RewardValue { get; private set; }
    public CurrencyType RewardCurrencyType { get; private set; }
    public bool IsSecret { get; private set; }
    public ItemType LevelType { get; private set; }

    public string GetName()
    {
        // Initialize the name value lazily from the localization dictionary
        if (_name == null)
        {
            // A null result is not kept, so the lookup is retried on the next call. A non-null
            // result is kept from then on.
            _name = LocalizationManager.instance.Get(_nameKey);
        }
        return _name;
    }
}

public static class AchievementTypeExtensions
{
    public static string GetName(this AchievementType val)
    {
        // GetField by name needs a named member; for a value with no member name the field is null
        // and this line throws. Without the attribute, the enum's own name is returned.
        AchievementTypeAttribute[] attributes = (AchievementTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AchievementTypeAttribute), false);
        return attributes.Length > 0 ? attributes[0].GetName() : val.ToString();
    }

    public static int GetRewardValue(this AchievementType val)
    {
        AchievementTypeAttribute[] attributes = (AchievementTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AchievementTypeAttribute), false);
        return attributes.Length > 0 ? attributes[0].RewardValue : 0;
    }

    public static CurrencyType GetRewardCurrencyType(this AchievementType val)
    {
        AchievementTypeAttribute[] attributes = (AchievementTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AchievementTypeAttribute), false);
        return attributes.Length > 0 ? attributes[0].RewardCurrencyType : CurrencyType.Coins;
    }

    public static bool GetIsSecret(this AchievementType val)
    {
        AchievementTypeAttribute[] attributes = (AchievementTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AchievementTypeAttribute), false);
        return attributes.Length > 0 ? attributes[0].IsSecret : false;
    }

    public static ItemType GetLevelType(this AchievementType val)
    {
        AchievementTypeAttribute[] attributes = (AchievementTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(AchievementTypeAttribute), false);
        return attributes.Length > 0 ? attributes[0].LevelType : ItemType.None;
    }

    public static string GetGoglePlayGameServicesIdenfitier(this AchievementType val)
    {
        GooglePlayGameServicesIdentifierAttribute[] attributes = (GooglePlayGameServicesIdentifierAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(GooglePlayGameServicesIdentifierAttribute), false);
        return attributes.Length > 0 ? attributes[0].Identifier : string.Empty;
    }

    public static bool TryGetAchievementTypeByGooglePlayGameServicesId(string googlePlayGameServicesId, out AchievementType achievementType)
    {
        achievementType = AchievementType.None;
        // Scans every member and stops at the first match. No match, or a match on None, returns
        // false.
        foreach (AchievementType candidate in Enum.GetValues(typeof(AchievementType)))
        {
            if (candidate.GetGoglePlayGameServicesIdenfitier() == googlePlayGameServicesId)
            {
                achievementType = candidate;
                break;
            }
        }
        return achievementType != AchievementType.None;
    }
}
