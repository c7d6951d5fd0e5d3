/*
 * Shows one purchasable store product in the unlocks panel and switches it to a purchased look
 * once PurchaseManager reports it owned. Initialize stores the product and reads its purchase
 * state. While enabled, the button listens to PurchaseManager.OnTryPurchase and refreshes itself
 * when a successful purchase matches its SKU.
 */
using UnityEngine;
using System;

/// <summary>
/// An individual item in a store, in the unlockables menu.
/// </summary>
public class ButtonUnlockStoreProduct : MonoBehaviour
{
    public PanelUnlocks _parent;
    public string _storeProductSKU;
    public IconType _defaultIconType;
    public Vector2 _iconMaxDimensions;
    public UILabel _labelName;
    public UILabel _labelCost;
    public UISprite _icon;
    private StoreProduct _storeProduct;
    public Color _labelColorPurchased = Color.black;

    public bool IsUnlocked { get; private set; }

    public void Initialize(StoreProduct storeProduct)
    {
        _storeProduct = storeProduct;
        Refresh();
    }

    public void Refresh()
    {
        Refresh(PurchaseManager.instance.GetIsPurchased(_storeProduct));
    }

    private void Refresh(bool isUnlocked)
    {
        IsUnlocked = isUnlocked;

        // Disabling the collider stops further clicks once the product is owned.
        collider.enabled = !isUnlocked;
        _labelName.text = _storeProduct.Title;
        _icon.ChangeSprite(_defaultIconType, _iconMaxDimensions);
        _icon.alpha = isUnlocked ? .5f : 1f;

        if (isUnlocked)
        {
            // An owned product needs no more purchase events, so it stops listening; OnEnable
            // still subscribes again on the next enable.
            PurchaseManager.OnTryPurchase -= PurchaseManager_OnTryPurchase;
            _labelName.color = _labelColorPurchased;
            _labelCost.color = _labelColorPurchased;
            _labelCost.LocalizeText("MENU_STORE_BUTTON_PURCHASED");
            transform.PunchLocalScale(.3f, 1.2f);
        }
        else
        {
            _labelCost.text = _storeProduct.Price;
        }
    }

    private void Button_OnClick()
    {
        // A click only buys when the parent panel is already showing; otherwise the first click
        // just opens the panel.
        if (_parent.IsShowing)
        {
            PurchaseManager.instance.TryPurchase(_storeProduct);
        }
        else
        {
            _parent.Show();
        }
    }

    #region OnEnable/OnDisable
    private void OnEnable()
    {
        PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
    }

    private void OnDisable()
    {
        PurchaseManager.OnTryPurchase -= PurchaseManager_OnTryPurchase;
    }
    #endregion

    #region PurchaseManager events
    private void PurchaseManager_OnTryPurchase(object item, bool success)
    {
        if(success)
        {
            StoreProduct storeProduct = item as StoreProduct;
            // Matches against the inspector SKU, ignoring case, rather than against _storeProduct.
            // Failed attempts and items that are not a StoreProduct are ignored.
            if (storeProduct != null && string.Compare(storeProduct.SKU, _storeProductSKU, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                Refresh(success);
            }
        }
    }
    #endregion
}
