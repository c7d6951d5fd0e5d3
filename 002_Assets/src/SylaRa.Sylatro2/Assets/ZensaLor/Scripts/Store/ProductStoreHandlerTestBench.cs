/*
 * Simulates a product store for loading products, purchasing, restoring and receipt validation,
 * with its behaviour driven by static switches. Every operation logs first, then waits
 * SylatroTest_ProcessDelay seconds through CallDelayed before passing its result to the caller's
 * callback through TryCall. Because the switches are static, all instances share them. Before
 * Setup runs they hold their language defaults, which are all false with no delay. Setup puts them
 * into an all-succeeding state, and test code can flip them afterwards to force failures.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZensaLor;

/// <summary>
/// Handles in-app purchasing and restoring/receipt validation using only the test-bench device without any modifications or workarounds. 
/// This implementation will simulate real availability of a product-store. 
/// Works on all target devices and platforms (even windows store apps).
/// </summary>
public class ProductStoreHandlerTestBench : IProductStoreHandler
{
    // Constructors

	public ProductStoreHandlerTestBench()
	{

	}

    /// <summary>
    /// Backs IsAvailable and is shared by every instance, so changing it affects all handlers at
    /// once.
    /// </summary>
    public static bool SylatroTest_IsAvailable { get; set; }

    /// <summary>
    /// Inverted by CanMakePurchases: setting this to true makes CanMakePurchases report false.
    /// </summary>
    public static bool SylatroTest_ParentalLockEnabled { get; set; }

    public static bool SylatroTest_CanValidateReceipts { get; set; }

    public static bool SylatroTest_CanRestorePurchases { get; set; }

    public static bool SylatroTest_FailOnRestorePurchases { get; set; }

    public static bool SylatroTest_FailOnPurchases { get; set; }

    /// <summary>
    /// Checked before the fallback switch in ValidateReceipt, so it wins when both are true.
    /// </summary>
    public static bool SylatroTest_FailOnReceiptValidation { get; set; }

    /// <summary>
    /// Only takes effect while SylatroTest_FailOnReceiptValidation is false.
    /// </summary>
    public static bool SylatroTest_FallbackOnReceiptValidation { get; set; }

    /// <summary>
    /// The wait in seconds before every callback; Setup sets it to 1.0.
    /// </summary>
    public static float SylatroTest_ProcessDelay { get; set; }

    // IProductStoreHandler Implmentation

    public PurchasingSystem PurchasingSystem { get { return global::PurchasingSystem.TestBench; } }

    public bool ShouldLoadHandler { get { return true; } }

    /// <summary>
    /// Overwrites every switch with the succeeding defaults, discarding values set earlier, so any
    /// test overrides must come after this call. Only succeededCallback is invoked here.
    /// </summary>
    public void Setup(Action succeededCallback, Action<string> failedCallback)
    {
        SylatroTest_IsAvailable = true;
        SylatroTest_ParentalLockEnabled = false;
        SylatroTest_CanRestorePurchases = true;
        SylatroTest_FailOnRestorePurchases = false;
        SylatroTest_CanValidateReceipts = true;
        SylatroTest_FailOnPurchases = false;
        SylatroTest_FailOnReceiptValidation = false;
        SylatroTest_FallbackOnReceiptValidation = false;
        SylatroTest_ProcessDelay = 1.0f;

        Log.Debug(this, "Returning setup success in {0} seconds...", SylatroTest_ProcessDelay);
        // Reads the delay after it has just been assigned, so setup success always arrives after 1
        // second.
        this.CallDelayed(SylatroTest_ProcessDelay, succeededCallback);
    }


    public void Teardown()
    {
    }

    public bool IsAvailable { get { return SylatroTest_IsAvailable; } }

    public bool CanMakePurchases { get { return !SylatroTest_ParentalLockEnabled; } }

    public bool CanRestorePurchases { get { return SylatroTest_CanRestorePurchases; } }

    public bool CanValidateReceipts { get { return SylatroTest_CanValidateReceipts; } }

    public void ValidateReceipt(StoreProductPurchaseTransaction transaction, int retryCount, Action<StoreProductPurchaseTransaction> receiptValidationResultCallback)
    {
        Log.Debug(this, "Validating receipt for product purchase of {0} in {1} seconds...", transaction.StoreProduct.SKU, SylatroTest_ProcessDelay);
        // The lambda reads the switches when it runs, not when it is scheduled, so changes made
        // during the delay still take effect.
        this.CallDelayed(SylatroTest_ProcessDelay, () =>
        {
            // With neither switch set, the transaction keeps the result it already had.
            var result = transaction.Result;
            if (SylatroTest_FailOnReceiptValidation)
            {
                result = StoreProductPurchaseTransactionResult.Failed;
            }
            else if (SylatroTest_FallbackOnReceiptValidation)
            {
                result = StoreProductPurchaseTransactionResult.ReceiptVerificationFallback;
            }

            string resultMessage = SylatroTest_FailOnReceiptValidation ? "Receipt validation says no!" : transaction.Message;

            // A failing validation passes the caller's retryCount through unchanged, and any other
            // outcome reports 1. For example, retryCount 3 stays 3 on failure and becomes 1
            // otherwise.
            retryCount = SylatroTest_FailOnReceiptValidation ? retryCount : 1;

            transaction.UpdateResultFromReceiptValidation(result, retryCount, resultMessage);
            receiptValidationResultCallback.TryCall(transaction);
        });
    }

    public void Purchase(StoreProduct storeProduct, Action<StoreProductPurchaseTransaction> purchaseResultCallback)
    {
        Log.Debug(this, "Purchasing product {0} in {1} seconds...", storeProduct.SKU, SylatroTest_ProcessDelay);
        this.CallDelayed(SylatroTest_ProcessDelay, () =>
        {
            var transactionResult = SylatroTest_FailOnPurchases ? StoreProductPurchaseTransactionResult.Failed : StoreProductPurchaseTransactionResult.Successful;
            string transactionMessage = SylatroTest_FailOnPurchases ? "Computer says no!" : string.Empty;

            // The transaction id is a random integer turned into a string, so it can be negative
            // and is not sequential. The int overload of Random.Range excludes Int32.MaxValue.
            StoreProductPurchaseTransaction transaction = new StoreProductPurchaseTransaction(storeProduct, UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue).ToString(), transactionResult, transactionMessage);
            purchaseResultCallback.TryCall(transaction);
        });
    }

    public void RestorePurchases(StoreProduct[] storeProductsAvailableToRestore, Action<StoreProductPurchaseTransaction[]> transactionsToRestoreLoadedCallback, Action<string> transactionsToRestoreNotLoadedCallback)
    {
        Log.Debug(this, "Restoring purchases in {0} seconds...", SylatroTest_ProcessDelay);
        this.CallDelayed(SylatroTest_ProcessDelay, () =>
        {
            // On forced failure only the not-loaded callback fires, and no transactions are built.
            if (SylatroTest_FailOnRestorePurchases)
            {
                transactionsToRestoreNotLoadedCallback.TryCall("Restore says no!!");
            }
            else
            {
                var restoredTransactions = new List<StoreProductPurchaseTransaction>();

                // Outcomes alternate starting with success, and ids count up from 0 in array
                // order. For example, three products give "0" Successful, "1" Failed and "2"
                // Successful.
                bool failedTransaction = false;
                int transactionId = 0;
                foreach (var storeProduct in storeProductsAvailableToRestore)
                {
                    restoredTransactions.Add(new StoreProductPurchaseTransaction(storeProduct, (transactionId++).ToString(), failedTransaction ? StoreProductPurchaseTransactionResult.Failed : StoreProductPurchaseTransactionResult.Successful, failedTransaction ? "Failed because every second transaction in the test bench is meant to fail :p" : string.Empty));
                    failedTransaction = !failedTransaction;
                }

                // An empty product array still reports through the loaded callback, with an empty
                // array.
                transactionsToRestoreLoadedCallback.TryCall(restoredTransactions.ToArray());
            }
        });
    }

    public void LoadProducts(string[] productSKUs, Action<StoreProduct[]> storeProductsLoadedCallback, Action<string> storeProductsNotLoadedCallback)
    {
        Log.Debug(this, "Loading products in {0} seconds from SKU's {1}...", SylatroTest_ProcessDelay, productSKUs.ToStringEx());
        this.CallDelayed(SylatroTest_ProcessDelay, () =>
        {
            // The list capacity is the SKU count, which is the most products that can be kept.
            List<StoreProduct> storeProducts = new List<StoreProduct>(productSKUs.Length);
            StoreProduct storeProduct = null;
            foreach (var productSKU in productSKUs)
            {
                // Each SKU serves as both constructor arguments. Validity comes from
                // StoreProductTestBench, and an invalid SKU is skipped with a warning instead of
                // failing the whole load.
                storeProduct = new StoreProductTestBench(productSKU, productSKU);
                if (storeProduct.IsValid)
                {
                    Log.Debug(this, "Found valid product SKU {0}", productSKU);
                    storeProducts.Add(storeProduct);
                }
                else
                {
                    Log.Warning(this, "Unable to load invalid product SKU {0}", productSKU);
                }
            }

            // The loaded callback runs even when every SKU was rejected, receiving an empty array.
            // The not-loaded callback is not called by this method.
            storeProductsLoadedCallback.TryCall(storeProducts.ToArray());
        });
    }

    // Translated Messages

    public string TextKey_TitleErrorGeneric { get { return "PROMPT_STORE_ITUNES_ERROR_TITLE"; } }

    /// <summary>
    /// These text keys are fixed strings that do not depend on any switch.
    /// </summary>
    public string TextKey_MessageErrorGeneric { get { return "PROMPT_STORE_ERROR_MESSAGE"; } }

    public string TextKey_MessageErrorStoreUnavailable { get { return "PROMPT_STORE_UNAVAILABLE_MESSAGE"; } }

    public string TextKey_MessageErrorNetworkUnavailable { get { return "PROMPT_NETWORK_UNAVAILABLE_MESSAGE"; } }

    public string TextKey_MessagePurchasesRestored { get { return "PROMPT_STORE_RESTORE_SUCCESS_MESSAGE"; } }

    public string TextKey_MessagePurchaseSuccesful { get { return "PROMPT_STORE_PURCHASE_SUCCESS_MESSAGE"; } }

    public string TextKey_MessagePurchaseFailed { get { return "PROMPT_STORE_PURCHASE_FAIL_MESSAGE"; } }

    public string TextKey_MessageParentalLockEnabled { get { return "PROMPT_STORE_PARENTAL_LOCKED_MESSAGE"; } }
}
