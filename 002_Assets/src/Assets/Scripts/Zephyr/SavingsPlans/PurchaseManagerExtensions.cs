// Game-specific purchase hooks: a bought coin doubler store product unlocks the CoinDoubler item the game over screen checks.
public static class PurchaseManagerExtensions
{
	public static void Initialize()
	{
		PurchaseManager.OnTryPurchase -= PurchaseManager_OnTryPurchase;
		PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
	}

	private static void PurchaseManager_OnTryPurchase(object item, bool successful)
	{
		StoreProduct storeProduct = item as StoreProduct;
		if (successful && storeProduct != null && storeProduct.StoreProductType == StoreProductType.CoinDoubler
			&& !PurchaseManager.instance.GetIsPurchased(ItemType.CoinDoubler))
		{
			Log.Debug(typeof(PurchaseManagerExtensions), "Coin doubler store product {0} bought, unlocking {1}", storeProduct.SKU, ItemType.CoinDoubler);
			PurchaseManager.instance.SetIsPurchased(ItemType.CoinDoubler);
		}
	}
}
