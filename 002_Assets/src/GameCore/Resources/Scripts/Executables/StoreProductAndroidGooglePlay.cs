/*
 * Wraps a Google Play SKU listing as a StoreProduct. The base class parses the product id, and the
 * price is taken from the listing.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class StoreProductAndroidGooglePlay : StoreProduct
{
    /// <summary>
    /// Captures the text before a final whitespace-plus-parentheses suffix; text without that
    /// suffix is returned unchanged.
    /// </summary>
    private const string REGEX_BYE_BYE_CRUD = @"(.+)(\s+\(.+\))$";

    private string _title,
                    _description;

    /// <summary>
    /// Base construction runs first, so SKU parsing happens before the title and description are
    /// stored.
    /// </summary>
    public StoreProductAndroidGooglePlay(GoogleSkuInfo googleSkuInfo) : base(googleSkuInfo.productId)
    {
        this.GoogleSkuInfo = googleSkuInfo;
        _title = StripGoogleCrudFromText(googleSkuInfo.title);
        _description = StripGoogleCrudFromText(googleSkuInfo.description);
    }

    public GoogleSkuInfo GoogleSkuInfo { get; private set; }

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
        get { return GoogleSkuInfo.price; }
    }

    private static string StripGoogleCrudFromText(string googleText)
    {
        // e.g. turns "24 Flags Many Places Puzzle (24 Flags Many Places Puzzle)" into "24 Flags Many Places Puzzle"
        Match match = Regex.Match(googleText, REGEX_BYE_BYE_CRUD);
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        return googleText;
    }
}
