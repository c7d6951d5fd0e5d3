/*
 * Builds a transaction from a Google Play purchase record, using its order id as the transaction
 * id and mapping its purchase state to a result.
 */
using UnityEngine;

public class StoreProductPurchaseTransactionAndroidGooglePlay : StoreProductPurchaseTransaction
{
    public StoreProductPurchaseTransactionAndroidGooglePlay(StoreProduct storeProduct,
        GooglePurchase googlePurchase) : base(storeProduct,
                                              googlePurchase.orderId,
                                              PurchaseStateToTransactionResult(googlePurchase.purchaseState),
                                              string.Empty)
    {
        GooglePurchase = googlePurchase;
    }

    public GooglePurchase GooglePurchase { get; private set; }

    private static StoreProductPurchaseTransactionResult PurchaseStateToTransactionResult(GooglePurchase.GooglePurchaseState purchaseState)
    {
        switch (purchaseState)
        {
            case GooglePurchase.GooglePurchaseState.Purchased:
                return StoreProductPurchaseTransactionResult.Successful;

            // Every state other than Purchased, not just a user cancel, is reported as Cancelled.
            default:
                return StoreProductPurchaseTransactionResult.Cancelled;
        }
    }
}
