using UnityEngine;
using System.Reflection;

/// <summary>
/// Each call reflects over the enum field. A value without the attribute is non-consumable, not
/// currency, and reports Coins.
/// </summary>
public static class StoreProductTypeExtensions
{
    /// <summary>
    /// Gets a bool indicating whether this item is consumable.
    /// </summary>
    /// <returns><c>true</c> if this instance is consumable; otherwise, <c>false</c>.</returns>
    /// <param name="val">This item type.</param>    
    public static bool GetIsConsumable(this StoreProductType val)
    {
        return GetPurchaseType(val) == StoreProductPurchaseType.Consumable;
    }

    /// <summary>
    /// Gets the purchase type of this store product type instance as StoreProductPurchaseType.
    /// </summary>
    /// <returns>The purchase type.</returns>
    /// <param name="val">Store product type for this instance.</param>
    public static StoreProductPurchaseType GetPurchaseType(this StoreProductType val)
    {
        // val must be a named member. For any other value GetField returns null, and the call then
        // throws NullReferenceException.
        StoreProductTypeAttribute[] attributes = (StoreProductTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(StoreProductTypeAttribute), false);

        return attributes.Length > 0 ? attributes[0].PurchaseType : StoreProductPurchaseType.NonConsumable;
    }

    /// <summary>
    /// Gets the is currency type of this store product type instance as bool.
    /// </summary>
    /// <returns><c>true</c>, if is currency type was gotten, <c>false</c> otherwise.</returns>
    /// <param name="val">Store product type for this instance.</param>
    public static bool GetIsCurrencyType(this StoreProductType val)
    {
        StoreProductTypeAttribute[] attributes = (StoreProductTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(StoreProductTypeAttribute), false);

        return attributes.Length > 0 ? attributes[0].IsCurrencyType : false;
    }

    /// <summary>
    /// Gets the type of the currency of this store product type instance as CurrencyType.
    /// </summary>
    /// <returns>The currency type.</returns>
    /// <param name="val">Store product type for this instance.</param>
    public static CurrencyType GetCurrencyType(this StoreProductType val)
    {
        StoreProductTypeAttribute[] attributes = (StoreProductTypeAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(StoreProductTypeAttribute), false);

        // Without the attribute this returns Coins, so check GetIsCurrencyType first.
        return attributes.Length > 0 ? attributes[0].CurrencyType : CurrencyType.Coins;
    }
}
