/// <summary>
/// Why a currency balance changed: earned, bought or spent.
/// </summary>
public enum CurrencyBalanceChangeReason
{
    CurrencyEarned = 0,
    CurrencyBought = 1,
    CurrencySpent = 2,
}
