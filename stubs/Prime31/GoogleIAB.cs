// Stand-in for Prime31's Google Play billing plug-in (GoogleIAB): answers unpaid; products load, purchases fail as cancelled.
using System;
using System.Collections.Generic;
using Prime31;

public class GooglePurchase
{
    public enum GooglePurchaseState { Purchased, Canceled, Refunded }

    public string productId;
    public string orderId;
    public string signature;
    public string originalJson;
    public GooglePurchaseState purchaseState;

    public override string ToString()
    {
        return string.Format("<GooglePurchase> productId: {0}, orderId: {1}, purchaseState: {2}", productId, orderId, purchaseState);
    }
}

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string description;
    public string price;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string, int> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
    internal static void RaisePurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
    internal static void RaisePurchaseFailed(string m, int code) { if (purchaseFailedEvent != null) purchaseFailedEvent(m, code); }
    internal static void RaiseConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
    internal static void RaiseConsumeFailed(string m) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(m); }
}

public static class GoogleIAB
{
    public const int UserCancelledResponse = -1005;
    static GooglePurchase s_nextPurchase;
    static List<GooglePurchase> s_owned = new List<GooglePurchase>();

    public static bool IsLogging { get; private set; }
    public static bool IsBound { get; private set; }
    public static bool AutoVerifySignatures { get; private set; }

    public static void enableLogging(bool shouldEnable) { IsLogging = shouldEnable; }

    /// <summary>
    /// publicKey is ignored and billing is always reported as supported, where the real plug-in
    /// binds to Play billing and may report it unsupported.
    /// </summary>
    public static void init(string publicKey)
    {
        IsBound = true;
        P31NextFrame.Call(GoogleIABManager.RaiseBillingSupported);
    }

    public static void setAutoVerifySignatures(bool shouldVerify) { AutoVerifySignatures = shouldVerify; }

    public static void unbindService() { IsBound = false; }

    /// <summary>
    /// Every SKU, known to the store or not, gets made-up details and a fixed $0.99 price instead
    /// of the store's own.
    /// </summary>
    public static void queryInventory(string[] skus)
    {
        var purchases = new List<GooglePurchase>(s_owned);
        var infos = new List<GoogleSkuInfo>();
        foreach (var sku in skus)
            infos.Add(new GoogleSkuInfo { productId = sku, title = sku, description = "Google Play product " + sku, price = "$0.99" });
        P31NextFrame.Call(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos));
    }

    /// <summary>
    /// No purchase screen appears. The purchase fails as user-cancelled unless one was queued by
    /// SimulateNextPurchaseSucceeds, and the sku is not checked against the store.
    /// </summary>
    public static void purchaseProduct(string sku)
    {
        var purchase = s_nextPurchase;
        s_nextPurchase = null;
        if (purchase == null)
        {
            P31NextFrame.Call(() => GoogleIABManager.RaisePurchaseFailed("User canceled. (response: -1005:User cancelled)", UserCancelledResponse));
            return;
        }
        if (purchase.productId == null) purchase.productId = sku;
        s_owned.Add(purchase);
        P31NextFrame.Call(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
    }

    public static void consumeProduct(string sku)
    {
        var owned = s_owned.Find(p => string.Equals(p.productId, sku, StringComparison.OrdinalIgnoreCase));
        if (owned == null)
        {
            P31NextFrame.Call(() => GoogleIABManager.RaiseConsumeFailed("Item not owned: " + sku));
            return;
        }
        s_owned.Remove(owned);
        P31NextFrame.Call(() => GoogleIABManager.RaiseConsumeSucceeded(owned));
    }

    // For tests only; nothing in the game, the start or a setting calls it: the next purchaseProduct succeeds with this purchase.
    public static void SimulateNextPurchaseSucceeds(GooglePurchase purchase)
    {
        s_nextPurchase = purchase;
    }
}
