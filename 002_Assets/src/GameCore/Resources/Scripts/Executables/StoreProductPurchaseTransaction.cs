/*
 * Records one purchase attempt: product, transaction id, result and message. It also holds receipt
 * validation state, which UpdateResultFromReceiptValidation overwrites once validation finishes.
 */
using UnityEngine;

public class StoreProductPurchaseTransaction
{
    /// <summary>
    /// Message defaults to empty, and a new transaction always starts unvalidated.
    /// </summary>
    public StoreProductPurchaseTransaction(StoreProduct storeProduct,
                                           string id,
                                           StoreProductPurchaseTransactionResult result,
                                           string message = "")
    {
        this.StoreProduct = storeProduct;
        Id = id;
        Result = result;
        Message = message;

        HasReceiptBeenValidated = false;
        // -1 marks that no validation attempt has been recorded yet.
        ReceiptValidationTryCount = -1;
    }

    public StoreProduct StoreProduct { get; private set; }
    public string Id { get; private set; }
    public string Message { get; private set; }
    public StoreProductPurchaseTransactionResult Result { get; private set; }
    public bool HasReceiptBeenValidated { get; private set; }
    public int ReceiptValidationTryCount { get; private set; }

    /// <summary>
    /// Replaces the purchase-time result and message with the validation outcome. If called
    /// repeatedly, only the last call's values remain.
    /// </summary>
    public void UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult result,
                                                  int tryCount,
                                                  string message = "")
    {
        Message = message;
        Result = result;
        HasReceiptBeenValidated = true;
        ReceiptValidationTryCount = tryCount;
    }

    public override string ToString()
    {
        return string.Format("[StoreProductPurchaseTransaction: StoreProduct={0}, Id={1}, Message={2}, Result={3}, HasReceiptBeenValidated={4}, ReceiptValidationTryCount={5}]", StoreProduct, Id, Message, Result, HasReceiptBeenValidated, ReceiptValidationTryCount);
    }
}
