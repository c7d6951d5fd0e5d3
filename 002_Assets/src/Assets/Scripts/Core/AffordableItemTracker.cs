/*
 * Tracks which non-consumable items have just become affordable by comparing each item's next
 * price against the currency balance seen on the previous check. The constructor snapshots
 * balances and upgrade levels from the PurchaseManager singleton. Each call to
 * CheckForNewlyAffordableItems refreshes the balances, filters and sorts the items through
 * GetNewlyAffordableItems, then moves the current balances into the last-check snapshot. An item
 * is reported once, either when its price moves from above the old balance to within the new one
 * or when its next upgrade level changes. The result stays readable through NewlyAffordableItems
 * until the next check.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AffordableItemTracker {
    private List<ItemType> _newlyAffordableItems;

    private List<ItemType> _availableItems;

    private Dictionary<CurrencyType, int> _currencyBalanceCurrent;
    private Dictionary<CurrencyType, int> _currencyBalanceLastCheck;
    /// <summary>
    /// Next upgrade level recorded for each upgradable item at the last check; only upgradable
    /// items get keys, so only they can be reported for a level change.
    /// </summary>
    private Dictionary<ItemType, int> _upgradeLevelLastCheck;

    public AffordableItemTracker(List<ItemType> availableItems, bool includeCurrentlyAffordableItemsOnFirstCheck = true) {
        // get all values from the enum so we don't have to check whether each type exists when setting _currencyBalanceCurrent and _currencyBalanceLastCheck
        CurrencyType[] currencyTypes = (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType));

        // remove consumable ItemTypes since ItemTypes are being used to test whether a type has been purchased. also build upgradeLevels dictionary with the next upgrade level for items that can be upgraded
        _upgradeLevelLastCheck = new Dictionary<ItemType, int>();
        // Copied so that removing consumables below leaves the caller's list untouched.
        availableItems = new List<ItemType>(availableItems);
        foreach (ItemType itemType in availableItems.ToArray()) {
            var itemTypeData = itemType.GetData();
            if (itemTypeData.IsConsumable) {
                availableItems.Remove(itemType);
            } else if (itemTypeData.IsUpgradable) {
                // Clamped to the level count the same way GetNextItemTypeUpgradeLevel clamps, so
                // the first check sees no level change unless a purchase happens in between.
                _upgradeLevelLastCheck[itemType] = Mathf.Min(itemTypeData.Levels.Length, SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(itemType) + 1);
            }
        }

        _currencyBalanceCurrent = new Dictionary<CurrencyType, int>(currencyTypes.Length);
        _currencyBalanceLastCheck = new Dictionary<CurrencyType, int>(currencyTypes.Length);
        foreach (CurrencyType currencyType in currencyTypes) {
            var currencyBalance = SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(currencyType);
            _currencyBalanceCurrent[currencyType] = currencyBalance;

            if (includeCurrentlyAffordableItemsOnFirstCheck) {
                // A last-check balance of 1 makes every item costing more than 1 pass the
                // price-crossed test on the first check, so items that are already affordable get
                // reported; using the real balance reports only what becomes affordable later.
                _currencyBalanceLastCheck[currencyType] = 1;
            } else {
                _currencyBalanceLastCheck[currencyType] = currencyBalance;
            }
        }

        _newlyAffordableItems = new List<ItemType>(0);
        _availableItems = availableItems;
    }

    public bool CheckForNewlyAffordableItems() {
        foreach (CurrencyType currencyType in _currencyBalanceCurrent.Keys.ToArray()) {
            _currencyBalanceCurrent[currencyType] = SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(currencyType);
        }

        // Must run before the snapshot below, because the filter compares prices against the
        // previous balances.
        _newlyAffordableItems = GetNewlyAffordableItems();

        foreach (CurrencyType currencyType in _currencyBalanceCurrent.Keys) {
            _currencyBalanceLastCheck[currencyType] = _currencyBalanceCurrent[currencyType];
        }

        return _newlyAffordableItems.Count > 0;
    }

    private List<ItemType> GetNewlyAffordableItems() {
        var itemTypeDatas = _availableItems.Select(item => item).ToDictionary(k => k, v => v.GetData());

        var itemTypeUpgradeLevels = _availableItems.Select(item => new { type = item, upgradeLevelData = GetNextItemTypeUpgradeLevel(item, itemTypeDatas) });

        int lastUpgradeLevel = 0;
        var newlyAffordableItems = itemTypeUpgradeLevels
            .Where(item => {
                // Example: last balance 40, current balance 60 and next cost 50 passes, since 50 >
                // 40 and 50 <= 60; on the following check with the balance still 60 it fails,
                // unless the next upgrade level has changed meanwhile.
                return
                    (_upgradeLevelLastCheck.TryGetValue(item.type, out lastUpgradeLevel) && lastUpgradeLevel != item.upgradeLevelData.Value || item.upgradeLevelData.Key.Cost > _currencyBalanceLastCheck[item.upgradeLevelData.Key.CurrencyType]) && // has price decreased since last check, or has player leveled up
                    item.upgradeLevelData.Key.Cost <= _currencyBalanceCurrent[item.upgradeLevelData.Key.CurrencyType] && // is it affordable
                    !item.type.GetIsConstrained() && // not constrained by other items
                    !IsItemTypePurchased(item.type, item.upgradeLevelData.Value); // not partially purchased
            }).OrderByDescending(item => item.upgradeLevelData.Key.CurrencyType).ThenByDescending(item => item.upgradeLevelData.Key.Cost).Select(item => item.type).ToList();

        // Levels are recorded only after filtering, so a level change is reported just on the
        // check that first sees it; the deferred query runs again here and reads PurchaseManager
        // again.
        foreach (var item in itemTypeUpgradeLevels) {
            if (_upgradeLevelLastCheck.ContainsKey(item.type)) {
                _upgradeLevelLastCheck[item.type] = item.upgradeLevelData.Value;
            }
        }

        return newlyAffordableItems;
    }

    private bool IsItemTypePurchased(ItemType itemType, int upgradeLevel) {
        // -1 is the marker that GetNextItemTypeUpgradeLevel returns for items that cannot be
        // upgraded.
        if (upgradeLevel == -1) {
            return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(itemType);
        } else {
            return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(itemType, upgradeLevel);
        }
    }

    /// <summary>
    /// Returns the next level to buy and its 1-based number. Example with 3 levels: purchased level
    /// 1 gives Levels[1] and 2; purchased level 3 clamps to Levels[2] and 3; a non-upgradable item
    /// gives Levels[0] and -1.
    /// </summary>
    private KeyValuePair<ItemTypeData.Level, int> GetNextItemTypeUpgradeLevel(ItemType itemType, Dictionary<ItemType, ItemTypeData> itemTypeDatas) {
        var itemTypeData = itemTypeDatas[itemType];
        if (itemTypeData.IsUpgradable) {
            int upgradeLevel = SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(itemType);
            int countUpgradeLevels = itemTypeData.Levels.Length;
            if (upgradeLevel + 1 <= countUpgradeLevels) {
                return new KeyValuePair<ItemTypeData.Level, int>(itemTypeData.Levels[upgradeLevel], upgradeLevel + 1);
            } else {
                return new KeyValuePair<ItemTypeData.Level, int>(itemTypeData.Levels[countUpgradeLevels - 1], countUpgradeLevels);
            }
        } else {
            return new KeyValuePair<ItemTypeData.Level, int>(itemTypeData.Levels[0], -1);
        }
    }

    public List<ItemType> NewlyAffordableItems { get { return _newlyAffordableItems; } }
}
