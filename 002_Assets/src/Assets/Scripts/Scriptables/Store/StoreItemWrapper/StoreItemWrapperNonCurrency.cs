/// <summary>
/// Base for store entries that are actions rather than priced items. ButtonText supplies the label
/// shown in place of a price.
/// </summary>
public abstract class StoreItemWrapperNonCurrency : StoreItemWrapper {
    public override int Cost {
        get {
            // cost is zero for things like restore purchases
            return 0;
        }
    }

    public override CurrencyType CurrencyType {
        get {
            // Reported only to satisfy the base class, since the cost is always zero.
            return CurrencyType.Coins;
        }
    }

    public abstract string ButtonText {
        get;
    }

    public override bool IsPurchased {
        get {
            // always return false for things like restore purchases
            return false;
        }
    }
}
