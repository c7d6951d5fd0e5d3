/*
 * Wraps one ItemType for the store. Refresh caches level-dependent values from the item's data and
 * the PurchaseManager. The constructor subscribes to PurchaseManager.OnTryPurchase: a successful
 * purchase of this item, or any successful purchase while this item is constrained or
 * constrainable, refreshes the power-up data and this wrapper, then notifies the display.
 * TryPurchase either shows the constraint message or asks to buy the next level.
 */
using System;
using UnityEngine;
using ZensaLor;

public class StoreItemWrapperItemType :
    StoreItemWrapper
{
    private string _name;
    private string _description;
    private IconType _icon;
    private int _cost;
    private CurrencyType _currencyType;
    private int _upgradeLevel;
    private int _upgradeLevels;
    private bool _isPurchased;
    private bool _isConsumable;
    private bool _isUpgradable;
    private Vector2? _iconMaxDimensions;
    private string _iconBackgroundSpriteName;

    public StoreItemWrapperItemType(ItemType itemType)
    {
        ItemType = itemType;
        PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
        Refresh();
    }

    public ItemType ItemType { get; private set; }

    /// <summary>
    /// Example: buying an unrelated item refreshes this row only if this item is constrained or
    /// constrainable, since that purchase may change its constraint.
    /// </summary>
    private void PurchaseManager_OnTryPurchase(object item, bool success)
    {
        if (success && item.Equals(ItemType))
        {
            UpgradableItem.Powerup.Refresh();
            Refresh();
            OnRefreshItemDisplay();
        }
        else if (success)
        {
            if (ItemType.GetIsConstrained() || ItemType.GetIsConstrainable())
            {
                UpgradableItem.Powerup.Refresh();
                Refresh();
                OnRefreshItemDisplay();
            }
        }
    }

    /// <summary>
    /// Name and icon come from the highest owned level, while cost, currency and description come
    /// from the next level to buy. Example with three levels: at level 0, everything comes from
    /// Levels[0]. At level 1, name and icon come from Levels[0] and the price from Levels[1]. At
    /// level 3, name and icon come from Levels[2], the cost is 0 in Coins, and the description is
    /// the localized fully-upgraded text.
    /// </summary>
    public override void Refresh()
    {
        var itemTypeData = ItemType.GetData();
        SetIconBackgroundSpriteNameForItemTypeCategory(itemTypeData.Category);
        SetIconMaxDimensionsForItemTypeCategory(itemTypeData.Category);
        _upgradeLevel = SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(ItemType);
        _upgradeLevels = itemTypeData.Levels.Length;
        var isFullyUpgraded = _upgradeLevel == _upgradeLevels;
        _isPurchased = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType);
        _isConsumable = itemTypeData.IsConsumable;
        _isUpgradable = itemTypeData.IsUpgradable;
        _name = _upgradeLevel == 0 ? itemTypeData.Levels[0].Name : itemTypeData.Levels[_upgradeLevel - 1].Name;
        _icon = _upgradeLevel == 0 ? itemTypeData.Levels[0].Icon : itemTypeData.Levels[_upgradeLevel - 1].Icon;
		_cost = isFullyUpgraded ? 0 : itemTypeData.Levels[_upgradeLevel].Cost;
        _currencyType = isFullyUpgraded ? CurrencyType.Coins : itemTypeData.Levels[_upgradeLevel].CurrencyType;
        _description = isFullyUpgraded ? SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_LABEL_FULLY_UPGRADED") :
            itemTypeData.Levels[_upgradeLevel].Description;
    }

    public override string Name
    {
        get
        {
            return _name;
        }
    }

    public override string Description
    {
        get
        {
            return _description;
        }
    }

    public override int Cost
    {
        get
        {
            return _cost;
        }
    }

    public override CurrencyType CurrencyType
    {
        get
        {
            return _currencyType;
        }
    }

    public override int UpgradeLevel
    {
        get
        {
            return _upgradeLevel;
        }
    }

    public override int UpgradeLevels
    {
        get
        {
            return _upgradeLevels;
        }
    }

    public override bool IsPurchased
    {
        get
        {
            return _isPurchased;
        }
    }

    public override bool IsUpgradable
    {
        get
        {
            return _isUpgradable;
        }
    }

    public override bool IsConsumable
    {
        get
        {
            return _isConsumable;
        }
    }

    /// <summary>
    /// Read live on each access, not cached by Refresh.
    /// </summary>
    public override bool IsLockedByConstraint
    {
        get
        {
            return ItemType.GetIsConstrained();
        }
    }

    public override IconType Icon
    {
        get
        {
            return _icon;
        }
    }

    /// <summary>
    /// Upgradable items request level UpgradeLevel + 1, and nothing happens once every level is
    /// owned. Plain items always request level 1.
    /// </summary>
    public override void TryPurchase()
    {
        if (ItemType.GetIsConstrained())
        {
            MessageBox.Show(ItemType.GetConstraintMessage(), "MENU_STORE_TITLE_UNLOCK_CONSTRAINT");
        }
        else if (IsUpgradable)
        {
            if (UpgradeLevel < UpgradeLevels)
            {
                SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchaseOrPromptForCurrencyPack(ItemType, UpgradeLevel + 1);
            }
        }
        else
        {
            SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchaseOrPromptForCurrencyPack(ItemType, 1);
        }
    }
}
