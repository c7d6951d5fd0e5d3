/*
 * Handles the game's purchasing: it loads store products through a platform product store handler,
 * buys real-money products, restores earlier purchases, and spends or awards in-game currency for
 * items. Ownership, consumable stock, upgrade levels and currency balances are all stored as
 * integers in SettingsManager, under keys built from the item or the SKU. Store work is
 * asynchronous: LoadProducts, TryPurchase(StoreProduct) and RestorePurchases set IsProcessing
 * through ShowActivityDialog and keep one pending callback in a field, and the handler's result
 * handlers call HideActivityDialog and fire that callback. Loaded products are cached with a
 * timestamp, so loads within SettingsManager.ProductCacheListLifespan reuse them, and a load that
 * finds no configured SKUs first waits for a settings update. Static events report purchase
 * attempts, currency changes and product loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZensaLor;

public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>, ISylatroManager
{

	/// <summary>
	/// Number of tries passed to the handler's ValidateReceipt; during a restore, a validation that
	/// needs exactly this many tries ends validation for the remaining transactions.
	/// </summary>
	private const int RECEIPT_VALIDATION_RETRY_MAX = 3;

	/// <summary>
	/// Key for owned non-consumable store products, filled with the SKU; for example a SKU pack_a
	/// gives IS_PURCHASED_IAP_pack_a.
	/// </summary>
	private const string SETTING_KEY_IS_IAP_PURCHASED = "IS_PURCHASED_IAP_{0}";
	/// <summary>
	/// Keys for item ownership, filled with the item's category and the item; the TEMP variant is
	/// read as a fallback in GetIsPurchased and GetPurchasedUpgradeLevel.
	/// </summary>
	private const string SETTING_KEY_IS_ITEM_PURCHASED = "IS_PURCHASED_ITEM_{0}_{1}";
	private const string SETTING_KEY_IS_ITEM_PURCHASED_TEMP = "IS_PURCHASED_TEMP_{0}_{1}";

	/// <summary>
	/// Every generated settings key is cut to this many characters by TruncateString.
	/// </summary>
	private const int PREFERENCE_KEY_MAX_LENGTH_IOS = 64;
	/// <summary>
	/// Returned as cost by TryPurchaseUpgradable for a level beyond the item's range;
	/// TryPurchaseOrPromptForCurrencyPack checks for -1 to skip the currency prompt.
	/// </summary>
	private const int INVALID_UPGRADE_LEVEL = -1;

	void ISylatroManager.SetupPreInstantiation()
	{
		//Nothing to do here
	}

	bool ISylatroManager.CanBeInstantiated
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Callbacks of the single pending product load; a newer load overwrites them, and they are
	/// cleared before they are invoked.
	/// </summary>
	private Action<StoreProduct[]> _storeProductsLoadedCallback;
	private Action _storeProductsNotLoadedCallback;

	/// <summary>
	/// Loaded products keyed by SKU, reordered to follow the configured SKU list; also the source
	/// of the currency packs offered when a player is short of currency.
	/// </summary>
	private Dictionary<string, StoreProduct> _cachedStoreProductsProducts = new Dictionary<string, StoreProduct>();
	/// <summary>
	/// Time of the last usable product load; float.MinValue marks the cache as expired, because
	/// realtimeSinceStartup minus it exceeds any lifespan.
	/// </summary>
	private float _cachedStoreProductsTimeStamp = float.MinValue;

	//Events
	public static Action<object, bool> OnTryPurchase;
	public static Action<CurrencyType, int, int, CurrencyBalanceChangeReason> OnCurrencyBalanceChanged; //CurrencyType, currentValue, delta (posive value only), CurrencyBalanceChangeReason
	public static Action<StoreProduct[]> OnStoreProductsLoaded;
	public static Action OnStoreProductsNotLoaded;

	/// <summary>
	/// Configuration text passed to ItemTypeDataStore.Rebuild in Awake.
	/// </summary>
	public TextAsset _itemTypeDataConfiguration;

	private ItemTypeDataStore _itemTypeDataStore;

	/// <summary>
	/// Set when a load found no SKUs and asked for a settings update; OnSettingsUpdated then either
	/// continues the load or ends it.
	/// </summary>
	private bool _isWaitingForSettingsUpdateToLoadProducts;

	/// <summary>
	/// Subscribes the same handler to both the updated and the not-updated settings events, so a
	/// load waiting for SKUs finishes either way. The subscriptions come before
	/// SetupProductStoreHandler because a successful setup starts a background load that may wait
	/// on settings.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		SettingsUpdateManager.OnSettingsUpdated += OnSettingsUpdated;
		SettingsUpdateManager.OnSettingsNotUpdated += OnSettingsUpdated;

		_productStore = SylatroConfigurationAndroid.GetProductStoreHandler();
		SetupProductStoreHandler();

		_itemTypeDataStore = new ItemTypeDataStore();
		_itemTypeDataStore.Rebuild(_itemTypeDataConfiguration);

		SetAnalyticsSuperProperties();
	}

	private void SetAnalyticsSuperProperties()
	{
		AnalyticsManager.SetSuperProperty("IsPayingUser", SettingsManager.HasMadeExternalPurchase);
	}

	#region Product store operations

	private IProductStoreHandler _productStore;

	/// <summary>
	/// A successful setup immediately starts a background load, which fills the cache without a
	/// dialog; a failed setup is only logged.
	/// </summary>
	private void SetupProductStoreHandler()
	{
		Log.Debug(this, "Setting up product store handler of type {0} for purchasing system {1}",
			_productStore.GetType().Name, _productStore.PurchasingSystem);

		_productStore.Setup(
			() =>
			{
				Log.Debug(this, "Setup of product store handler of type {0} for purchasing system {1} succeeded",
					_productStore.GetType().Name, _productStore.PurchasingSystem);
				Log.Debug(this, "Automatically loading products in background...");
				LoadProductsInBackground();
			},
			(error) =>
			{
				Log.Warning(this, "Setup of product store handler of type {0} for purchasing system {1} failed!",
					_productStore.GetType().Name, _productStore.PurchasingSystem);
			});
	}

	/// <summary>
	/// Background loads pass no callbacks, so their results reach listeners only through the static
	/// events.
	/// </summary>
	private void LoadProductsInBackground()
	{
		LoadProducts(null, null, true);
	}

	public void LoadProducts(Action<StoreProduct[]> storeProductsLoadedCallback, Action storeProductsNotLoadedCallback)
	{
		LoadProducts(storeProductsLoadedCallback, storeProductsNotLoadedCallback, false);
	}

	/// <summary>
	/// Once the store and network are reachable, this picks one of three paths: wait for a settings
	/// update when no SKUs are configured, answer from the cache while it is fresh, or query the
	/// store. Only the first and last start asynchronous work, so only they store the callbacks and
	/// raise IsProcessing.
	/// </summary>
	private void LoadProducts(Action<StoreProduct[]> storeProductsLoadedCallback, Action storeProductsNotLoadedCallback, bool isBackgroundLoad)
	{
		// A foreground request during a background load takes over that load. IsProcessing is
		// dropped so that ShowActivityDialog runs again, and since IsBackgroundLoadingProducts is
		// now false it shows the wait dialog. The new callbacks then receive the result of the
		// load already running.
		if (!isBackgroundLoad && IsBackgroundLoadingProducts)
		{
			IsBackgroundLoadingProducts = false;
			IsProcessing = false;
			ShowActivityDialog();
			_storeProductsLoadedCallback = storeProductsLoadedCallback;
			_storeProductsNotLoadedCallback = storeProductsNotLoadedCallback;
			return;
		}

		// While any other load, purchase or restore is in progress, this call returns without
		// invoking either callback.
		if (IsProcessing)
		{
			return;
		}

		bool productsLoadingStarted = false;

		bool networkReachability = Application.internetReachability != NetworkReachability.NotReachable;
		// Background loads stop here with only a log entry; a foreground load shows a message
		// whose Ok button invokes the not-loaded callback.
		if (!_productStore.IsAvailable || !networkReachability)
		{
			if (!isBackgroundLoad)
			{
				Log.Warning(this, "Unable to load products: {0}",
					networkReachability ? "Store unavailable" : "No network connection");
				Action<bool> callback = (success) => ActionUtils.TryCall(storeProductsNotLoadedCallback);
				MessageBox.Show(networkReachability ? _productStore.TextKey_MessageErrorStoreUnavailable :
					_productStore.TextKey_MessageErrorNetworkUnavailable,
					_productStore.TextKey_TitleErrorGeneric, MessageBoxButtonStyle.Ok, callback);
			}
			else
			{
				Log.Warning(this, "Unable to background load products: {0}",
					networkReachability ? "Store unavailable" : "No network connection");
			}

			return;
		}

		// With no SKU list there is nothing to ask the store for, so settings are refreshed first;
		// without a SettingsUpdateManager instance the code falls through to the cache or store
		// path.
		if (!SettingsManager.HasAvailableStoreProducts && SettingsUpdateManager.instance != null)
		{
			Log.Debug(this, "No products SKU's are available, updating settings first...");
			productsLoadingStarted = true;
			_isWaitingForSettingsUpdateToLoadProducts = true;
		}
		else if (Time.realtimeSinceStartup - _cachedStoreProductsTimeStamp < SettingsManager.ProductCacheListLifespan)
		{
			// Cache hit example: with a lifespan of 300 and the last load at 100 s, a call at 250
			// s gives 150 < 300 and returns the cached products synchronously without touching
			// IsProcessing.
			Log.Debug(this, "Not loading products from the store, using locally cached products instead");
			IsBackgroundLoadingProducts = false;
			ActionUtils.TryCall(storeProductsLoadedCallback, _cachedStoreProductsProducts.Values.ToArray());
		}
		else
		{
			productsLoadingStarted = true;
			Log.Debug(this, "Loading product data from the store");
			LoadProductsFromProductStore();
		}

		// The wait flag, dialog state and callbacks are all set before CheckForUpdates is called,
		// so OnSettingsUpdated finds them in place when the update reports back.
		if (productsLoadingStarted)
		{
			IsBackgroundLoadingProducts = isBackgroundLoad;
			ShowActivityDialog();
			_storeProductsLoadedCallback = storeProductsLoadedCallback;
			_storeProductsNotLoadedCallback = storeProductsNotLoadedCallback;
			if (_isWaitingForSettingsUpdateToLoadProducts) SettingsUpdateManager.CheckForUpdates(true);
		}
	}

	/// <summary>
	/// Sends the comma-separated SKU list from settings to the handler; both result handlers below
	/// end the pending load.
	/// </summary>
	private void LoadProductsFromProductStore()
	{
		string sku = SettingsManager.AvailableStoreProducts;
		_productStore.LoadProducts(sku.SplitByComma(), ProductStore_ProductsLoaded, ProductStore_ProductsNotLoaded);
	}

	/// <summary>
	/// Rebuilds the cache from scratch on each successful load.
	/// </summary>
	private void ProductStore_ProductsLoaded(StoreProduct[] storeProducts)
	{
		_cachedStoreProductsProducts.Clear();

		// An empty answer while SKUs are configured is treated as incomplete: the timestamp is
		// reset so the next load asks the store again instead of serving an empty cache.
		if (storeProducts.Length == 0 && SettingsManager.HasAvailableStoreProducts)
		{
			_cachedStoreProductsTimeStamp = float.MinValue;
			Log.Debug(this, "Loaded data for {0} store products, more were expected, caching disabled",
				storeProducts.Length);
		}
		else
		{
			_cachedStoreProductsTimeStamp = Time.realtimeSinceStartup;
			Log.Debug(this, "Loaded data for {0} store products", storeProducts.Length);
		}

		foreach (StoreProduct storeProduct in storeProducts)
		{
			_cachedStoreProductsProducts.Add(storeProduct.SKU, storeProduct);
		}

		// Reorders the cache to match the configured SKU list; if the result is empty although the
		// store returned products, a warning about SKU letter case is logged.
		IList<string> desiredOrder = SettingsManager.AvailableStoreProducts.SplitByComma();
		_cachedStoreProductsProducts = _cachedStoreProductsProducts.SortDictionaryKeysByList(desiredOrder);
		if (_cachedStoreProductsProducts.Count == 0 && storeProducts.Length > 0)
		{
			Log.Warning(this, "Looks like there was an issue sorting store products," +
				" this is a case sensitive sort. Are you using the right case in the sylatro server?");
		}

		// During a restore the wait dialog and IsProcessing stay up, because
		// OnReadyToRestorePurchases continues straight into the restore.
		if (!_isRestoringProducts)
		{
			HideActivityDialog();
		}

		// The callback is copied and the field cleared before it is invoked, so the callback may
		// start a new load that stores its own callbacks.
		Action<StoreProduct[]> progressDialogOperationStoreProductsLoadedCallbackCopy = _storeProductsLoadedCallback;
		ClearProductsLoadedCallbacks();

		// The product array is built only when someone listens; the caller's callback and the
		// static event receive the same array.
		if (progressDialogOperationStoreProductsLoadedCallbackCopy != null || OnStoreProductsLoaded != null)
		{
			StoreProduct[] storeProductsLoaded = _cachedStoreProductsProducts.Values.ToArray();

			ActionUtils.TryCall(progressDialogOperationStoreProductsLoadedCallbackCopy, storeProductsLoaded);
			ActionUtils.TryCall(OnStoreProductsLoaded, storeProductsLoaded);
		}
	}

	/// <summary>
	/// Shows the handler's error and expires the cache so the next request retries the store. Then
	/// it calls the caller's not-loaded callback, followed by the static event.
	/// </summary>
	private void ProductStore_ProductsNotLoaded(string error)
	{
		HideActivityDialog();

		Log.Debug(this, "Failed to load data for store products: {0}", error);
		MessageBox.Show(error, _productStore.TextKey_TitleErrorGeneric);

		_cachedStoreProductsTimeStamp = float.MinValue;

		Action progressDialogOperationStoreProductsNotLoadedCallbackCopy = _storeProductsNotLoadedCallback;
		ClearProductsLoadedCallbacks();

		ActionUtils.TryCall(progressDialogOperationStoreProductsNotLoadedCallbackCopy);
		ActionUtils.TryCall(OnStoreProductsNotLoaded);
	}

	private void ClearProductsLoadedCallbacks()
	{
		_storeProductsLoadedCallback = null;
		_storeProductsNotLoadedCallback = null;
	}

	/// <summary>
	/// Runs for both outcomes of a settings update but acts only when a product load is waiting on
	/// it. If SKUs now exist, the load continues with the store query and keeps the stored
	/// callbacks. Otherwise the load ends with the not-loaded callback, after a message box for a
	/// foreground load or straight away for a background load.
	/// </summary>
	private void OnSettingsUpdated()
	{
		if (_isWaitingForSettingsUpdateToLoadProducts)
		{
			_isWaitingForSettingsUpdateToLoadProducts = false;

			if (SettingsManager.HasAvailableStoreProducts)
			{
				Log.Debug(this, "Product SKU settings updated, loading product data from the store");
				LoadProductsFromProductStore();
			}
			else
			{
				Log.Debug(this, "Product SKU settings not updated, still none exist, not loading data from the store");

				Action storeProductsNotLoadedCallbackCopy = _storeProductsNotLoadedCallback;
				ClearProductsLoadedCallbacks();

				// IsBackgroundLoadingProducts is read here, before HideActivityDialog resets it.
				if (!IsBackgroundLoadingProducts)
				{
					HideActivityDialog();
					Action<bool> callback = (success) => ActionUtils.TryCall(storeProductsNotLoadedCallbackCopy);
					MessageBox.Show(_productStore.TextKey_MessageErrorStoreUnavailable,
						_productStore.TextKey_TitleErrorGeneric,
						MessageBoxButtonStyle.Ok, callback);
				}
				else
				{
					HideActivityDialog();
					Log.Error(this, "Store unavailable. No products loaded after settings updated.");
					ActionUtils.TryCall(storeProductsNotLoadedCallbackCopy);
				}
			}
		}
	}

	#endregion

	#region Operations

	//Sync will only return an up to date inventory value if async product load has already occured
	public bool HasCachedProducts
	{
		// Uses the same freshness test as LoadProducts; true only after a successful load within
		// ProductCacheListLifespan seconds.
		get
		{
			return Time.realtimeSinceStartup - _cachedStoreProductsTimeStamp <
				   SettingsManager.ProductCacheListLifespan;
		}
	}

	#endregion

	#region Inventory

	/// <summary>
	/// Non-consumables report 0; consumables read the count stored under the item's purchased key,
	/// which is 0 if never set.
	/// </summary>
	public int GetInventoryQuantity(ItemType itemType)
	{
		if (!itemType.GetIsConsumable())
		{
			return 0;
		}

		return GetInventoryQuantity(GetIsPurchasedSettingKey(itemType));
	}

	private int GetInventoryQuantity(string settingKey)
	{
		return SettingsManager.GetInt(settingKey, 0);
	}

	/// <summary>
	/// Refuses without change for non-consumables or when stock is short. For example, with 2 in
	/// stock, quantity 3 returns false while quantity 2 leaves 0.
	/// </summary>
	public bool TryConsume(ItemType itemType, int quantity = 1)
	{
		if (!itemType.GetIsConsumable())
		{
			return false;
		}

		string key = GetIsPurchasedSettingKey(itemType);
		int currentInventoryQuantity = GetInventoryQuantity(key);

		if (currentInventoryQuantity < quantity)
		{
			return false;
		}

		int newInventoryQuantity = currentInventoryQuantity - quantity;
		SettingsManager.SetInt(key, newInventoryQuantity);

		return true;
	}

	/// <summary>
	/// Lists every consumable ItemType with its stored count, including those at 0; other item
	/// types are left out.
	/// </summary>
	public Dictionary<ItemType, int> GetInventory()
	{
		var inventory = new Dictionary<ItemType, int>();

		int inventoryQuantity = 0;

		foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
		{
			if (itemType.GetIsConsumable())
			{
				inventoryQuantity = GetInventoryQuantity(GetIsPurchasedSettingKey(itemType));
				inventory.Add(itemType, inventoryQuantity);
			}
		}

		return inventory;
	}

	/// <summary>
	/// Returns the highest owned level of an upgradable item, or 0 for a non-upgradable one, while
	/// god mode reports every level as owned. It reads the purchased key, then the temp key. If
	/// both are 0 but level one costs nothing, it reports level 1 as owned; for example, GetCost(0)
	/// of 0 with nothing stored gives 1.
	/// </summary>
	public int GetPurchasedUpgradeLevel(ItemType itemType)
	{
		if (GodModeGestureInput.GodModeEnabled)
		{
			return itemType.GetUpgradeLevelsCount();
		}

		if (!itemType.GetIsUpgradable())
		{
			return 0;
		}

		string key = GetIsPurchasedSettingKey(itemType);
		int upgradeLevel = SettingsManager.GetInt(key, 0);

		if (upgradeLevel == 0)
		{
			key = GetIsPurchasedTempSettingKey(itemType);
			upgradeLevel = SettingsManager.GetInt(key, 0);
		}

		if (upgradeLevel == 0 && itemType.GetCost(0) == 0)
		{
			upgradeLevel = 1;
		}

		return upgradeLevel;
	}

	public bool CanAffordItem(ItemType itemType)
	{
		// test if the buy button would be enabled
		// In other words, this is not a purchase test so much as a "may I" test
		// the button should not enable if the user is NOT shown an affordable option
		if (itemType == ItemType.None)
			return false;

		// An owned non-upgradable item cannot be bought again.
		if (itemType.GetIsUpgradable() == false && GetIsPurchased(itemType))
			return false;

		// The next level to buy is purchasedLevel + 1, and it costs GetCost(purchasedLevel). With
		// 3 levels and level 3 owned, 4 > 3 returns false; with level 1 owned, GetCost(1) is
		// checked against the balance in GetCurrencyType(1).
		var purchasedLevel = instance.GetPurchasedUpgradeLevel(itemType);
		if (purchasedLevel + 1 > itemType.GetUpgradeLevelsCount())
			return false;

		var cost = itemType.GetCost(purchasedLevel);
		var currencyType = itemType.GetCurrencyType(purchasedLevel);		
		return (cost <= instance.GetCurrencyBalance(currencyType));
	}

	#endregion

	#region Purchase (Non SKU)

	/// <summary>
	/// Uses the same dispatch as TryPurchase, but on failure offers a currency pack covering the
	/// shortfall of cost minus balance; for example, cost 120 with 50 coins asks for more than 70.
	/// No prompt appears for an invalid upgrade level (cost -1). A busy manager or an item without
	/// data returns false without invoking the callback.
	/// </summary>
	public bool TryPurchaseOrPromptForCurrencyPack(ItemType itemType, int quantityOrUpgradeLevel = 1, Action<bool> tryPurchaseCurrencyPackResultCallback = null)
	{
		if (IsProcessing || itemType.GetData() == null)
		{
			return false;
		}

		// Consumable is checked first, so an item that is both consumable and upgradable is
		// handled as a consumable.
		var isConsumable = itemType.GetIsConsumable();
		var isUpgradable = !isConsumable && itemType.GetIsUpgradable();

		int cost = 0;
		CurrencyType currencyType = CurrencyType.Coins;
		bool result = false;

		if (isConsumable)
		{
			result = TryPurchaseConsumable(itemType, quantityOrUpgradeLevel, out currencyType, out cost);
		}
		else if (isUpgradable)
		{
			result = TryPurchaseUpgradable(itemType, quantityOrUpgradeLevel, out currencyType, out cost);
		}
		else
		{
			result = TryPurchaseStandard(itemType, out currencyType, out cost);
		}

		if (result || cost == -1)
			return result;

		ShowGetMoreCurrencyMessageBox(currencyType, cost - GetCurrencyBalance(currencyType), tryPurchaseCurrencyPackResultCallback);
		return false;

	}

	/// <summary>
	/// Spends in-game currency for an item with no prompt. quantityOrUpgradeLevel is a quantity for
	/// consumables and the target level for upgradables; other items ignore it.
	/// </summary>
	public bool TryPurchase(ItemType itemType, int quantityOrUpgradeLevel = 1)
	{
		if (IsProcessing || itemType.GetData() == null)
		{
			return false;
		}

		var isConsumable = itemType.GetIsConsumable();
		var isUpgradable = !isConsumable && itemType.GetIsUpgradable();

		int cost = 0;
		CurrencyType currencyType = CurrencyType.Coins;

		if (isConsumable)
		{
			return TryPurchaseConsumable(itemType, quantityOrUpgradeLevel, out currencyType, out cost);
		}
		else if (isUpgradable)
		{
			return TryPurchaseUpgradable(itemType, quantityOrUpgradeLevel, out currencyType, out cost);
		}
		return TryPurchaseStandard(itemType, out currencyType, out cost);
	}

	/// <summary>
	/// Buys only once: an item that is already owned, including a free or god-mode one, fails and
	/// fires OnTryPurchase with false.
	/// </summary>
	private bool TryPurchaseStandard(ItemType itemType, out CurrencyType currencyType, out int cost)
	{
		currencyType = itemType.GetCurrencyType(0);
		cost = itemType.GetCost(0);

		// Currency is deducted without saving; SetIsPurchased then saves the balance and the
		// ownership together.
		if (!GetIsPurchased(itemType) && TryDecrementCurrencyBalance(currencyType, cost, false))
		{
			SetIsPurchased(itemType);
			FireOnTryPurchase(itemType, true);
			LogPurchase(itemType, true);
			return true;
		}

		FireOnTryPurchase(itemType, false);
		return false;
	}

	/// <summary>
	/// Cost scales with quantity: a unit cost of 25 and quantity 4 charges 100 in the item's
	/// level-0 currency. There is no ownership check, so stock accumulates.
	/// </summary>
	private bool TryPurchaseConsumable(ItemType itemType, int quantity, out CurrencyType currencyType, out int cost)
	{
		currencyType = itemType.GetCurrencyType(0);
		cost = itemType.GetCost(0) * quantity;

		if (TryDecrementCurrencyBalance(currencyType, cost, false))
		{
			SetIsPurchased(itemType, quantity);
			FireOnTryPurchase(itemType, true);
			LogPurchase(itemType, true, quantity);
			return true;
		}

		FireOnTryPurchase(itemType, false);
		return false;
	}

	/// <summary>
	/// upgradeLevel is 1-based while the cost and currency tables are indexed from 0, so level 2
	/// costs GetCost(1).
	/// </summary>
	private bool TryPurchaseUpgradable(ItemType itemType, int upgradeLevel, out CurrencyType currencyType, out int cost)
	{
		if (upgradeLevel > itemType.GetUpgradeLevelsCount())
		{
			currencyType = CurrencyType.Coins;
			cost = INVALID_UPGRADE_LEVEL;
			FireOnTryPurchase(itemType, false);
			return false;
		}

		currencyType = itemType.GetCurrencyType(upgradeLevel - 1);
		cost = itemType.GetCost(upgradeLevel - 1);

		// Fails if this level or a higher one is already owned. Levels can be skipped, because the
		// stored value becomes upgradeLevel itself.
		if (!GetIsPurchased(itemType, upgradeLevel) && TryDecrementCurrencyBalance(currencyType, cost, false))
		{
			SetIsPurchased(itemType, upgradeLevel);
			FireOnTryPurchase(itemType, true);
			LogPurchase(itemType, true, upgradeLevel);
			return true;
		}

		FireOnTryPurchase(itemType, false);
		return false;
	}

	/*
	 * This method retains purchasedness
	 */
	public void SetIsPurchased(ItemType itemType)
	{
		// Marks an item owned by storing 1 and saving at once; for a consumable this sets its
		// count to 1.
		string key = GetIsPurchasedSettingKey(itemType);
		SettingsManager.SetInt(key, 1);
		SettingsManager.Save(true);
	}

	/*
	 * incrementQuantityOrUpgradeLevel must always be a value greater than zero.
	 */
	public void SetIsPurchased(ItemType itemType, int incrementQuantityOrUpgradeLevel)
	{
		// Consumables add to their count, so 2 stored plus 3 gives 5; upgradables store the given
		// level; other items store 1. Zero or negative values are logged and ignored.
		if (incrementQuantityOrUpgradeLevel <= 0)
		{
			Log.Error(this, "Invalid parameter: expected incrementQuantityOrUpgradeLevel to be greater than zero");
			return;
		}

		var newInventoryQuantity = 1;
		var key = GetIsPurchasedSettingKey(itemType);

		if (itemType.GetIsConsumable())
		{
			int currentInventoryQuantity = GetInventoryQuantity(key);
			newInventoryQuantity = currentInventoryQuantity + incrementQuantityOrUpgradeLevel;
		}
		else if (itemType.GetIsUpgradable())
		{
			newInventoryQuantity = incrementQuantityOrUpgradeLevel;

		}

		SettingsManager.SetInt(key, newInventoryQuantity);
		SettingsManager.Save(true);
	}

	/// <summary>
	/// Deletes only the purchased key; a value under the temp key still makes GetIsPurchased true
	/// for non-consumables.
	/// </summary>
	public void SetIsNotPurchased(ItemType itemType)
	{
		string key = GetIsPurchasedSettingKey(itemType);
		SettingsManager.DeleteKey(key);
		SettingsManager.Save(true);
	}

	/// <summary>
	/// Checks in order: god mode, free items (GetCost(0) of 0), a positive purchased value, then
	/// the temp key for non-consumables. A consumable counts as purchased while its stock is above
	/// 0.
	/// </summary>
	public bool GetIsPurchased(ItemType itemType)
	{
		if (GodModeGestureInput.GodModeEnabled && itemType.GetData() != null)
		{
			return true;
		}

		if (itemType.GetCost(0) == 0 && itemType.GetData() != null)
		{
			return true;
		}

		string key = GetIsPurchasedSettingKey(itemType);
		bool result = SettingsManager.GetInt(key, 0) > 0;

		if (!result && !itemType.GetIsConsumable())
		{
			key = GetIsPurchasedTempSettingKey(itemType);
			result = SettingsManager.GetInt(key, 0) > 0;
		}

		return result;
	}

	/// <summary>
	/// True once the stored level reaches the requested one; with level 2 owned, it answers true
	/// for 1 and 2 and false for 3.
	/// </summary>
	public bool GetIsPurchased(ItemType itemType, int upgradeLevel)
	{
		int purchasedUpgradeLevel = GetPurchasedUpgradeLevel(itemType);
		return purchasedUpgradeLevel > 0 && purchasedUpgradeLevel >= upgradeLevel;
	}

	#endregion

	#region Purchase SKU

	/// <summary>
	/// Consumable products leave no ownership record, which lets them be bought again; every store
	/// purchase sets HasMadeExternalPurchase.
	/// </summary>
	public void SetIsPurchased(StoreProduct storeProduct)
	{
		if (!storeProduct.StoreProductType.GetIsConsumable())
		{
			string key = GetIsPurchasedSettingKey(storeProduct);
			SettingsManager.SetInt(key, 1);
		}

		SettingsManager.HasMadeExternalPurchase = true;
		SettingsManager.Save(true);
	}

	//Purchasing Method
	public void ShowGetMoreCurrencyMessageBox(CurrencyType currencyType, int currencyAmountRequired, Action<bool> tryPurchaseCurrencyPackResultCallback = null)
	{
		// Looks up a title for the currency, such as PROMPT_CURRENCY_NOT_ENOUGH_COINS for Coins.
		// Among cached packs of this currency that hold more than the required amount, the one
		// with the smallest quantity is offered. For example, needing 70 with packs of 50, 100 and
		// 500 picks 100; a pack of exactly 70 would not qualify.
		var text = SingletonMonoBehaviour<LocalizationManager>.instance.Get("PROMPT_CURRENCY_NOT_ENOUGH_" + currencyType.ToString().ToUpper());

		//Find first valid or cheapest
		var products = _cachedStoreProductsProducts.Values.Where(item => item.StoreProductType.GetIsCurrencyType()
																	  && item.StoreProductType.GetCurrencyType() == currencyType
																	  && item.Quantity > currencyAmountRequired);
		var storeProduct = products.OrderBy(item => item.Quantity).FirstOrDefault();


		// When no cached pack qualifies, for instance before any product load, the player is told
		// to try later and the callback gets false.
		if (storeProduct == null)
		{
			Action<bool> done = (result) => ActionUtils.TryCall(tryPurchaseCurrencyPackResultCallback, false);;
			MessageBox.Show("PROMPT_TRY_AGAIN_LATER", text, MessageBoxButtonStyle.Ok, done);
			return;
		}

		string currenyIdStr = "LABEL_CURRENCY_" + currencyType.ToString().ToUpper();
		var amountStr = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx(currenyIdStr, false, storeProduct.Quantity).text;
		var message = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("PROMPT_BUY_N_MORE", false, amountStr).text;

		// Yes starts a real-money purchase whose outcome reaches the callback through
		// _tryPurchaseStoreProductResultCallback; No passes false.
		MessageBox.Show(message, text, MessageBoxButtonStyle.YesNo, (result) =>
		{
			if (result)
			{
				TryPurchase(storeProduct, tryPurchaseCurrencyPackResultCallback);
			}
			else
			{
				ActionUtils.TryCall<bool>(tryPurchaseCurrencyPackResultCallback, result);
			}

		});

	}

	/// <summary>
	/// Consumable products always read as not purchased, so they can be bought repeatedly.
	/// Remove-ads also counts as owned through its own settings flag. Non-consumables need the
	/// stored value to be exactly 1.
	/// </summary>
	public bool GetIsPurchased(StoreProduct storeProduct)
	{
		if (GodModeGestureInput.GodModeEnabled)
		{
			return true;
		}

		if (storeProduct.StoreProductType == StoreProductType.RemoveAds && SettingsManager.AdvertisingRemoveAdsIsPurchased)
		{
			return true;
		}

		if (storeProduct.StoreProductType.GetIsConsumable())
		{
			return false;
		}

		string key = GetIsPurchasedSettingKey(storeProduct);
		bool result = SettingsManager.GetInt(key, 0) == 1;
		return result;
	}

	/// <summary>
	/// Builds the key from the SKU, cut to 64 characters.
	/// </summary>
	private string GetIsPurchasedSettingKey(StoreProduct storeProduct)
	{
		return TruncateString(string.Format(SETTING_KEY_IS_IAP_PURCHASED, storeProduct.SKU), PREFERENCE_KEY_MAX_LENGTH_IOS);
	}

	#endregion

	#region Try Purchase SKU

	/// <summary>
	/// Starts a real-money purchase after four checks, each of which returns false: busy, already
	/// owned, purchases disabled on the device, and no network. The last two call the callback once
	/// their message closes, already owned calls it at once, and busy never calls it. When the
	/// purchase starts, the callback is kept until the transaction ends.
	/// </summary>
	public bool TryPurchase(StoreProduct storeProduct, Action<bool> tryPurchaseCurrencyPackResultCallback = null)
	{
		if (IsProcessing)
		{
			return false;
		}

		if (GetIsPurchased(storeProduct))
		{
			Log.Debug(this, "Purchase attempt of {0} rejected, item is already purchased", storeProduct.SKU);

			ActionUtils.TryCall(tryPurchaseCurrencyPackResultCallback, false);
			return false;
		}

		if (!_productStore.CanMakePurchases)
		{
			Log.Debug(this, "Purchase attempt of {0} rejected, parental lock is enabled", storeProduct.SKU);

			Action<bool> done = (result) => ActionUtils.TryCall(tryPurchaseCurrencyPackResultCallback, false);
			MessageBox.Show(_productStore.TextKey_MessageParentalLockEnabled,
				_productStore.TextKey_TitleErrorGeneric, MessageBoxButtonStyle.Ok, done);
			return false;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Log.Warning(this, "Unable to purchase product {0}, no network connection", storeProduct.SKU);

			Action<bool> done = (result) => ActionUtils.TryCall(tryPurchaseCurrencyPackResultCallback, false);
			MessageBox.Show(_productStore.TextKey_MessageErrorNetworkUnavailable,
				_productStore.TextKey_TitleErrorGeneric, MessageBoxButtonStyle.Ok, done);
			return false;
		}

		Log.Debug(this, "Attempting to purchase {0}", storeProduct.SKU);
		ShowActivityDialog();
		_tryPurchaseStoreProductResultCallback = tryPurchaseCurrencyPackResultCallback;
		_productStore.Purchase(storeProduct, ProductStoreHandler_PurchaseResult);

		return true;
	}

	/// <summary>
	/// A successful purchase goes through receipt validation only when the handler supports it and
	/// settings enable it; every other result, including failures and cancels, goes straight to
	/// ProcessTransaction.
	/// </summary>
	private void ProductStoreHandler_PurchaseResult(StoreProductPurchaseTransaction transaction)
	{
		if (transaction.Result == StoreProductPurchaseTransactionResult.Successful
				&& _productStore.CanValidateReceipts && SettingsManager.ValidatePurchaseReceipts)
		{
			Log.Debug(this, "Store purchase of {0} succesful, validating receipt with max retry of {1}",
				transaction.StoreProduct.SKU, RECEIPT_VALIDATION_RETRY_MAX);
			_productStore.ValidateReceipt(transaction, RECEIPT_VALIDATION_RETRY_MAX, ProductStoreHandler_ReceiptValidationResult);
		}
		else
		{
			if (transaction.Result == StoreProductPurchaseTransactionResult.Successful)
			{
				string reason = !_productStore.CanValidateReceipts ? "Product store implementation does not support receipt validation" :
					"Receipt validation is disabled by the sylatro server";

				Log.Debug(this, "Not validating purchase transaction: {0}", reason);
			}

			ProcessTransaction(transaction);
		}
	}

	/// <summary>
	/// A failed validation is reported here under the purchase-failed title; any other result,
	/// including success, goes on to ProcessTransaction, which hides the dialog again.
	/// </summary>
	private void ProductStoreHandler_ReceiptValidationResult(StoreProductPurchaseTransaction transaction)
	{
		HideActivityDialog();

		if (transaction.Result == StoreProductPurchaseTransactionResult.Failed)
		{
			Log.Debug(this, "Purchased of {0} failed after {1} receipt validation attempts with message {2}",
				transaction.StoreProduct.SKU, transaction.ReceiptValidationTryCount, transaction.Message);

			LogPurchase(transaction.StoreProduct, false, !SettingsManager.HasMadeExternalPurchase, transaction.Message);

			Action<bool> done = (result) => FireOnTryPurchaseStoreProductResultCallback(false);
			MessageBox.Show(transaction.Message, _productStore.TextKey_MessagePurchaseFailed, MessageBoxButtonStyle.Ok, done);

			FireOnTryPurchase(transaction.StoreProduct, false);
		}
		else
		{
			Log.Debug(this, "Receipt validation succeded after {0} attempts for purchase of {1}",
				transaction.ReceiptValidationTryCount, transaction.StoreProduct.SKU);
			ProcessTransaction(transaction);
		}
	}

	/// <summary>
	/// Routes by result; ReceiptVerificationFallback is applied as a success but flagged in the
	/// analytics event.
	/// </summary>
	private void ProcessTransaction(StoreProductPurchaseTransaction transaction)
	{
		HideActivityDialog();

		switch (transaction.Result)
		{
			case StoreProductPurchaseTransactionResult.Successful:
				ProcessTransaction_Succesful(transaction);
				break;
			case StoreProductPurchaseTransactionResult.Failed:
				ProcessTransaction_Failed(transaction);
				break;
			case StoreProductPurchaseTransactionResult.Cancelled:
				ProcessTransaction_Cancelled(transaction);
				break;

			case StoreProductPurchaseTransactionResult.ReceiptVerificationFallback:
				ProcessTransaction_Succesful(transaction, true);
				break;
		}
	}

	/// <summary>
	/// isFirstPurchase is read before SetIsPurchased sets HasMadeExternalPurchase. The result
	/// callback fires when the success message is closed, while OnTryPurchase fires at once.
	/// </summary>
	private void ProcessTransaction_Succesful(StoreProductPurchaseTransaction transaction, bool isReceiptVerificationFallback = false)
	{
		Log.Debug(this, "Store purchase of {0} successful, processing locally", transaction.StoreProduct.SKU);

		bool isFirstPurchase = !SettingsManager.HasMadeExternalPurchase;

		SetIsPurchased(transaction.StoreProduct);
		ProcessSDKProductTypePurchases(transaction.StoreProduct);
		LogPurchase(transaction.StoreProduct, true, isFirstPurchase, string.Empty, isReceiptVerificationFallback);
		Action<bool> callback = (result) => FireOnTryPurchaseStoreProductResultCallback(true);
		MessageBox.Show(_productStore.TextKey_MessagePurchaseSuccesful, null, MessageBoxButtonStyle.Ok, callback);
		FireOnTryPurchase(transaction.StoreProduct, true);
	}

	/// <summary>
	/// Applies the product's in-game effect: remove-ads sets its flag and hides ads, and currency
	/// packs add Quantity to the balance with reason CurrencyBought. Other product types have no
	/// effect here.
	/// </summary>
	private void ProcessSDKProductTypePurchases(StoreProduct storeProduct)
	{
		if (storeProduct.StoreProductType == StoreProductType.RemoveAds)
		{
			Log.Debug(this, "Processed Sylatro SDK store product type of {0}, SKU {1}", storeProduct.StoreProductType,
				storeProduct.SKU);
			SettingsManager.AdvertisingRemoveAdsIsPurchased = true;
			AdvertisingManager.HideAdvertising();
		}
		else if (storeProduct.StoreProductType.GetIsCurrencyType())
		{
			CurrencyType currencyType = storeProduct.StoreProductType.GetCurrencyType();
			Log.Debug(this, "Processed Sylatro SDK store product type of {0}, currency type {1}, currency quantity {2}, SKU {3}",
				storeProduct.StoreProductType, currencyType, storeProduct.Quantity, storeProduct.SKU);
			IncrementCurrencyBalance(currencyType, storeProduct.Quantity, CurrencyBalanceChangeReason.CurrencyBought);
		}
	}

	private void ProcessTransaction_Failed(StoreProductPurchaseTransaction transaction)
	{
		Log.Debug(this, "Purchase of {0} failed with message: {1}", transaction.StoreProduct.SKU, transaction.Message);
		Action<bool> callback = (result) => FireOnTryPurchaseStoreProductResultCallback(false);
		MessageBox.Show(transaction.Message, _productStore.TextKey_TitleErrorGeneric, MessageBoxButtonStyle.Ok, callback);
		LogPurchase(transaction.StoreProduct, false, !SettingsManager.HasMadeExternalPurchase, transaction.Message);
		FireOnTryPurchase(transaction.StoreProduct, false);
	}

	/// <summary>
	/// Cancels show no message, so the result callback fires immediately.
	/// </summary>
	private void ProcessTransaction_Cancelled(StoreProductPurchaseTransaction transaction)
	{
		Log.Debug(this, "Purchase of {0} cancelled", transaction.StoreProduct.SKU);
		FireOnTryPurchase(transaction.StoreProduct, false);
		FireOnTryPurchaseStoreProductResultCallback(false);
	}

	/// <summary>
	/// Builds the store purchase event. For a currency pack the balance has already been raised, so
	/// a delta of -Quantity gives the value before purchase: a balance of 600 after a 500 pack logs
	/// Before 100 and After 600. Super properties are refreshed first so that IsPayingUser reflects
	/// this purchase.
	/// </summary>
	private void LogPurchase(StoreProduct storeProduct, bool successful, bool isFirstPurchase, string message = "", bool? isReceiptVerificationFallback = null)
	{
		string name = String.Format("PurchaseStoreProduct: {0}", (successful) ? "Success" : "Fail");

		Dictionary<string, object> parameters = null;

		//Log currency balance after the purchase has been made
		if (storeProduct.StoreProductType.GetIsCurrencyType())
		{
			parameters = GetPrefilledPurchasedEventParameters(
				deltaAmount: -storeProduct.Quantity,
				deltaAmountCurrencyType: storeProduct.StoreProductType.GetCurrencyType());
		}
		else
		{
			parameters = GetPrefilledPurchasedEventParameters();
		}

		parameters.Add("SKU", storeProduct.SKU);
		parameters.Add("IsFirstPurchase", isFirstPurchase);
		parameters.Add("Cost", storeProduct.Price);

		if (!string.IsNullOrEmpty(message))
		{
			parameters.Add("PurchaseMessage", message);
		}

		if (isReceiptVerificationFallback != null && isReceiptVerificationFallback.Value == true)
		{
			parameters.Add("ReceiptVerificationFallback", true);
		}

		SetAnalyticsSuperProperties();
		AnalyticsManager.LogEvent(name, parameters);
	}

	/// <summary>
	/// Listeners may add their own entries to the parameters of every purchase event before it is
	/// logged.
	/// </summary>
	public static Action<Dictionary<string, object>> OnAddCustomPurchaseEventParameters;

	/// <summary>
	/// Recomputes the cost the same way the purchase did. The balance has already been lowered, so
	/// adding the cost back gives the Before value: 30 left after a 70 purchase logs Before 100 and
	/// After 30.
	/// </summary>
	private void LogPurchase(ItemType itemType, bool successful, int quantityOrUpgradeLevel = 1)
	{
		string name = String.Format("PurchaseItem: {0}", (successful) ? "Success" : "Fail");

		//Get cost
		int cost = 0;
		CurrencyType currencyType = CurrencyType.Coins;

		if (itemType.GetIsConsumable())
		{
			cost = itemType.GetCost(0) * quantityOrUpgradeLevel;
			currencyType = itemType.GetCurrencyType(0);
		}
		else if (itemType.GetIsUpgradable())
		{
			cost = itemType.GetCost(quantityOrUpgradeLevel - 1);
			currencyType = itemType.GetCurrencyType(quantityOrUpgradeLevel - 1);
		}
		else
		{
			cost = itemType.GetCost(0);
			currencyType = itemType.GetCurrencyType(0);
		}

		//Create parameters
		Dictionary<string, object> parameters = GetPrefilledPurchasedEventParameters(
			deltaAmount: cost,
			deltaAmountCurrencyType: currencyType);
		
		parameters.Add("Item", itemType.ToString());
		parameters.Add("Cost", cost);
		parameters.Add("CostCurrency", itemType.GetCurrencyType(0).ToString());

		if (itemType.GetIsConsumable())
		{
			parameters.Add("ConsumableQuantity", quantityOrUpgradeLevel);
		}
		else if (itemType.GetIsUpgradable())
		{
			parameters.Add("UpgradeLevel", quantityOrUpgradeLevel);
		}

		//log
		SetAnalyticsSuperProperties();
		AnalyticsManager.LogEvent(name, parameters);
	}

	/// <summary>
	/// Adds a Before and an After balance for every CurrencyType. Only the given currency gets
	/// Before = After + deltaAmount; the others show equal values. Custom listeners run last and
	/// can add their own keys.
	/// </summary>
	private Dictionary<string, object> GetPrefilledPurchasedEventParameters(int? deltaAmount = null, CurrencyType? deltaAmountCurrencyType = null)
	{
		var parameters = new Dictionary<string, object>();
		parameters.Add("TotalInstalledDays", SettingsManager.GetTotalInstalledDays());

		foreach (CurrencyType ct in Enum.GetValues(typeof(CurrencyType)))
		{
			int balance = GetCurrencyBalance(ct);
			int modifiedBalance = deltaAmount != null && deltaAmountCurrencyType != null &&
				ct == deltaAmountCurrencyType.Value ?
				balance + deltaAmount.Value : balance;

			parameters.Add(String.Format("CurrencyBalance{0}Before", ct), modifiedBalance);
			parameters.Add(String.Format("CurrencyBalance{0}After", ct), balance);
		}

		ActionUtils.TryCall(OnAddCustomPurchaseEventParameters, parameters);

		return parameters;
	}

	#endregion

	#region Load and restore


	/// <summary>
	/// Needs both an available store and a handler that supports restoring.
	/// </summary>
	public bool CanRestorePurchases
	{
		get
		{
			return _productStore.IsAvailable && _productStore.CanRestorePurchases;
		}

	}

	/// <summary>
	/// A restore first loads products, which may come from the cache, and then asks the handler for
	/// transactions of those products. _isRestoringProducts keeps ProductStore_ProductsLoaded from
	/// hiding the dialog between the two steps.
	/// </summary>
	public void RestorePurchases()
	{
		if (IsProcessing)
		{
			return;
		}

		if (!CanRestorePurchases)
		{
			MessageBox.Show("Unable to restore purchases, not supported", _productStore.TextKey_TitleErrorGeneric);
			Log.Debug(this, "Unable to restore purchases, not supported");
			return;
		}

		_isRestoringProducts = true;
		LoadProducts(OnReadyToRestorePurchases, OnNotReadyToRestorePurchases);
	}

	private void OnNotReadyToRestorePurchases()
	{
		_isRestoringProducts = false;
	}

	/// <summary>
	/// When products came from the cache nothing is processing yet, so this raises IsProcessing and
	/// shows the dialog; after a store load IsProcessing is still set and ShowActivityDialog
	/// returns at once.
	/// </summary>
	private void OnReadyToRestorePurchases(StoreProduct[] availableStoreProducts)
	{
		if (!_hadToLoadProductBeforeRestore)
		{
			ShowActivityDialog();
		}

		_productStore.RestorePurchases(availableStoreProducts, ProductStoreHandler_RestorePurchases_TransactionsToRestoreLoaded,
				ProductStoreHandler_RestorePurchases_TransactionsToRestoreNotLoaded);
	}

	/// <summary>
	/// Validates the transactions when the handler and settings allow it and otherwise restores
	/// them all directly; an empty list only reports completion.
	/// </summary>
	private void ProductStoreHandler_RestorePurchases_TransactionsToRestoreLoaded(StoreProductPurchaseTransaction[] transactionsToRestore)
	{
		_isRestoringProducts = false;

		if (transactionsToRestore.Length == 0)
		{
			Log.Debug(this, "No purchases found to restore, done...");
			NotifyRestorePurchasesComplete();
		}
		else if (_productStore.CanValidateReceipts && SettingsManager.ValidatePurchaseReceipts)
		{
			Log.Debug(this, "Attempting to validate and restore purchase of {0} store items...",
				transactionsToRestore.Length);

			RestoreTransactionsWithValidation(transactionsToRestore);
		}
		else
		{
			Log.Debug(this, "Restoring purchase of {0} store items...", transactionsToRestore.Length);

			RestoreTransactions(transactionsToRestore);
		}
	}

	private void RestoreTransactionsWithValidation(StoreProductPurchaseTransaction[] transactionsToRestore)
	{
		var transactionsToRestoreQueue = new Queue<StoreProductPurchaseTransaction>(transactionsToRestore);
		RestoreNextTransactionWithValidation(transactionsToRestoreQueue);
	}

	/// <summary>
	/// Validates one transaction at a time, recursing from the validation callback until the queue
	/// is empty. Failed validations are logged and skipped. If a successful validation needed all 3
	/// tries, the transactions left in the queue are restored without validation.
	/// </summary>
	private void RestoreNextTransactionWithValidation(Queue<StoreProductPurchaseTransaction> transactionsToRestoreQueue)
	{
		if (transactionsToRestoreQueue.Count == 0)
		{
			NotifyRestorePurchasesComplete();
			return;
		}

		StoreProductPurchaseTransaction transactionToRestore = transactionsToRestoreQueue.Dequeue();

		_productStore.ValidateReceipt(transactionToRestore, RECEIPT_VALIDATION_RETRY_MAX, validatedTransactionToRestore =>
		{
			if (validatedTransactionToRestore.Result == StoreProductPurchaseTransactionResult.Successful)
			{
				Log.Debug(this, "Restoring validated purchase of {0}", validatedTransactionToRestore.StoreProduct.SKU);
				RestoreTransaction(validatedTransactionToRestore);
			}
			else
			{
				Log.Warning(this, "Unable to restore purchase of {0}, it failed validation: {1}",
					validatedTransactionToRestore.StoreProduct.SKU,
					validatedTransactionToRestore.Message);
			}

			if (validatedTransactionToRestore.ReceiptValidationTryCount == RECEIPT_VALIDATION_RETRY_MAX &&
				validatedTransactionToRestore.Result == StoreProductPurchaseTransactionResult.Successful)
			{
				Log.Debug(this, "Receipt validation took too long, skipping validation for the rest of the purchases to restore");
				RestoreTransactions(transactionsToRestoreQueue.ToArray());
			}
			else
			{
				RestoreNextTransactionWithValidation(transactionsToRestoreQueue);
			}
		});
	}

	/// <summary>
	/// Restores each transaction in order and then reports completion once.
	/// </summary>
	private void RestoreTransactions(StoreProductPurchaseTransaction[] transactionsToRestore)
	{
		foreach (StoreProductPurchaseTransaction transactionToRestore in transactionsToRestore)
		{
			Log.Debug(this, "Restoring purchase of {0}", transactionToRestore.StoreProduct.SKU);
			RestoreTransaction(transactionToRestore);
		}

		NotifyRestorePurchasesComplete();
	}

	/// <summary>
	/// Applies the same local effects as a new purchase, including currency grants, but logs no
	/// analytics event and shows no per-item message.
	/// </summary>
	private void RestoreTransaction(StoreProductPurchaseTransaction transactionToRestore)
	{
		SetIsPurchased(transactionToRestore.StoreProduct);
		ProcessSDKProductTypePurchases(transactionToRestore.StoreProduct);
		FireOnTryPurchase(transactionToRestore.StoreProduct, true);
	}

	/// <summary>
	/// Ends the restore with the handler's message instead of the completion message.
	/// </summary>
	private void ProductStoreHandler_RestorePurchases_TransactionsToRestoreNotLoaded(string message)
	{
		_isRestoringProducts = false;
		Log.Debug(this, "Restoring 0 purchases, failed becasue: {0}", message);
		HideActivityDialog();
		MessageBox.Show(message, _productStore.TextKey_TitleErrorGeneric);
	}

	/// <summary>
	/// Hides the dialog, which clears IsProcessing, and shows the restored message whether or not
	/// anything was restored.
	/// </summary>
	private void NotifyRestorePurchasesComplete()
	{
		Log.Debug(this, "Restoring of purchases complete");
		HideActivityDialog();

		MessageBox.Show(_productStore.TextKey_MessagePurchasesRestored);
	}

	#endregion

	#region Try Purchase SKU Request

	/// <summary>
	/// Holds the caller's callback for the one pending store purchase.
	/// </summary>
	private Action<bool> _tryPurchaseStoreProductResultCallback;

	/// <summary>
	/// The field is cleared before the call, so the callback can start another purchase and store a
	/// new callback.
	/// </summary>
	private void FireOnTryPurchaseStoreProductResultCallback(bool result)
	{
		Action<bool> tryPurchaseStoreProductResultCallbackShallowCopy = _tryPurchaseStoreProductResultCallback;
		_tryPurchaseStoreProductResultCallback = null;
		ActionUtils.TryCall(tryPurchaseStoreProductResultCallbackShallowCopy, result);
	}

	/// <summary>
	/// The item passed to OnTryPurchase is either an ItemType or a StoreProduct.
	/// </summary>
	private void FireOnTryPurchase(object item, bool successful)
	{
		ActionUtils.TryCall(OnTryPurchase, item, successful);
	}

	#endregion

	#region Currency Balance

	/// <summary>
	/// A balance that was never set reads as 0.
	/// </summary>
	public int GetCurrencyBalance(CurrencyType currencyType)
	{
		string key = GetCurrencyKey(currencyType);
		int balance = SettingsManager.GetInt(key, 0);
		return balance;
	}

	//Award currency to the player. Increments the balance by the given amount
	public void IncrementCurrencyBalance(CurrencyType currencyType, int increment, CurrencyBalanceChangeReason reason)
	{
		// Adds without any checks and saves; the event receives the new balance and the increment
		// as the delta.
		string key = GetCurrencyKey(currencyType);
		int balance = SettingsManager.GetInt(key, 0);
		balance += increment;

		SettingsManager.SetInt(key, balance);
		SettingsManager.Save(true);

		ActionUtils.TryCall(OnCurrencyBalanceChanged, currencyType, balance, increment, reason);
	}

	public void DecrementCurrencyBalance(CurrencyType currencyType, int decrement)
	{
		// When the balance is too small, the whole remaining balance is taken instead, through a
		// second call that succeeds because balance minus balance is 0. For example, 40 coins and
		// a decrement of 100 leave 0 and report a delta of 40.
		if (!TryDecrementCurrencyBalance(currencyType, decrement, true))
		{
			//REVIEW: Done this way so events are called passing back the amount of currency decremented
			DecrementCurrencyBalance(currencyType, GetCurrencyBalance(currencyType));
		}
	}

	/// <summary>
	/// Spends and saves on success; otherwise it offers a pack larger than the full decrement, not
	/// larger than the shortfall.
	/// </summary>
	public bool TryDecrementCurrencyOrOrPromptForCurrencyPack(CurrencyType currencyType, int decrement, Action<bool> tryPurchaseCurrencyPackResultCallback = null)
	{
		if (TryDecrementCurrencyBalance(currencyType, decrement, true))
		{
			return true;
		}

		ShowGetMoreCurrencyMessageBox(currencyType, decrement, tryPurchaseCurrencyPackResultCallback);
		return false;
	}

	/// <summary>
	/// Refuses without change when the result would drop below 0: 50 minus 60 fails, while 50 minus
	/// 50 leaves 0. Item purchases pass autoSaveSettings false and rely on the save in
	/// SetIsPurchased. OnCurrencyBalanceChanged receives the new balance and the positive amount
	/// spent.
	/// </summary>
	private bool TryDecrementCurrencyBalance(CurrencyType currencyType, int decrement, bool autoSaveSettings = true)
	{
		string key = GetCurrencyKey(currencyType);
		int balance = SettingsManager.GetInt(key, 0);
		int newBalance = balance - decrement;

		if (newBalance < 0)
		{
			return false;
		}

		balance = newBalance;
		SettingsManager.SetInt(key, balance);

		if (autoSaveSettings)
		{
			SettingsManager.Save(true);
		}

		ActionUtils.TryCall(OnCurrencyBalanceChanged, currencyType, balance, decrement, CurrencyBalanceChangeReason.CurrencySpent);
		return true;
	}

	/// <summary>
	/// Coins keep their own key; any other currency uses its upper-cased name, so a value named
	/// Gems would map to BALANCE_GEMS.
	/// </summary>
	private string GetCurrencyKey(CurrencyType currencyType)
	{
		if (currencyType == CurrencyType.Coins)
		{
			return "COIN_BALANCE";
		}

		return string.Format("BALANCE_{0}", currencyType.ToString().ToUpper());
	}

	#endregion

	#region Bonuses and sharalikes

	/// <summary>
	/// Grants an item without spending currency or logging a purchase, while still firing
	/// OnTryPurchase as a success; the variants below use the counted overload, which adds to stock
	/// or sets the level.
	/// </summary>
	public void AwardBonusItem(ItemType itemType)
	{
		SetIsPurchased(itemType);
		FireOnTryPurchase(itemType, true);
	}

	public void AwardBonusItemConsumable(ItemType itemType, int quantity)
	{
		SetIsPurchased(itemType, quantity);
		FireOnTryPurchase(itemType, true);
	}

	public void AwardBonusItemUpgradable(ItemType itemType, int level)
	{
		SetIsPurchased(itemType, level);
		FireOnTryPurchase(itemType, true);
	}

	#endregion

	#region Status

	/// <summary>
	/// Set by RestorePurchases and cleared when the restore's load fails or its transaction list
	/// arrives.
	/// </summary>
	private bool _isRestoringProducts;
	/// <summary>
	/// True from ShowActivityDialog until HideActivityDialog; the load, purchase and restore entry
	/// points refuse to start while it is set.
	/// </summary>
	public bool IsProcessing { get; private set; }

	/// <summary>
	/// True while a load without caller callbacks runs, and it keeps the wait dialog hidden.
	/// </summary>
	public bool IsBackgroundLoadingProducts { get; private set; }
	private bool _hadToLoadProductBeforeRestore;

	/// <summary>
	/// Does nothing while already processing. Background loads set IsProcessing without showing the
	/// dialog.
	/// </summary>
	private void ShowActivityDialog()
	{
		if (IsProcessing)
		{
			return;
		}

		IsProcessing = true;

		if (!IsBackgroundLoadingProducts)
		{
			ActivityDialog.Show("PROMPT_PLEASE_WAIT");
		}
	}

	/// <summary>
	/// Resets both flags in one step, so any completion handler also ends a background load.
	/// </summary>
	private void HideActivityDialog()
	{
		IsProcessing = false;
		IsBackgroundLoadingProducts = false;
		ActivityDialog.Hide();
	}
	#endregion

	#region Helpers

	/// <summary>
	/// Builds the key from category and item; category Weapons and item Sword would give
	/// IS_PURCHASED_ITEM_Weapons_Sword.
	/// </summary>
	private string GetIsPurchasedSettingKey(ItemType itemType)
	{
		return TruncateString(string.Format(SETTING_KEY_IS_ITEM_PURCHASED, itemType.GetCategory(), itemType), PREFERENCE_KEY_MAX_LENGTH_IOS);
	}

	private string GetIsPurchasedTempSettingKey(ItemType itemType)
	{
		return TruncateString(string.Format(SETTING_KEY_IS_ITEM_PURCHASED_TEMP, itemType.GetCategory(), itemType), PREFERENCE_KEY_MAX_LENGTH_IOS);
	}

	/// <summary>
	/// Keeps the first maxLength characters, so keys that agree in those characters map to the same
	/// setting.
	/// </summary>
	private string TruncateString(string value, int maxLength)
	{
		if (value.Length > maxLength)
		{
			return value.Substring(0, maxLength);
		}

		return value;
	}

	#endregion
}
