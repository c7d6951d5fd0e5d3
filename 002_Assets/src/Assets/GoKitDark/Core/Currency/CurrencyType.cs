/// <summary>
/// Two currencies, Coins 0 and Gems 1; an unset value reads Coins.
/// </summary>
public enum CurrencyType
{
    Coins = 0,
    Gems = 1,
}
