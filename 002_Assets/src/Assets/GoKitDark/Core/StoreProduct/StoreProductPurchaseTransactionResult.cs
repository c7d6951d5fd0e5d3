/// <summary>
/// Purchase outcomes numbered 0 to 3, including a receipt verification fallback.
/// </summary>
public enum StoreProductPurchaseTransactionResult
{
    Successful = 0,
    Cancelled = 1,
    Failed = 2,
    ReceiptVerificationFallback = 3,
}
