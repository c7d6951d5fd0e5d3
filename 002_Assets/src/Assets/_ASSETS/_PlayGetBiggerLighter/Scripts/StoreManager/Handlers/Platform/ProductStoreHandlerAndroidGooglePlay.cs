/*
 * Connects the game's product store interface to Google Play in-app billing through the GoogleIAB
 * plugin and the static events of GoogleIABManager. Setup, purchase, restore and product load each
 * follow the same steps: store the callbacks in fields, subscribe handlers to the plugin events,
 * start the native call, then wait for a success or failure event. A matching cleanup method
 * unsubscribes the handlers, clears the fields and invokes one stored callback. Because each kind
 * of operation has only one set of fields, only one call of each kind can be pending at a time.
 * Receipt validation posts the purchase to a server from a coroutine on the PurchaseManager
 * singleton, and retries on time-out within one real-time budget.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;

public class ProductStoreHandlerAndroidGooglePlay : IProductStoreHandler
{
	#region Private Fields
	/// <summary>
	/// Set as soon as Setup starts, before billing answers, so a second Setup during a pending one
	/// returns early and its callbacks are never stored or called; only Teardown clears it.
	/// </summary>
	private bool _isSetup;
	private Action _setup_succeededCallback;
	private Action<string> _setup_failedCallback;

	/// <summary>
	/// Handlers for the purchase and consume events read this product's SKU and type, so it must be
	/// set by Purchase before any of those events arrive; it is nulled before the result callback
	/// runs.
	/// </summary>
	private StoreProduct _purchase_StoreProduct;
	private Action<StoreProductPurchaseTransaction> _purchase_PurchaseResultCallback;

	private Action<StoreProductPurchaseTransaction[]> _restorePurchases_transactionsToRestoreLoadedCallback;
	private Action<string> _restorePurchases_transactionsToRestoreNotLoadedCallback;
	/// <summary>
	/// Kept so the inventory result can be matched back to the requested products; cleared in
	/// RestorePurchases_CleanupAndCallback.
	/// </summary>
	private StoreProduct[] _restorePurchases_StoreProductsAvailableToRestore;

	private Action<StoreProduct[]> _loadProducts_storeProductsLoadedCallback;
	private Action<string> _loadProducts_storeProductsNotLoadedCallback;
	#endregion

	public ProductStoreHandlerAndroidGooglePlay()
	{
	}

	#region IProductStoreHandler
	public PurchasingSystem PurchasingSystem { get { return PurchasingSystem.Android_GooglePlay; } }

	public bool ShouldLoadHandler { get { return true; } }

	public void Setup(Action succeededCallback, Action<string> failedCallback)
	{
		// The early return leaves the stored callbacks untouched, so a repeated caller gets no
		// callback at all.
		if (_isSetup) return;
		_isSetup = true;
		if (UnityEngine.Debug.isDebugBuild) GoogleIAB.enableLogging(true);

		_setup_succeededCallback = succeededCallback;
		_setup_failedCallback = failedCallback;

		// The handlers are attached before init, so they are already in place when init reports
		// billing support.
		GoogleIABManager.billingSupportedEvent += Setup_GoogleIABManager_billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += Setup_GoogleIABManager_billingNotSupportedEvent;
		GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
	}

	/// <summary>
	/// Copies each callback to a local and nulls the field before invoking anything, so the fields
	/// are empty before caller code runs. A non-empty error selects the failure callback. Null or
	/// empty selects success.
	/// </summary>
	private void Setup_CleanupAndCallback(string error = null)
	{
		GoogleIABManager.billingSupportedEvent -= Setup_GoogleIABManager_billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= Setup_GoogleIABManager_billingNotSupportedEvent;

		var succeeded = _setup_succeededCallback;
		_setup_succeededCallback = null;
		var failed = _setup_failedCallback;
		_setup_failedCallback = null;

		if (!string.IsNullOrEmpty(error))
			ActionUtils.TryCall(failed, error);
		else
			ActionUtils.TryCall(succeeded);
	}

	private void Setup_GoogleIABManager_billingSupportedEvent()
	{
		// Signature auto-verification is switched on only once billing is confirmed as supported.
		GoogleIAB.setAutoVerifySignatures(true);
		IsAvailable = true;
		Setup_CleanupAndCallback();
	}

	private void Setup_GoogleIABManager_billingNotSupportedEvent(string message)
	{
		IsAvailable = false;
		Log.Error(this, "Google IAB failed to initialize: {0}", message);
		Setup_CleanupAndCallback(message);
	}

	/// <summary>
	/// Clears both flags so that a later Setup runs the full initialization again.
	/// </summary>
	public void Teardown()
	{
		GoogleIAB.unbindService();
		IsAvailable = false;
		_isSetup = false;
	}

	/// <summary>
	/// Becomes true only in the billing-supported handler. It becomes false after a not-supported
	/// event or a Teardown.
	/// </summary>
	public bool IsAvailable { get; private set; }

	public bool CanMakePurchases { get { return true; } }

	public bool CanRestorePurchases { get { return true; } }

	public bool CanValidateReceipts { get { return true; } }

	/// <summary>
	/// The result arrives in one of four handlers, and each of them ends in
	/// Purchase_CleanupAndCallback. For a consumable there are two steps: purchase success triggers
	/// consumeProduct, and the caller's callback fires only after the consume event.
	/// </summary>
	public void Purchase(StoreProduct storeProduct, Action<StoreProductPurchaseTransaction> purchaseResultCallback)
	{
		GoogleIABManager.purchaseSucceededEvent += Purchse_GoogleIABManager_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += Purchase_GoogleIABManager_purchaseFailedEvent;

		GoogleIABManager.consumePurchaseSucceededEvent += Purchse_GoogleIABManager_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += Purchase_GoogleIABManager_consumePurchaseFailedEvent;

		// Only logs the purchase data and signature reported as awaiting verification.
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += (data, signature) =>
		{
			Log.Debug(this, "GoogleIABManager.purchaseCompleteAwaitingVerificationEvent(data: {0}, signature: {1})", data, signature);
		};

		// The fields are set before purchaseProduct so that the handlers can read them even if the
		// plugin reports at once.
		_purchase_StoreProduct = storeProduct;
		_purchase_PurchaseResultCallback = purchaseResultCallback;
		// The SKU is passed as given; unlike LoadProducts, this path does not lowercase it.
		GoogleIAB.purchaseProduct(storeProduct.SKU);
	}

	/// <summary>
	/// Detaches all four purchase and consume handlers and clears the product, then invokes the
	/// result callback through TryCall.
	/// </summary>
	private void Purchase_CleanupAndCallback(StoreProductPurchaseTransaction transaction)
	{
		Log.Debug(this, "Purchase_CleanupAndCallback()");
		GoogleIABManager.purchaseSucceededEvent -= Purchse_GoogleIABManager_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= Purchase_GoogleIABManager_purchaseFailedEvent;

		GoogleIABManager.consumePurchaseSucceededEvent -= Purchse_GoogleIABManager_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= Purchase_GoogleIABManager_consumePurchaseFailedEvent;

		_purchase_StoreProduct = null;
		var purchaseResult = _purchase_PurchaseResultCallback;
		_purchase_PurchaseResultCallback = null;

		ActionUtils.TryCall(purchaseResult, transaction);
	}

	private void Purchse_GoogleIABManager_purchaseSucceededEvent(GooglePurchase googlePurchase)
	{
		Log.Debug(this, "Purchse_GoogleIABManager_purchaseSucceededEvent({0})", googlePurchase);

		// Compared with ==, so the SKU's case must agree with the productId Google returns. A
		// different id yields a Failed transaction with an empty receipt.
		if (googlePurchase.productId == _purchase_StoreProduct.SKU)
		{
			// Example: a consumable in state Purchased goes to consumeProduct and returns without
			// a callback; the consume handler finishes it. A non-consumable, or a consumable in
			// any other state, is delivered at once.
			if (_purchase_StoreProduct.StoreProductType.GetIsConsumable() && googlePurchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
			{
				Log.Debug(this, "Product SKU {0} is consumable and purchase was successful, consuming product now", googlePurchase.productId);
				GoogleIAB.consumeProduct(googlePurchase.productId);
			}
			else
			{
				Purchase_CleanupAndCallback(new StoreProductPurchaseTransactionAndroidGooglePlay(_purchase_StoreProduct, googlePurchase));
			}
		}
		else
		{
			Purchase_CleanupAndCallback(new StoreProductPurchaseTransaction(_purchase_StoreProduct, string.Empty,
			                                                                StoreProductPurchaseTransactionResult.Failed, "Transaction receipt does not match requested product"));
		}
	}

	/// <summary>
	/// The plugin's message becomes the failure reason; responseCode is only logged.
	/// </summary>
	private void Purchase_GoogleIABManager_purchaseFailedEvent(string message, int responseCode)
	{
		Log.Warning(this, "Purchase_GoogleIABManager_purchaseFailedEvent(message: {0}, responseCode: {1})", message, responseCode);
		Purchase_CleanupAndCallback(new StoreProductPurchaseTransaction(_purchase_StoreProduct, string.Empty,
		                                                                StoreProductPurchaseTransactionResult.Failed, message));
	}

	/// <summary>
	/// Second step for consumables. It applies the same exact SKU check before delivering the
	/// Google Play transaction.
	/// </summary>
	private void Purchse_GoogleIABManager_consumePurchaseSucceededEvent(GooglePurchase googlePurchase)
	{
		Log.Debug(this, "Purchse_GoogleIABManager_consumePurchaseSucceededEvent({0})", googlePurchase);

		if (googlePurchase.productId == _purchase_StoreProduct.SKU)
		{
			Purchase_CleanupAndCallback(new StoreProductPurchaseTransactionAndroidGooglePlay(_purchase_StoreProduct, googlePurchase));
		}
		else
		{
			Purchase_CleanupAndCallback(new StoreProductPurchaseTransaction(_purchase_StoreProduct, string.Empty,
			                                                                StoreProductPurchaseTransactionResult.Failed, "Transaction receipt does not match requested product"));
		}
	}

	/// <summary>
	/// Reported as Failed even though the purchase event before it succeeded.
	/// </summary>
	private void Purchase_GoogleIABManager_consumePurchaseFailedEvent(string message)
	{
		Log.Warning(this, "Purchase_GoogleIABManager_consumePurchaseFailedEvent({0})", message);
		Purchase_CleanupAndCallback(new StoreProductPurchaseTransaction(_purchase_StoreProduct, string.Empty,
		                                                                StoreProductPurchaseTransactionResult.Failed, message));
	}

	/// <summary>
	/// Both LoadProducts and RestorePurchases subscribe to the same inventory events, so a result
	/// that arrives while both are pending reaches both handlers.
	/// </summary>
	public void RestorePurchases(StoreProduct[] storeProductsAvailableToRestore, Action<StoreProductPurchaseTransaction[]> transactionsToRestoreLoadedCallback, Action<string> transactionsToRestoreNotLoadedCallback)
	{
		GoogleIABManager.queryInventorySucceededEvent += RestorePurchases_GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += RestorePurchases_GoogleIABManager_queryInventoryFailedEvent;

		_restorePurchases_transactionsToRestoreLoadedCallback = transactionsToRestoreLoadedCallback;
		_restorePurchases_transactionsToRestoreNotLoadedCallback = transactionsToRestoreNotLoadedCallback;
		// Lowercased copies go to Google. The original products are kept for matching, and that
		// matching ignores case.
		var storeProductSKUs = storeProductsAvailableToRestore.Select(item => item.SKU.ToLower()).ToArray();

		_restorePurchases_StoreProductsAvailableToRestore = storeProductsAvailableToRestore;
		GoogleIAB.queryInventory(storeProductSKUs);
	}

	/// <summary>
	/// Transactions take priority over an error; if both are null, no callback runs. The product
	/// list is cleared in every case.
	/// </summary>
	private void RestorePurchases_CleanupAndCallback(StoreProductPurchaseTransaction[] storeProductPurchaseTransactions = null, string error = null)
	{
		Log.Debug(this, "RestorePurchases_CleanupAndCallback()");
		GoogleIABManager.queryInventorySucceededEvent -= RestorePurchases_GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= RestorePurchases_GoogleIABManager_queryInventoryFailedEvent;

		var loadedCallback = _restorePurchases_transactionsToRestoreLoadedCallback;
		_restorePurchases_transactionsToRestoreLoadedCallback = null;
		var notLoadedCallback = _restorePurchases_transactionsToRestoreNotLoadedCallback;
		_restorePurchases_transactionsToRestoreNotLoadedCallback = null;

		_restorePurchases_StoreProductsAvailableToRestore = null;

		if (storeProductPurchaseTransactions != null)
			ActionUtils.TryCall(loadedCallback, storeProductPurchaseTransactions);
		else if (error != null)
			ActionUtils.TryCall(notLoadedCallback, error);
	}

	private void RestorePurchases_GoogleIABManager_queryInventorySucceededEvent(List<GooglePurchase> googlePurchases, List<GoogleSkuInfo> skus)
	{
		Log.Debug(this, "RestorePurchases_GoogleIABManager_queryInventorySucceededEvent(googlePurchases: {0}, skus: {1})", googlePurchases.Count, skus.Count);

		// Only purchases whose product was requested become transactions. The SKU list from the
		// query is not used here.
		var transactions = GooglePurchaseToStoreProductPurchaseTransactionList(googlePurchases, _restorePurchases_StoreProductsAvailableToRestore);

		//handle "restorable" consumable purchases, these should be consumed immediatly
		//because we don't actually give any item/currency rewards on restore purchase.

		foreach (var consumableRestorableItem in transactions.Where(item => item.StoreProduct.StoreProductType.GetIsConsumable()))
		{
			Log.Warning(this, "Found purchase of consumable item {0} to restore, consuming now to prevent a duplicate restore", consumableRestorableItem.StoreProduct.SKU);
			// The consumed items are still included in the array passed to the caller.
			GoogleIAB.consumeProduct(consumableRestorableItem.StoreProduct.SKU);
		}

		RestorePurchases_CleanupAndCallback(transactions.ToArray());
	}

	private void RestorePurchases_GoogleIABManager_queryInventoryFailedEvent(string message)
	{
		Log.Warning(this, "RestorePurchases_GoogleIABManager_queryInventoryFailedEvent({0})", message);
		RestorePurchases_CleanupAndCallback(error: message);
	}

	/// <summary>
	/// The caller's array is lowercased in place, so the caller sees the changed SKUs after this
	/// call.
	/// </summary>
	public void LoadProducts(string[] productSKUs, Action<StoreProduct[]> storeProductsLoadedCallback, Action<string> storeProductsNotLoadedCallback)
	{
		//google play requires lowercased product ids
		for (int i = 0; i < productSKUs.Length; i++) productSKUs[i] = productSKUs[i].ToLower();

		GoogleIABManager.queryInventorySucceededEvent += LoadProducts_GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += LoadProducts_GoogleIABManager_queryInventoryFailedEvent;

		_loadProducts_storeProductsLoadedCallback = storeProductsLoadedCallback;
		_loadProducts_storeProductsNotLoadedCallback = storeProductsNotLoadedCallback;

		GoogleIAB.queryInventory(productSKUs);
	}

	private void LoadProducts_CleanupAndCallback(StoreProduct[] storeProducts = null, string error = null)
	{
		Log.Debug(this, "LoadProducts_CleanupAndCallback()");
		GoogleIABManager.queryInventorySucceededEvent -= LoadProducts_GoogleIABManager_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= LoadProducts_GoogleIABManager_queryInventoryFailedEvent;

		var loadedCallback = _loadProducts_storeProductsLoadedCallback;
		_loadProducts_storeProductsLoadedCallback = null;
		var notLoadedCallback = _loadProducts_storeProductsNotLoadedCallback;
		_loadProducts_storeProductsNotLoadedCallback = null;

		if (storeProducts != null)
			ActionUtils.TryCall(loadedCallback, storeProducts);
		else if (error != null)
			ActionUtils.TryCall(notLoadedCallback, error);
	}

	/// <summary>
	/// Only the SKU details are used here, and the returned purchases are ignored.
	/// </summary>
	private void LoadProducts_GoogleIABManager_queryInventorySucceededEvent(List<GooglePurchase> googlePurchases, List<GoogleSkuInfo> skus)
	{
		Log.Debug(this, "LoadProducts_GoogleIABManager_queryInventorySucceededEvent(googlePurchases: {0}, skus: {1})", googlePurchases.Count, skus.Count);
		var products = GoogleSkuInfoListToStoreProductList(skus);
		LoadProducts_CleanupAndCallback(products.ToArray());
	}

	private void LoadProducts_GoogleIABManager_queryInventoryFailedEvent(string message)
	{
		Log.Warning(this, "LoadProducts_GoogleIABManager_queryInventoryFailedEvent({0})", message);
		LoadProducts_CleanupAndCallback(error: message);
	}

	/// <summary>
	/// Fixed text keys that the store prompts look up for this handler.
	/// </summary>
	public string TextKey_TitleErrorGeneric { get { return "PROMPT_STORE_GPIAB_ERROR_TITLE"; } }

	public string TextKey_MessageErrorGeneric { get { return "PROMPT_STORE_ERROR_MESSAGE"; } }

	public string TextKey_MessageErrorStoreUnavailable { get { return "PROMPT_STORE_UNAVAILABLE_MESSAGE"; } }

	public string TextKey_MessageErrorNetworkUnavailable { get { return "PROMPT_NETWORK_UNAVAILABLE_MESSAGE"; } }

	public string TextKey_MessagePurchasesRestored { get { return "PROMPT_STORE_RESTORE_SUCCESS_MESSAGE"; } }

	public string TextKey_MessagePurchaseSuccesful { get { return "PROMPT_STORE_PURCHASE_SUCCESS_MESSAGE"; } }

	public string TextKey_MessagePurchaseFailed { get { return "PROMPT_STORE_PURCHASE_FAIL_MESSAGE"; } }

	public string TextKey_MessageParentalLockEnabled { get { return "PROMPT_STORE_PARENTAL_LOCKED_MESSAGE"; } }

	#endregion
	#region Helpers
	/// <summary>
	/// Builds one StoreProductAndroidGooglePlay per SKU info and keeps only those whose IsValid is
	/// true; an empty input gives an empty list.
	/// </summary>
	private List<StoreProduct> GoogleSkuInfoListToStoreProductList(List<GoogleSkuInfo> googleSkuInfos)
	{
		var output = new List<StoreProduct>(googleSkuInfos.Count);
		foreach (var productSKU in googleSkuInfos)
		{
			var product = new StoreProductAndroidGooglePlay(productSKU);
			if (product.IsValid) output.Add(product);
		}
		return output;
	}

	/// <summary>
	/// Output order follows storeProductsToRestore. Example: products [A, B] and purchases with ids
	/// [a, a, c] give two transactions for A and none for B, and c is dropped. A product bought
	/// more than once therefore appears more than once.
	/// </summary>
	private List<StoreProductPurchaseTransaction> GooglePurchaseToStoreProductPurchaseTransactionList(List<GooglePurchase> googlePurchases, StoreProduct[] storeProductsToRestore)
	{
		var output = new List<StoreProductPurchaseTransaction>(googlePurchases.Count);
		foreach (var storeProduct in storeProductsToRestore)
		{
			foreach (var googlePurchase in googlePurchases.Where(item => string.Compare(item.productId, storeProduct.SKU, StringComparison.OrdinalIgnoreCase) == 0))
			{
				var transaction = new StoreProductPurchaseTransactionAndroidGooglePlay(storeProduct, googlePurchase);
				output.Add(transaction);
			}
		}
		return output;
	}
	#endregion
	#region Receipt Validation
	/// <summary>
	/// Each attempt runs ValidateReceiptCoroutine and reports to the callback below. Valid, Error
	/// and Invalid finish at once. TimeOut starts another attempt while attempts and time remain.
	/// </summary>
	public void ValidateReceipt(StoreProductPurchaseTransaction transaction, int retryCount, Action<StoreProductPurchaseTransaction> receiptValidationResultCallback)
	{
		// One 20-second real-time budget is shared by all attempts; each attempt receives only the
		// time still left.
		Timer timeOut = Timer.StartNew(20f);

		//make sure we are dealing with the correct StoreProductPurchaseTransactionAndroidGooglePlay class.
		if (!(transaction is StoreProductPurchaseTransactionAndroidGooglePlay))
		{
			Log.Error(this, "CRAP! The StoreProductPurchaseTransaction cannot be cast to a StoreProductPurchaseTransactionAndroidGooglePlay, returning a succesful validation as a fallback");
			transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.ReceiptVerificationFallback, 1);
			receiptValidationResultCallback(transaction);
			return;
		}

		var googleTransaction = (StoreProductPurchaseTransactionAndroidGooglePlay)transaction;

		// Declared as null first so that the lambda can refer to itself when it starts a retry.
		int currentAttempt = 1; Action<StoreProductReceiptValidationResult> serverReceiptValidationResultCallback = null;
		serverReceiptValidationResultCallback = (validationResult) =>
		{
			switch (validationResult)
			{
				case StoreProductReceiptValidationResult.Valid:
					transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.Successful, currentAttempt);
					receiptValidationResultCallback(transaction);

					break;
				// A server error is not treated as a failure; the transaction is marked
				// ReceiptVerificationFallback.
				case StoreProductReceiptValidationResult.Error:
					Log.Warning(this, "The server returned an error validating the receipt, returning a succesful validation as a fallback");
					transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.ReceiptVerificationFallback, currentAttempt);
					receiptValidationResultCallback(transaction);

					break;
				// Example with retryCount 3: the first TimeOut makes currentAttempt 2. If time
				// remains, attempt 2 runs with that remaining time. If no time remains, or
				// currentAttempt exceeds retryCount, the transaction falls back.
				case StoreProductReceiptValidationResult.TimeOut:
					currentAttempt++;

					// Measured after the attempt that timed out, so this is the whole of what the
					// next attempt may use.
					float timeoutRemainingTime = timeOut.GetRemainingTime(TimeType.RealTime);

					if (currentAttempt <= retryCount && timeoutRemainingTime > 0f)
					{
						Log.Debug(this, "Attempting receipt validation request {0} of {1}", currentAttempt, retryCount);
						//start the receipt validation.
						SingletonMonoBehaviour<PurchaseManager>.instance.StartCoroutine(ValidateReceiptCoroutine(googleTransaction, timeoutRemainingTime, serverReceiptValidationResultCallback));
					}
					else if (timeoutRemainingTime <= 0f)
					{
						Log.Warning(this, "Exceeded timeout, returning a succesful validation as a fallback");
						// Both fallback branches report retryCount as the attempt count, not
						// currentAttempt.
						transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.ReceiptVerificationFallback, retryCount);
						receiptValidationResultCallback(transaction);
					}
					else
					{
						Log.Warning(this, "Exceeded retry count, returning a succesful validation as a fallback");
						transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.ReceiptVerificationFallback, retryCount);
						receiptValidationResultCallback(transaction);
					}

					break;
				// Invalid is the only server answer that marks the transaction Failed.
				case StoreProductReceiptValidationResult.Invalid:
					transaction.UpdateResultFromReceiptValidation(StoreProductPurchaseTransactionResult.Failed, currentAttempt);
					receiptValidationResultCallback(transaction);

					break;
			}
		};

		// The first attempt always runs, even if retryCount is below 1.
		Log.Debug(this, "Attempting receipt validation request {0} of {1}", currentAttempt, retryCount);
		//start the receipt validation.
		SingletonMonoBehaviour<PurchaseManager>.instance.StartCoroutine(ValidateReceiptCoroutine(googleTransaction, timeOut.GetRemainingTime(TimeType.RealTime), serverReceiptValidationResultCallback));
	}

	/// <summary>
	/// Posts two form fields to the receipt validator URL. The first is jsonData, built from the
	/// store name and the purchase signature. The second is receiptData, the purchase's original
	/// JSON. It then polls until the request finishes or this attempt's timeOut passes, and reports
	/// one result through resultCallback.
	/// </summary>
	private System.Collections.IEnumerator ValidateReceiptCoroutine(StoreProductPurchaseTransactionAndroidGooglePlay googleTransaction, float timeOut, Action<StoreProductReceiptValidationResult> resultCallback)
	{
		//build the jsonData as expected by the receipt validation system.
		string jsonData = "{\"store\":\"" + PurchasingSystem.Android_GooglePlay.ToString() + "\"," +
			"\"signature\":\"" + googleTransaction.GooglePurchase.signature + "\"}";

		//get the correct url
		string url = SettingsManager.GetSiteUrl(SettingsManager.SiteUrl.receiptvalidator);

		Log.Debug(this, "Sending receipt validation request of [jsonData: {0}, receiptData: {1}], to {2}", jsonData, googleTransaction.GooglePurchase.originalJson, url);

		// Real-time stopwatch used both for the time-out check and for the duration log.
		Stopwatch sw = Stopwatch.StartNew();
		WWWForm formData = new WWWForm();
		formData.AddField("jsonData", jsonData);
		formData.AddField("receiptData", googleTransaction.GooglePurchase.originalJson);

		WWW request = new WWW(url, formData);

		bool timedOut = false;
		// Polls once per fixed update. The exit condition is finished or timed out, so a request
		// that never finishes still ends after timeOut seconds.
		while (!timedOut && !request.isDone)
		{
			if (sw.GetElapsedTime(TimeType.RealTime) >= timeOut)
			{
				Log.Debug(this, "Timed out, disposing request...");
				timedOut = true;
			}
			else
			{
				yield return new WaitForFixedUpdate();
			}
		}

		// Error is only a default; each branch below overwrites it.
		StoreProductReceiptValidationResult result = StoreProductReceiptValidationResult.Error;
		if (timedOut)
		{
			result = StoreProductReceiptValidationResult.TimeOut;
			Log.Debug(this, "Request timed out after {0} seconds", timeOut);
		}
		else if (!string.IsNullOrEmpty(request.error))
		{
			result = StoreProductReceiptValidationResult.Error;
			Log.Warning(this, "Encountered server error: {0}", request.error);
		}
		else
		{
			// With no time-out and no HTTP error, the response text is converted by
			// GetReceiptValidationResultFromServerResponse.
			result = request.text.GetReceiptValidationResultFromServerResponse();
		}

		// The response text is logged only when the request actually completed.
		if (!timedOut)
		{
			Log.Debug(this, "Received receipt validation response {0} from server data {1} which took {2} seconds", result, request.text, sw.GetElapsedTime(TimeType.RealTime));
		}

		//kill it within a try catch, dispose may throw
		try { request.Dispose(); }
		catch { }

		// The request is disposed before the callback runs, so a retry started from the callback
		// begins after this request is gone.
		ActionUtils.TryCall(resultCallback, result);
	}
	#endregion
}
