/*
 * Earn-type store entry that rewards joining the mailing list. Name and description are read once
 * at construction, while cost, currency and purchased state are read live from SettingsManager.
 * TryPurchase starts the join flow, and the joined event asks the display to refresh.
 */
using UnityEngine;

public class StoreItemWrapperJoinMailingList :
    StoreItemWrapper
{
    private IconType _icon;
    private string _name;
    private string _description;

    public StoreItemWrapperJoinMailingList()
    {
        JoinMailingListManager.OnJoinedMailingList += JoinMailingListManager_OnJoinedMailingList;
        _name = LocalizationManager.instance.Get("PROMPT_EMAIL_LIST_JOIN_TITLE");
        _description = JoinMailingListManager.DisplayLabelData.text;
        // A currency reward uses the coin icon with no background. An item reward takes the
        // background and bound for its category and the item's own icon.
        if (SettingsManager.JoinMailingListRewardItem.IsCurrency)
        {
            var currencyType = SettingsManager.JoinMailingListRewardItem.CurrencyType;
            _icon = IconType.Coin;
        }
        else
        {
            var itemTypeCategory = SettingsManager.JoinMailingListRewardItem.ItemType.GetCategory();
            {
                SetIconBackgroundSpriteNameForItemTypeCategory(itemTypeCategory);
                SetIconMaxDimensionsForItemTypeCategory(itemTypeCategory);
            }
            _icon = SettingsManager.JoinMailingListRewardItem.ItemType.GetIcon();
        }
    }

    private void JoinMailingListManager_OnJoinedMailingList(string emailAddress)
    {
        OnRefreshItemDisplay();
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

    /// <summary>
    /// The reward quantity; StoreItemButton shows it as the cost in Earn mode.
    /// </summary>
    public override int Cost
    {
        get { return SettingsManager.JoinMailingListRewardItem.Quantity; }
    }

    public override CurrencyType CurrencyType
    {
        get { return SettingsManager.JoinMailingListRewardItem.CurrencyType; }
    }

    public override bool IsEarnItem
    {
        get { return true; }
    }

    /// <summary>
    /// Becomes true once the address is verified, which switches the button to Unlocked.
    /// </summary>
    public override bool IsPurchased
    {
        get { return SettingsManager.HasVerifiedJoinMailingListAddress; }
    }

    public override IconType Icon
    {
        get
        {
            return _icon;
        }
    }

    public override void TryPurchase()
    {
        JoinMailingListManager.instance.JoinEmailList();
    }
}
