/*
 * Base for store products. The constructor tests the SKU against each StoreProductType in enum
 * order and records the first matching type, a quantity, and whether the quantity was given in
 * thousands. Subclasses supply title, description and price.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public abstract class StoreProduct
{
    private static string _applicationIdentifier;
    private static StoreProductType[] _storeProductTypes;
    /// <summary>
    /// The format slots take the application prefix and a type name. Group 1 is the type, group 2
    /// the optional digits, and group 4 the optional k at the end. Example: the prefix plus
    /// "Coins5k" gives Coins, 5000 and QuantityInK true.
    /// </summary>
    private static string PRODUCT_ID_REGEX = "{0}({1})(([0-9]+)?)(k?$)";

    public StoreProduct(string SKU)
    {
        // The static cache is filled on first construction and reused afterwards.
        PrepareStaticReferenceVariables();

        this.SKU = SKU;
        IsValid = GenerateAndValidate(SKU);
    }

    public int Quantity { get; private set; }
    protected bool QuantityInK { get; private set; }
    public string SKU { get; private set; }
    public StoreProductType StoreProductType { get; private set; }
    public bool IsValid { get; protected set; }

    public abstract string Title { get; }
    public abstract string Description { get; }
    public abstract string Price { get; }

    private bool GenerateAndValidate(string SKU)
    {
        foreach (StoreProductType storeProductType in _storeProductTypes)
        {
            string Pattern = string.Format(PRODUCT_ID_REGEX, _applicationIdentifier, storeProductType);
            Match match = Regex.Match(SKU, Pattern, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // No digits means quantity 1, as for the remove-ads SKU.
                int Quantity = 1;
                if (match.Groups[2].Length > 0)
                {
                    Quantity = int.Parse(match.Groups[2].Value);
                    // A trailing k with no digits is ignored, since this check only runs when
                    // digits were found.
                    if (match.Groups[4].Value.ToLower() == "k")
                    {
                        QuantityInK = true;
                        Quantity *= 1000;
                    }
                }

                StoreProductType = storeProductType;
                this.Quantity = Quantity;
                Log.Debug(this, "Identified StoreProduct of type {0} and quantity {1} from SKU {2}", storeProductType, Quantity, SKU);
                return true;
            }
        }

        Log.Debug(this, "Unable to identify product with SKU {0}", SKU);
        return false;
    }

    private void PrepareStaticReferenceVariables()
    {
        if (_applicationIdentifier == null)
        {
            _applicationIdentifier = "zombitsu";
        }

        if (_storeProductTypes == null)
        {
            _storeProductTypes = (StoreProductType[])System.Enum.GetValues(typeof(StoreProductType));
        }
    }

    public override string ToString()
    {
        return string.Format("[StoreProduct: Title={0}, Description={1}, Price={2}, Quantity={3}, SKU={4}, StoreProductType={5}, IsValid={6}]", Title, Description, Price, Quantity, SKU, StoreProductType, IsValid);
    }
}
