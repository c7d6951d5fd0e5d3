/*
 * Parses powerup-only extra fields, a preload cost and its currency, from an item type's JSON
 * table. Extension methods return that data for an item type or its data. The static parser
 * returns null for every category except Powerup.
 */
using System;
using System.Collections;

/// <summary>
/// Powerup item type extra data
/// </summary>
public class ItemTypePowerupExtraData : ItemTypeExtraData
{
    public ItemTypePowerupExtraData(ItemTypeData itemTypeData, Hashtable jsonData) : base(itemTypeData, jsonData)
    {
        // Each read assigns key first, so when a read throws, the wrapping exception names the key
        // that failed.
        string key = null;

        try
        {
            PreloadCost = jsonData.GetValueAsInteger(key = "PreloadCost", 0, true);
            PreloadCurrencyType = jsonData.GetValueAsEnum<CurrencyType>(key = "PreloadCurrencyType", CurrencyType.Coins, false);
        }
        catch (Exception ex)
        {
            throw new Exception(string.Format("Error parsing {0} json on key '{1}'", this.GetType().Name, key), ex);
        }
    }

    public static object ParseItemTypeDataExtraData(ItemTypeData itemTypeData, Hashtable extraDataJSON)
    {
        if(itemTypeData.Category != ItemTypeCategory.Powerup)
        {
            return null;
        }

        return new ItemTypePowerupExtraData(itemTypeData, extraDataJSON);
    }

    public int PreloadCost { get; private set; }
    public CurrencyType PreloadCurrencyType { get; private set; }
}

/// <summary>
/// Extensions for getting the pickup powerup extra data
/// </summary>
public static class ItemTypePowerupExtraDataExtensios
{
    /// <summary>
    /// Both overloads delegate to the shared generic extra-data lookup for this type.
    /// </summary>
    public static ItemTypePowerupExtraData GetPowerupExtraData(this ItemType val)
    {
        return ItemTypeExtraData.GetExtraData<ItemTypePowerupExtraData>(val);
    }

    public static ItemTypePowerupExtraData GetPowerupExtraData(this ItemTypeData val)
    {
        return ItemTypeExtraData.GetExtraData<ItemTypePowerupExtraData>(val);
    }
}
