/*
 * Tags StoreProductType enum fields. One constructor sets a purchase type; the other marks a
 * currency and also sets the purchase type to Consumable.
 */
using UnityEngine;
using System;

/// <summary>
/// Store product type attribute. Sets flags for various states and conditions.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class StoreProductTypeAttribute : Attribute
{
    public StoreProductTypeAttribute(StoreProductPurchaseType purchaseType)
    {
        PurchaseType = purchaseType;
        // CurrencyType keeps its default here, so read it only when IsCurrencyType is true.
        IsCurrencyType = false;
    }

    public StoreProductTypeAttribute(CurrencyType currencyType)
    {
        CurrencyType = currencyType;
        IsCurrencyType = true;
        PurchaseType = StoreProductPurchaseType.Consumable;
    }

    public StoreProductPurchaseType PurchaseType { get; private set; }
    public CurrencyType CurrencyType { get; private set; }
    public bool IsCurrencyType { get; private set; }
}
