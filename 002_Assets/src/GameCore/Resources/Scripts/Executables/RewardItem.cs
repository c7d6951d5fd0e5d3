/*
 * Parses a reward key such as "Coins5k" or "Ice3" into either a currency amount or an item with a
 * level or quantity, then grants it once through the purchase manager. The constructor resets
 * defaults, and TryConfigureReward strips any trailing number and optional k. It then matches the
 * remaining text, case-insensitively, first against CurrencyType names and then against ItemType
 * names. Validity is fixed at construction. Consume checks it and sets HasBeenConsumed, so a
 * second call does nothing.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

/// <summary>
/// Reward item.
/// 
/// Sample Strings:
/// 
/// Items can be Stalls or Bonus or Ice (upgradable or not, consumable or not)
/// Stall2 Stalls3 Stalls4 Stalls5
/// Bonus Bonus1 Bonus2 Bonus5 Bonus10
/// Ice Ice1 Ice2 Ice3 Ice4 Ice5
/// 
/// Currency will use the LocalizationManager.GetNumber() to fetch the singular, plural or thousands version of their base localization
/// Coins5 Gems10 Coins100
/// </summary>
public class RewardItem
{
    /// <summary>
    /// Group indexes into REWARD_REGEX: group 1 is the digit run, group 2 the optional thousands
    /// suffix.
    /// </summary>
    private const int REGEX_GROUP_INDEX_NUMBER = 1,
                      REGEX_GROUP_INDEX_THOUSANDS = 2;

    /// <summary>
    /// Matches digits plus an optional k at the very end of the key, case-insensitively. "Coins5k"
    /// gives "5" and "k", while "Ice" has no match at all. A trailing k with no digits before it is
    /// not matched, so it stays part of the name.
    /// </summary>
    private static string REWARD_REGEX = @"([0-9]+)(k?)$";

    public RewardItem(string rewardItemKey)
    {
        // Defaults are set before parsing, so a rejected key leaves ItemType None and Quantity 0.
        // Key and Name stay null when parsing fails.
        SetDefaults();
        if (TryConfigureReward(rewardItemKey))
        {
            Key = rewardItemKey;
            IsValid = true;
        }
        else
        {
            IsValid = false;
            Log.Error(this, "Unable to construct reward item type of {0}", rewardItemKey);
        }
    }

    private void SetDefaults()
    {
        ItemType = ItemType.None;
        ItemLevel = 0;
        CurrencyType = CurrencyType.Coins;
        Quantity = 0;
    }

    private bool TryConfigureReward(string rewardItemKey)
    {
        string rewardItemKeyStripped = rewardItemKey;
        string rewardItemNumberString = String.Empty;
        bool possibleItemNumberFound = false;
        string rewardItemStringWithoutThousands = string.Empty;
        bool thousandsMatch = false;
        string rewardItemThousands = string.Empty;
        Match match = Regex.Match(rewardItemKey, REWARD_REGEX, RegexOptions.IgnoreCase);

        if (match.Success)
        {
            // Group 1 needs one or more digits, so this branch is taken on every successful match.
            if (match.Groups[REGEX_GROUP_INDEX_NUMBER].Length > 0)
            {
                possibleItemNumberFound = true;
                rewardItemNumberString = match.Groups[REGEX_GROUP_INDEX_NUMBER].Value;
            }

            if (match.Groups[REGEX_GROUP_INDEX_THOUSANDS].Length > 0)
            {
                thousandsMatch = true;
                rewardItemThousands = match.Groups[REGEX_GROUP_INDEX_THOUSANDS].Value;
            }
        }

        // remove any quantity
        if (thousandsMatch)
        {
            // The suffix is removed first because it sits after the digits, e.g. "Gems10k" becomes
            // "Gems10" and then "Gems".
            rewardItemKeyStripped = rewardItemKeyStripped.Remove(rewardItemKeyStripped.Length - rewardItemThousands.Length);
        }

        if (possibleItemNumberFound)
        {
            rewardItemKeyStripped = rewardItemKeyStripped.Remove(rewardItemKeyStripped.Length - rewardItemNumberString.Length);
        }

        // Currency names are tried before item names, so a name present in both enums resolves to
        // currency.
        if (TryConfigureRewardAsCurrency(rewardItemKey, rewardItemKeyStripped, rewardItemNumberString, thousandsMatch))
        {
            return true;
        }

        // must be an item. see if we can find it
        if (TryConfigureRewardAsItem(rewardItemKey, rewardItemKeyStripped, rewardItemNumberString, thousandsMatch))
        {
            return true;
        }

        return false;
    }

    private bool TryConfigureRewardAsCurrency(string rewardItemKey, string rewardItemKeyStripped, string numberFound,
                                              bool thousandsMatch)
    {
        bool isCurrencyType = false;
        var currencyType = CurrencyType.Coins;
        foreach (CurrencyType possibleCurrencyType in System.Enum.GetValues(typeof(CurrencyType)))
        {
            if (String.Equals(rewardItemKeyStripped, possibleCurrencyType.ToString(),
                              System.StringComparison.OrdinalIgnoreCase))
            {
                isCurrencyType = true;
                currencyType = possibleCurrencyType;
                break;
            }
        }

        if (isCurrencyType)
        {
            if (String.IsNullOrEmpty(numberFound))
            {
                Log.Error(this, "Reward Item ({0}) is invalid. A currency item MUST have a number.", rewardItemKey);
                return false;
            }

            // int.Parse throws if the digit run exceeds int's range, and the exception leaves the
            // constructor. Example: "Coins5k" gives 5 * 1000 = 5000.
            var quantity = int.Parse(numberFound);
            if (thousandsMatch)
            {
                quantity *= 1000;
            }

            // Localization keys are built from the uppercased currency name, e.g. Coins gives
            // COINS_SINGULAR, COINS_PLURAL and COINS_THOUSANDS. GetNumber also receives the
            // thousands flag.
            string localizationKeyPrefix = currencyType.ToString().ToUpper();
            Quantity = quantity;
            // IsCurrency tests for ItemType None, so this assignment is what marks the reward as
            // currency.
            ItemType = ItemType.None;
            CurrencyType = currencyType;
            Name =
                SingletonMonoBehaviour<LocalizationManager>.instance.GetNumber(quantity,
                                                                               thousandsMatch,
                                                                               localizationKeyPrefix + "_SINGULAR",
                                                                               localizationKeyPrefix + "_PLURAL",
                                                                               localizationKeyPrefix + "_THOUSANDS");
            return true;
        }

        return false;
    }

    private bool TryConfigureRewardAsItem(string rewardItemKey, string rewardItemKeyStripped, string numberFound,
                                          bool thousandsMatch)
    {
        bool isItemType = false;
        var itemType = ItemType.None;
        foreach (ItemType possibleItemType in System.Enum.GetValues(typeof(ItemType)))
        {
            if (String.Equals(rewardItemKeyStripped, possibleItemType.ToString(), System.StringComparison.OrdinalIgnoreCase))
            {
                isItemType = true;
                itemType = possibleItemType;
                break;
            }
        }

        if (isItemType)
        {
            int numberFoundInt = 0;
            // A missing number leaves 0. For consumables that fails the count check below, and for
            // upgradables it becomes level 1.
            if (!String.IsNullOrEmpty(numberFound))
            {
                numberFoundInt = int.Parse(numberFound);
                if (thousandsMatch)
                {
                    numberFoundInt *= 1000;
                }
            }

            // Consumable types need a count above zero, so a key with no digits, or with 0, is
            // rejected here.
            if (itemType.GetIsConsumable() && numberFoundInt == 0)
            {
                Log.Error(this, "Reward Item ({0}) is invalid. A consumable item MUST have a number.", rewardItemKey);
                return false;
            }

            // A number is only meaningful as a count or a level, so item types that are neither
            // must be written without digits.
            if (numberFoundInt > 0 && !itemType.GetIsConsumable() && !itemType.GetIsUpgradable())
            {
                Log.Error(this, "Reward Item ({0}) is invalid. A item with a number MUST be consumable or upgradable.",
                          rewardItemKey);
                return false;
            }

            if (itemType.GetIsConsumable())
            {
                Quantity = numberFoundInt;
                ItemLevel = 0;
                ItemType = itemType;
                Name = ItemType.GetName();
            }
            else if (itemType.GetIsUpgradable())
            {
                Quantity = 0;
                // With no digits an upgradable defaults to level 1: a bare type name gives level
                // 1, and the same name followed by 3 gives level 3.
                ItemLevel = numberFoundInt == 0 ? 1 : numberFoundInt;
                ItemType = itemType;
                Name = ItemType.GetName();
            }
            else
            {
                Quantity = 0;
                ItemLevel = 0;
                ItemType = itemType;
                Name = ItemType.GetName();
            }
            return true;
        }

        return false;
    }

    public void Consume()
    {
        // Invalid rewards never grant anything, and any call after the first returns at once.
        if (!IsValid || HasBeenConsumed)
        {
            return;
        }

        Log.Debug(this, "Consuming {0}", ToString());

        if (IsCurrency)
        {
            // Currency always adds its Quantity, with no ownership check, tagged as earned.
            SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance(CurrencyType,
                                                                                      Quantity,
                                                                                      CurrencyBalanceChangeReason.CurrencyEarned);
        }
        else if (!PlayerOwnsItem && ItemType != ItemType.None)
        {
            // Consumables grant Quantity, upgradables grant ItemLevel, and other types grant the
            // bare type. An item the player already owns skips all three but is still marked
            // consumed below.
            if (ItemType.GetIsConsumable())
            {
                SingletonMonoBehaviour<PurchaseManager>.instance.AwardBonusItemConsumable(ItemType, Quantity);
            }
            else if (ItemType.GetIsUpgradable())
            {
                SingletonMonoBehaviour<PurchaseManager>.instance.AwardBonusItemUpgradable(ItemType, ItemLevel);
            }
            else
            {
                SingletonMonoBehaviour<PurchaseManager>.instance.AwardBonusItem(ItemType);
            }
        }
        HasBeenConsumed = true;
    }

    public bool IsCurrency
    {
        // Currency is encoded as the absence of an item type rather than by a separate flag;
        // CurrencyType holds the actual currency.
        get { return ItemType == ItemType.None; }
    }

    public bool IsValid { get; private set; }
    public bool HasBeenConsumed { get; private set; }

    public bool PlayerOwnsItem
    {
        get
        {
            // Currency is never owned. Upgradables are checked at ItemLevel, and other items by
            // type alone.
            if (IsCurrency)
            {
                return false;
            }

            if (ItemType.GetIsUpgradable())
            {
                return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType, ItemLevel);
            }

            return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType);
        }
    }

    public string Key { get; private set; }
    public string Name { get; private set; }
    public int Quantity { get; private set; }
    public int ItemLevel { get; private set; }
    public ItemType ItemType { get; private set; }
    public CurrencyType CurrencyType { get; private set; }

    public override string ToString()
    {
        if (!IsValid)
        {
            return "RewardItem(Invalid)";
        }

        if (IsCurrency)
        {
            // Formats mirror the key syntax with thousands expanded, e.g. RewardItem(Coins5000)
            // for "Coins5k", or RewardItem(Ice Level 3).
            return string.Format("RewardItem({0}{1})", CurrencyType, Quantity);
        }

        if (ItemType.GetIsConsumable())
        {
            return string.Format("RewardItem({0}{1})", ItemType, Quantity);
        }

        if (ItemType.GetIsUpgradable())
        {
            return string.Format("RewardItem({0} Level {1})", ItemType, ItemLevel);
        }

        return string.Format("RewardItem({0})", ItemType);
    }
}
