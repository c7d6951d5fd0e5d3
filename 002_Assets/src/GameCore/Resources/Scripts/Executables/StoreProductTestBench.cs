/*
 * Supplies a StoreProduct whose display data comes from local sources rather than a store listing.
 * The base class parses the SKU first. The constructor then fills title and description from
 * localization and picks a random price.
 */
using UnityEngine;

public class StoreProductTestBench : StoreProduct
{
    private string _title;
    private string _description;
    private string _price;

    public StoreProductTestBench(string SKU, string title) : base(SKU)
    {
        // Base construction has already parsed the SKU, so StoreProductType and Quantity are set
        // before these calls read them. The title argument serves as a localization key.
        _title = GetFormattedTitle(title);
        _description = GetFormattedDescription("Description");
        // The price is chosen once per instance from five fixed strings and does not depend on
        // product type or quantity.
        _price = _randomPrices[Random.Range(0, _randomPrices.Length)];
    }

    /// <summary>
    /// Static field initializers run before the first instance is built, so the constructor can
    /// index this array.
    /// </summary>
    private static string[] _randomPrices = {"$0.99", "$1.99", "$2.99", "$3.99", "$19.99"};

    public override string Title
    {
        get { return _title; }
    }

    public override string Description
    {
        get { return _description; }
    }

    public override string Price
    {
        get { return _price; }
    }

    protected string GetFormattedTitle(string localizationKey)
    {
        string title = "Unknown Title";
        // Coins and Gems titles come from the quantity-based number keys and ignore
        // localizationKey; any other type uses the key as given.
        if (StoreProductType == StoreProductType.Coins)
        {
            // QuantityInK tells GetNumber whether the SKU used the k suffix; e.g. a Coins5k SKU
            // passes 5000 and true.
            title = SingletonMonoBehaviour<LocalizationManager>.instance.GetNumber(Quantity,
                                                                                   QuantityInK,
                                                                                   "COINS_SINGULAR",
                                                                                   "COINS_PLURAL",
                                                                                   "COINS_THOUSANDS");
        }
        else if (StoreProductType == StoreProductType.Gems)
        {
            title = SingletonMonoBehaviour<LocalizationManager>.instance.GetNumber(Quantity,
                                                                                   QuantityInK,
                                                                                   "GEMS_SINGULAR",
                                                                                   "GEMS_PLURAL",
                                                                                   "GEMS_THOUSANDS");
        }
        else
        {
            title = SingletonMonoBehaviour<LocalizationManager>.instance.Get(localizationKey);
        }

        return title;
    }

    protected string GetFormattedDescription(string localizationKey)
    {
        string description = "Unknown Description";

        if (StoreProductType == StoreProductType.Coins)
        {
            // Unlike the title, this always passes false for the thousands flag, even for k-suffix
            // SKUs.
            description = SingletonMonoBehaviour<LocalizationManager>.instance.GetNumber(Quantity,
                                                                                         false,
                                                                                         "COINS_SINGULAR",
                                                                                         "COINS_PLURAL",
                                                                                         "COINS_THOUSANDS");
        }
        else if (StoreProductType == StoreProductType.Gems)
        {
            description = SingletonMonoBehaviour<LocalizationManager>.instance.GetNumber(Quantity,
                                                                                         false,
                                                                                         "GEMS_SINGULAR",
                                                                                         "GEMS_PLURAL",
                                                                                         "GEMS_THOUSANDS");
        }
        else
        {
            // Other types look up the constructor's fixed "Description" key.
            description = SingletonMonoBehaviour<LocalizationManager>.instance.Get(localizationKey);
        }

        return description;
    }
}
