/*
 * Registers the parsers that turn an item type's raw Hashtable extra data into an object; the
 * powerup parser is the only one listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static partial class SylatroConfiguration
{
    public static readonly IEnumerable<Func<ItemTypeData, Hashtable, object>> ItemTypeDataExtraDataHandlers =
        new Func<ItemTypeData, Hashtable, object>[] { ItemTypePowerupExtraData.ParseItemTypeDataExtraData };
}
