/*
 * Defines the remove-ads product: its SKU is the application prefix plus the RemoveAds type name,
 * which the base parser reads as quantity 1. Title and description are localized, and the price is
 * always "0".
 */
using UnityEngine;

public class RemoveAdsStoreProduct : StoreProduct
{
    public RemoveAdsStoreProduct() : base("zombitsu" + StoreProductType.RemoveAds.ToString())
    {
    }

    public override string Title
    {
        get { return SingletonMonoBehaviour<LocalizationManager>.instance.Get("PRODUCT_REMOVE_ADS_NAME"); }
    }

    public override string Description
    {
        get { return SingletonMonoBehaviour<LocalizationManager>.instance.Get("PRODUCT_REMOVE_ADS_DESC"); }
    }

    public override string Price
    {
        get { return "0"; }
    }
}
