/*
 * Game-over button that recommends one store item to buy next, and picks another once the current
 * recommendation has been bought. Refresh calls SelectNextItem, which stores the chosen item and
 * level in fields, and then SetNextItem, which turns them into the header, name, level label, icon
 * and cost text for the base Refresh. Successive selections alternate between matching items
 * against the real currency balance and against a balance inflated by the oversell settings. A
 * click starts a purchase (or currency-pack prompt) for the stored item, and the OnTryPurchase
 * subscription, held only while enabled, reacts to its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ButtonGameOverRecommendedItem : ButtonGameOverBase
{
    /// <summary>
    /// Current recommendation; ItemType.None means nothing is left to recommend, and clicks are
    /// then ignored.
    /// </summary>
    private ItemType _recommendedItem;
    /// <summary>
    /// One-based level that is shown and bought; SetNextItem subtracts one to get the zero-based
    /// index for cost, currency and icon.
    /// </summary>
    private int _recommendedItemLevel;
    /// <summary>
    /// Flipped on every SelectNextItem call, so consecutive picks alternate between the exact and
    /// the inflated balance.
    /// </summary>
    private bool _selectAffordableItem;

	private void OnEnable()
	{
		PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
	}

	private void OnDisable()
	{
		PurchaseManager.OnTryPurchase -= PurchaseManager_OnTryPurchase;
	}

    private void PurchaseManager_OnTryPurchase(object item, bool success)
    {
        Log.Error(this, "PurchaseManager_OnTryPurchase({0}, {1})", item, success);

        // Only a successful purchase of an ItemType can change the recommendation.
        if (!success || !(item is ItemType))
        {
            return;
        }

        var isUpgradable = _recommendedItem.GetIsUpgradable();

        // Re-picks only once the recommended item is owned, at the recommended level if it is
        // upgradable or outright otherwise; buying some other item keeps the current
        // recommendation.
        if (isUpgradable && SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(_recommendedItem, _recommendedItemLevel) ||
            !isUpgradable && SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(_recommendedItem))
        {
            Refresh(animate: true);
        }
    }

    public void Refresh(bool animate)
    {
        SelectNextItem(out _recommendedItem, out _recommendedItemLevel);
        SetNextItem(_recommendedItem, _recommendedItemLevel, animate);
    }

    private void SelectNextItem(out ItemType itemType, out int itemTypeLevel)
    {
        // The first call sets this to true, so the first pick uses the exact balance and the
        // second uses the inflated one.
        _selectAffordableItem = !_selectAffordableItem;

        // With the default 1.2, a balance of 500 coins counts as 600 on inflated turns, so an item
        // costing 580 counts as affordable.
        var oversellCoins = SettingsManager.GetFloat("RECOMMENDED_ITEM_OVERSELL_COINS", 1.2f);
        var oversellGems = SettingsManager.GetFloat("RECOMMENDED_ITEM_OVERSELL_GEMS", 1.2f);

        var currencyBalances = new Dictionary<CurrencyType, int>
        {
            { CurrencyType.Coins, (int)(SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(CurrencyType.Coins) * (_selectAffordableItem ? 1.0f : oversellCoins)) },
            { CurrencyType.Gems, (int)(SingletonMonoBehaviour<PurchaseManager>.instance.GetCurrencyBalance(CurrencyType.Gems) * (_selectAffordableItem ? 1.0f : oversellGems)) },
        };

        // Candidates are non-consumable, unconstrained store items not yet bought or fully
        // upgraded. The weight peaks at 1 when cost equals balance: with a balance of 500, cost
        // 400 gives 0.8, cost 1000 gives 0, and dearer items go negative.
        var upgradableStoreItemTypes = MenuPageScrollStore.GetAvailableStoreItemTypes()
            .Where(i => !i.GetIsConsumable() && !ItemTypeConstraints.GetIsConstrained(i) && !i.GetIsPurchasedOrFullyUpgraded())
            .Select(i => new
            {
                itemType = i,
                itemTypeIndex = Mathf.Max(0, i.GetNextUpgradeLevel() - 1),
            })
            .Select(i => new
            {
                i.itemType,
                i.itemTypeIndex,
                cost = i.itemType.GetCost(i.itemTypeIndex),
                currencyType = i.itemType.GetCurrencyType(i.itemTypeIndex),
                currencyBalance = currencyBalances[i.itemType.GetCurrencyType(i.itemTypeIndex)],
            })
            .Select(i => new
            {
                i.itemType,
                i.itemTypeIndex,
                i.cost,
                i.currencyType,
                weight = 1.0f - Mathf.Abs((float)i.cost - (float)i.currencyBalance) / i.currencyBalance,
            });

        // Deferred query, evaluated again by Count and by the random pick; it compares each cost
        // against the possibly inflated balance.
        var affordableStoreItemTypes = upgradableStoreItemTypes.Where(i => i.cost <= currencyBalances[i.currencyType]);

        // When nothing fits the balance, all candidates are used so that something is still
        // recommended.
        if (affordableStoreItemTypes.Count() == 0)
        {
            affordableStoreItemTypes = upgradableStoreItemTypes;
        }

        // The current recommendation gets weight 0 so that a different item is favoured. If the
        // weighted pick returns null, a uniformly random candidate is taken instead, and that one
        // may be the current item.
        var storeItemType = affordableStoreItemTypes.RandomElementByWeight(i => i.itemType == _recommendedItem ? 0.0f : i.weight) ?? affordableStoreItemTypes.OrderRandomly().FirstOrDefault();

        // No candidate at all yields None at level 1, which SetNextItem shows as the completed
        // state.
        itemType = storeItemType == null ? ItemType.None : storeItemType.itemType;
        itemTypeLevel = storeItemType == null ? 1 : storeItemType.itemTypeIndex + 1;
    }

    private void Button_Click()
    {
        if (_recommendedItem == ItemType.None)
        {
            return;
        }

        SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchaseOrPromptForCurrencyPack(_recommendedItem, _recommendedItemLevel, null);
    }

    private void SetNextItem(ItemType itemType, int itemTypeLevel, bool animate)
    {
        if (itemType != ItemType.None)
        {
            var header = "MENU_GAME_OVER_NEXT_RECOMMENDED_ITEM";
            var footer = itemType.GetName(0);
            var subfooterFooter = itemType.GetIsUpgradable() ? SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("LABEL_REWARD_LEVEL", true, itemTypeLevel).text : string.Empty;
            var icon = itemType.GetIcon(Mathf.Max(0, itemTypeLevel - 1));
            // Builds the localization key from the upper-cased currency name, so Coins gives
            // LABEL_CURRENCY_COINS, and the item's cost is formatted into that text.
            var formattedCostHeader = @"LABEL_CURRENCY_" + itemType.GetCurrencyType(itemTypeLevel - 1).ToString().ToUpper();
            var formattedCostFooter = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_NEXT_UNLOCK_BUTTON") + "\n" + SingletonMonoBehaviour<LocalizationManager>.instance.GetEx(formattedCostHeader, false, itemType.GetCost(itemTypeLevel - 1)).text;

            Refresh(header, null, footer, subfooterFooter, formattedCostFooter, icon, animate);
        }
        else
        {
            // Completed state, shown once every eligible item is bought or fully upgraded.
            Refresh("MENU_GAME_OVER_NEXT_RECOMMENDED_ITEM_COMPLETE", null, "MENU_GAME_OVER_NEXT_UNLOCK_FOOTER_COMPLETE", null, null, IconType.ZombieHeadBloody, animate);
        }
    }
}
