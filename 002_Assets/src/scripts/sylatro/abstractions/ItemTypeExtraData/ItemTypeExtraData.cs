/*
 * Base for per-item extra data: the constructor throws when the item's extra JSON is null and
 * records the ItemType, and GetExtraData casts an item's ExtraData to T, giving default(T) when
 * the item has no data.
 */
using System.Collections;

public abstract class ItemTypeExtraData
{
  public ItemTypeExtraData(ItemTypeData itemTypeData, Hashtable jsonData)
  {
    if (jsonData == null)
    {
      throw new System.NullReferenceException(string.Format("The extra data field for ItemType {0} is null", itemTypeData.ItemType));
    }

    this.ItemType = itemTypeData.ItemType;
  }

  protected ItemType ItemType { get; private set; }

  public static T GetExtraData<T>(ItemType val)
  {
    var data = val.GetData();

    return data != null ? GetExtraData<T>(data) : default(T);
  }

  public static T GetExtraData<T>(ItemTypeData val)
  {
    return (T)val.ExtraData;
  }
}
