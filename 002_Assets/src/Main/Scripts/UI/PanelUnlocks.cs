using System;
using System.Linq;
using ZensaLor;
using UnityEngine;

public class PanelUnlocks : MonoBehaviour
{
	public Action OnShow;

	public Action OnHide;

	public UIRoot _uiRoot;

	public ButtonUnlockStoreProduct[] _buttonUnlocks;

	public GameObject _containerBackground;

	public Collider _containerBackgroundCollider;

	public GoAnimator _goAnimator;

	private UIWidgetAlphaList _alphaList;

	public bool IsShowing { get; private set; }
	public bool IsEnabled 
	{ 
		// A missing key counts as 1, so unlocks are on by default.
		get { return SettingsManager.GetInt("MAIN_MENU_UNLOCKS_AVAILABLE", 1) == 1; } 
	}
	
	public float BackgroundAlpha
	{
		get { return _alphaList.Alpha; }
		set { _alphaList.Alpha = value; }
	}

	private bool _hasSetDefaults;

	private UIPanel _uiPanel;

	/// <summary>
	/// Must run before BackgroundAlpha is used. It subscribes even when disabled so a later
	/// settings change can bring the panel in.
	/// </summary>
	public void Initialize()
	{
		Log.Debug(this, "Initialize()");

		_uiPanel = GetComponent<UIPanel>();
		_alphaList = new UIWidgetAlphaList(1f, _containerBackground);

		SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;

		if (!IsEnabled)
		{
			return;
		}

		LoadProducts();
	}

	/// <summary>
	/// With cached products it reloads them. Only the second callback falls back to waiting for
	/// OnStoreProductsLoaded.
	/// </summary>
	private void LoadProducts()
	{
		Log.Debug(this, "LoadProducts() - HasCachedProducts: {0}", SingletonMonoBehaviour<PurchaseManager>.instance.HasCachedProducts);

		// If we have cached products, fetch them again to verify we have them.  This will help prevent any issues from updated products.
		if (SingletonMonoBehaviour<PurchaseManager>.instance.HasCachedProducts)
		{
			SingletonMonoBehaviour<PurchaseManager>.instance.LoadProducts(LoadProducts, () => {

				// If this time around the products still fails to load, we won't show the panel.
				PurchaseManager.OnStoreProductsLoaded += PurchaseManager_OnStoreProductsLoaded;

			});

			return;
		}

		PurchaseManager.OnStoreProductsLoaded += PurchaseManager_OnStoreProductsLoaded;
	}

	/// <summary>
	/// One missing SKU aborts the loop and hides the panel. With buttons configured, storeProducts
	/// must not be null.
	/// </summary>
	private void LoadProducts(StoreProduct[] storeProducts)
	{
		Log.Debug(this, "LoadProducts({0})", storeProducts == null ? "null" : storeProducts.Length.ToString());

		var success = true;
		var allItemsUnlocked = true;

		if (!IsEnabled)
		{
			HideFinal();
			return;
		}

		foreach (var buttonUnlock in _buttonUnlocks)
		{
			// SKU matching ignores case.
			var storeProduct = storeProducts.Where(i => String.Compare(buttonUnlock._storeProductSKU, i.SKU, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();

			if (storeProduct == null)
			{
				Log.Error(this, "Unable to find store product matching SKU {0} for main menu unlocks", buttonUnlock._storeProductSKU);
				success = false;
				break;
			}

			buttonUnlock.Initialize(storeProduct);

			if (!buttonUnlock.IsUnlocked)
			{
				allItemsUnlocked = false;
			}

		}

		// If something has failed to load, disable this panel.
		// If all of the items are already unlocked, disable this panel.
		if (!success || allItemsUnlocked)
		{
			gameObject.SetActive(false);
			return;
		}

		// Setup is successfull...  Lets make sure this panel is in its default state.

		var initialDefaults = !_hasSetDefaults;

		// Position is set to off screen by hiding it under the right hand menu (camera is facing in the wrong orientation relative to this panel
		// Initial positioning
		if (!_hasSetDefaults)
		{
			_hasSetDefaults = true;
			// Example: active width 1024 and a label at x -150 give 512 + 150 = 662.
			var defaultPositionX = _uiRoot.GetActiveWidth() / 2 + Mathf.Abs(_buttonUnlocks[0]._labelName.transform.localPosition.x);
			transform.SetLocalPosition(defaultPositionX, float.PositiveInfinity, float.PositiveInfinity);

			BackgroundAlpha = 0f;
			_goAnimator.SetDefaults();
		}

		// Show me.  I'm ready to slide!
		gameObject.SetActive(true);

		// Only on the first successful load is the panel pushed one more screen width right before
		// SlideInStart plays. Later settings refreshes skip this.
		if (initialDefaults)
		{
			transform.SetLocalPosition(transform.localPosition.x + _uiRoot.GetActiveWidth(), float.PositiveInfinity, float.PositiveInfinity);
			_goAnimator.TryPlayAnimation("SlideInStart", true);
		}
	}

	private void SettingsUpdateManager_OnSettingsUpdated()
	{
		Log.Debug(this, "SettingsUpdateManager_OnSettingsUpdated()");

		if (IsEnabled)
		{
			LoadProducts();
		}
		else
		{
			HideFinal();
		}
	}


	private void PurchaseManager_OnStoreProductsLoaded(StoreProduct[] storeProducts)
	{
		// Unsubscribe first so one subscription handles one load.
		PurchaseManager.OnStoreProductsLoaded -= PurchaseManager_OnStoreProductsLoaded;

		LoadProducts(storeProducts);
	}

	public void Show()
	{
		if (IsShowing)
		{
			return;
		}

		// The background collider is enabled only while the panel is showing.
		_containerBackgroundCollider.enabled = true;
		IsShowing = true;
		_goAnimator.TryPlayAnimation("Show", false);

		ActionUtils.TryCall(OnShow);
	}

	public void Hide()
	{
		if (!IsShowing)
		{
			return;
		}

		_containerBackgroundCollider.enabled = false;
		IsShowing = false;

		// The hide is final only when every item is unlocked. Otherwise the panel stays active and
		// the Show animation is replayed with its flag set.
		var anyLocked = _buttonUnlocks.Where(i => i.IsUnlocked == false).Count() > 0;

		HideInternal(!anyLocked);

		ActionUtils.TryCall(OnHide);
	}

	private void HideInternal(bool final)
	{
		if (!final)
		{
			_goAnimator.TryPlayAnimation("Show", true);
			return;
		}

		_goAnimator.TryPlayAnimation("HideFinal", false, (a) => {
			gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// An animation can only play when the object is active in the hierarchy. Otherwise it is
	/// deactivated directly.
	/// </summary>
	private void HideFinal()
	{
		IsShowing = false;
		if (gameObject.activeInHierarchy)
		{
			HideInternal(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
