/// <summary>
/// Whether a store product is consumable or non-consumable.
/// </summary>
public enum StoreProductPurchaseType
{
	Consumable,
	NonConsumable
}
