/*
 * Extension methods that read an ItemType's configured data from ItemTypeDataStore, falling back
 * to a default (0, Coins, empty string, None, false) when the item has no loaded data. Level
 * getters index Levels directly, so levelIndex must lie from 0 to the level count minus one.
 * Purchase state comes from PurchaseManager.
 */
using System;
using System.Linq;

public static class ItemTypeExtensions
{
  public static ItemType[] GetItemsInCategory(ItemTypeCategory category)
  {
    var values = (ItemType[])Enum.GetValues(typeof(ItemType));
    // Each enum value is looked up in the store; before loading every category reads None, so
    // asking for None then returns every value.
    var items = values.Where(i => i.GetCategory() == category).ToArray();
    return items;
  }

  public static ItemTypeData GetData(this ItemType itemType)
  {
    return ItemTypeDataStore.GetItemTypeData(itemType);
  }

  public static int GetCost(this ItemType itemType, int levelIndex = 0)
  {
    var data = itemType.GetData();
    // An index outside Levels throws IndexOutOfRangeException, including index 0 on an item with
    // no levels.
    return data != null ? data.Levels[levelIndex].Cost : 0;
  }

  public static CurrencyType GetCurrencyType(this ItemType itemType, int levelIndex = 0)
  {
    var data = itemType.GetData();
    return data != null ? data.Levels[levelIndex].CurrencyType : CurrencyType.Coins;
  }

  public static string GetName(this ItemType itemType, int levelIndex = 0)
  {
    var data = itemType.GetData();
    return data != null ? data.Levels[levelIndex].Name : string.Empty;
  }

  public static string GetDescription(this ItemType itemType, int levelIndex = 0)
  {
    var data = itemType.GetData();
    return data != null ? data.Levels[levelIndex].Description : string.Empty;
  }

  public static bool HasDescription(this ItemType itemType, int levelIndex = 0)
  {
    return !string.IsNullOrEmpty(itemType.GetDescription(levelIndex));
  }

  public static IconType GetIcon(this ItemType itemType, int levelIndex = 0)
  {
    var data = itemType.GetData();
    return data != null ? data.Levels[levelIndex].Icon : IconType.None;
  }

  public static bool GetIsUpgradable(this ItemType itemType)
  {
    var data = itemType.GetData();
    return data != null ? data.IsUpgradable : false;
  }

  public static int GetUpgradeLevelsCount(this ItemType itemType)
  {
    var data = itemType.GetData();
    return data != null ? data.Levels.Length : 0;
  }

  public static ItemTypeCategory GetCategory(this ItemType itemType)
  {
    var data = itemType.GetData();
    return data != null ? data.Category : ItemTypeCategory.None;
  }

  public static bool GetIsConsumable(this ItemType itemType)
  {
    var data = itemType.GetData();
    return data != null ? data.IsConsumable : false;
  }

  public static bool HasCategory(this ItemType itemType)
  {
    return !(itemType.GetCategory() == ItemTypeCategory.None);
  }


  public static bool GetIsPurchasedOrFullyUpgraded(this ItemType itemType)
  {
    // consumables return false (because they're allowed to be purchased more than once)
    if ( itemType.GetIsConsumable() )
    {
      return false;
    }

    if ( itemType.GetIsUpgradable() )
    {
      // For upgradable items the level count is passed as the level argument, e.g. 3 for a
      // three-level item.
      return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(itemType, itemType.GetUpgradeLevelsCount());
    }

    return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(itemType);
  }

  public static int GetNextUpgradeLevel(this ItemType itemType)
  {
    if ( itemType.GetIsUpgradable() ) {
      // One past the purchased level, capped at the level count: with 3 levels, purchased level 1
      // gives 2 and purchased level 3 gives min(3, 4) = 3; non-upgradable items give 0.
      return UnityEngine.Mathf.Min(itemType.GetUpgradeLevelsCount(), SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(itemType) + 1);
    }

    return 0;
  }
}
