/*
 * A repeatable store entry that rewards the player for watching a video at the main_menu
 * advertising point. The constructor looks up the reward for that point, falls back to a reward
 * built from the name "Coins200" if none is found, and puts the reward's name into the
 * description. Currency rewards show the TV icon, while item rewards take the background, size and
 * icon of their item category. TryPurchase only starts the video; the reward is not granted here.
 */
using UnityEngine;

public class StoreItemWrapperWatchVideo : StoreItemWrapper {
    private AdvertisingPoint _videoAdvertisingPoint = AdvertisingPoint.main_menu;
    private RewardItem _rewardItem;
    private IconType _icon;
    private string _name;
    private string _description;

    public StoreItemWrapperWatchVideo() {
        _rewardItem = AdvertisingManager.GetVideoRewardItem(_videoAdvertisingPoint);
        // Without this fallback, Cost, CurrencyType and the description would all dereference
        // null.
        if (_rewardItem == null) {
            Log.Warning(this, "Unable to get video view reward item, falling back to Coins200");
            _rewardItem = new RewardItem("Coins200");
        }

        _name = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_WATCH_VIDEO_NAME");
        _description = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("MENU_STORE_WATCH_VIDEO_DESC", false, _rewardItem.Name).text;

        if (_rewardItem.IsCurrency) {
            _icon = IconType.TV;
        } else {
            ItemTypeCategory category = _rewardItem.ItemType.GetCategory();
            SetIconBackgroundSpriteNameForItemTypeCategory(category);
            SetIconMaxDimensionsForItemTypeCategory(category);
            _icon = _rewardItem.ItemType.GetIcon();
        }
    }

    public override string Name {
        get {
            return _name;
        }
    }

    public override string Description {
        get {
            return _description;
        }
    }

    public override int Cost {
        get {
            return _rewardItem.Quantity;
        }
    }

    public override CurrencyType CurrencyType {
        get {
            return _rewardItem.CurrencyType;
        }
    }

    public override bool IsEarnItem {
        get {
            return true;
        }
    }

    /// <summary>
    /// Never purchased, so the entry can always be chosen again.
    /// </summary>
    public override bool IsPurchased {
        get {
            return false;
        }
    }

    public override IconType Icon {
        get {
            return _icon;
        }
    }

    public override void TryPurchase() {
        // Checked first, so the player sees a try-again prompt instead of a video request that
        // cannot play.
        if (!AdvertisingManager.IsVideoAvailable(_videoAdvertisingPoint)) {
            MessageBox.Show("PROMPT_TRY_AGAIN_LATER", "PROMPT_VIDEO_COINS_NOT_AVAILABLE_TITLE");
            return;
        }
        AdvertisingManager.ShowVideo(_videoAdvertisingPoint, null);
    }
}
