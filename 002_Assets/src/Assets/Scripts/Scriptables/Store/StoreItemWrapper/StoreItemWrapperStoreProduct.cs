/*
 * Wraps a PurchaseManager product as a store entry. The name and description come from the
 * product, and the purchased state is asked of PurchaseManager on every read. The entry refreshes
 * its display only when a purchase attempt succeeds for this same product. Cost is reported as 0
 * coins because the sale goes through PurchaseManager, not an in-game currency.
 */
using UnityEngine;

public class StoreItemWrapperStoreProduct : StoreItemWrapper {
    private IconType _configuredIconType;

    public StoreItemWrapperStoreProduct(StoreProduct storeProduct, IconType configuredIconType) {
        StoreProduct = storeProduct;
        _configuredIconType = configuredIconType;
        PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
    }

    public StoreProduct StoreProduct {
        get;
        private set;
    }

    private void PurchaseManager_OnTryPurchase(object item, bool success) {
        // Matched with Equals against this product, so successful purchases of other products are
        // ignored.
        if (success && item.Equals(StoreProduct)) {
            OnRefreshItemDisplay();
        }
    }

    public override string Name {
        get {
            return StoreProduct.Title;
        }
    }

    public override string Description {
        get {
            return StoreProduct.Description;
        }
    }

    public override int Cost {
        get {
            return 0;
        }
    }

    public override CurrencyType CurrencyType {
        get {
            return CurrencyType.Coins;
        }
    }

    public override bool IsPurchased {
        get {
            return PurchaseManager.instance.GetIsPurchased(StoreProduct);
        }
    }

    public override bool IsConsumable {
        get {
            return StoreProduct.StoreProductType.GetIsConsumable();
        }
    }

    public override IconType Icon {
        get {
            switch (StoreProduct.StoreProductType) {
                case StoreProductType.CoinDoubler:
                    return IconType.CoinDoubler;
                default:
                    // Example: a product with IconType.None configured shows the PowerUp icon;
                    // with any other icon configured, it shows that icon.
                    return (_configuredIconType != IconType.None) ? _configuredIconType : IconType.PowerUp;
            }
        }
    }

    public override void TryPurchase() {
        PurchaseManager.instance.TryPurchase(StoreProduct, null);
    }
}
