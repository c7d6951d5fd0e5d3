/*
 * Contract for a store backend named by PurchasingSystem. Setup reports success or failure through
 * callbacks. Capability flags gate purchase, restore and receipt validation. Each store operation,
 * such as loading products, purchasing, restoring or validating, answers through callbacks instead
 * of return values.
 */
using System;

public interface IProductStoreHandler
{
    PurchasingSystem PurchasingSystem { get; }
    bool ShouldLoadHandler { get; }

    void Setup(Action succeededCallback, Action<string> failedCallback);
    void Teardown();

    bool IsAvailable { get; }
    bool CanMakePurchases { get; }
    bool CanRestorePurchases { get; }
    bool CanValidateReceipts { get; }
    /// <summary>
    /// Takes the transaction and a retry count, and passes a transaction back through the callback
    /// as its result.
    /// </summary>
    void ValidateReceipt(StoreProductPurchaseTransaction transaction, int retryCount, Action<StoreProductPurchaseTransaction> receiptValidationResultCallback);
    void Purchase(StoreProduct storeProduct, Action<StoreProductPurchaseTransaction> purchaseResultCallback);
    /// <summary>
    /// Receives the products eligible for restore and answers with either the transactions to
    /// restore or an error string.
    /// </summary>
    void RestorePurchases(StoreProduct[] storeProductsAvailableToRestore, Action<StoreProductPurchaseTransaction[]> transactionsToRestoreLoadedCallback, Action<string> transactionsToRestoreNotLoadedCallback);
    void LoadProducts(string[] productSKUs, Action<StoreProduct[]> storeProductsLoadedCallback, Action<string> storeProductsNotLoadedCallback);

    /// <summary>
    /// Per-store strings for titles and messages about errors, restores, purchase outcomes and
    /// parental lock.
    /// </summary>
    string TextKey_TitleErrorGeneric { get; }
    string TextKey_MessageErrorGeneric { get; }
    string TextKey_MessageErrorStoreUnavailable { get; }
    string TextKey_MessageErrorNetworkUnavailable { get; }
    string TextKey_MessagePurchasesRestored { get; }
    string TextKey_MessagePurchaseSuccesful { get; }
    string TextKey_MessagePurchaseFailed { get; }
    string TextKey_MessageParentalLockEnabled { get; }
}
