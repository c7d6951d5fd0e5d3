/// <summary>
/// Store product kinds with explicit values 0 to 6. Each carries a StoreProductType attribute:
/// NonConsumable for most, and a CurrencyType for Coins and Gems.
/// </summary>
public enum StoreProductType
{
    [StoreProductType(StoreProductPurchaseType.NonConsumable)]
    RemoveAds = 0,

    [StoreProductType(CurrencyType.Coins)]
    Coins = 1,

    [StoreProductType(CurrencyType.Gems)]
    Gems = 2,

    [StoreProductType(StoreProductPurchaseType.NonConsumable)]
    CoinDoubler = 3,

    [StoreProductType(StoreProductPurchaseType.NonConsumable)]
    UnlockAllAreas = 4,

    [StoreProductType(StoreProductPurchaseType.NonConsumable)]
    UnlockAllSkills = 5,

    [StoreProductType(StoreProductPurchaseType.NonConsumable)]
    UnlockAllPowerups = 6
}
