/*
 * Parses one item's JSON object into its type, category, consumable flag, levels and optional
 * extra data in three guarded stages. A failure at any stage logs the key or index being read and
 * returns early, leaving IsValid false; IsValid becomes true only after all three stages succeed.
 * The extra data comes from the first configured handler that returns a non-null object.
 */
using UnityEngine;
using System.Collections;

public class ItemTypeData
{
  public class Level
  {
    private Level()
    {

    }

    public string Name { get; private set; }
    public string Description { get; private set; }
    public int Cost { get; private set; }
    public CurrencyType CurrencyType { get; private set; }
    public IconType Icon { get; private set; }

    /// <summary>
    /// currentKey is an out parameter, so each key written before a read stays visible to the
    /// caller if that read throws, letting the caller's error log name the failing key.
    /// </summary>
    public static Level FromHashTable(Hashtable levelData, out string currentKey)
    {
      Level l = new Level();
      l.Name = SingletonMonoBehaviour<LocalizationManager>.instance.GetWithLineFeeds((string)levelData[currentKey = "Name"]);
      l.Description = SingletonMonoBehaviour<LocalizationManager>.instance.GetWithLineFeeds((string)levelData[currentKey = "Description"]);
      l.Cost = levelData.GetValueAsInteger(currentKey = "Cost", 0);
      l.CurrencyType = levelData.GetValueAsEnum<CurrencyType>(currentKey = "CurrencyType", global::CurrencyType.Coins);
      l.Icon = levelData.GetValueAsEnum<IconType>(currentKey = "Icon", IconType.None);
      return l;
    }
  }

  public ItemTypeData(Hashtable jsonData)
  {
    this.IsValid = false;

    // this is to keep track of which keys cause assertions so we can create debug messages with the key
    string currentKey = null;
    ArrayList jsonLevels = null;
    Hashtable jsonExtraData = null;
    try
    {
      this.ItemType = jsonData.GetValueAsEnum<global::ItemType>(currentKey = "ItemType", global::ItemType.None);
      this.Category = jsonData.GetValueAsEnum<ItemTypeCategory>(currentKey = "Category", ItemTypeCategory.None);
      // A direct cast: a missing key unboxes null and a non-bool value fails the cast, and both
      // exceptions are caught below.
      this.IsConsumable = (bool)jsonData[currentKey = "IsConsumable"];
      jsonLevels = jsonData.GetValueAsArrayList(currentKey = "Levels");
      // Levels is required and throws when missing, while ExtraData passes false and may come back
      // null.
      jsonExtraData = jsonData.GetValueAsHashtable(currentKey = "ExtraData", false);
    }
    catch (System.Exception ex)
    {
      Log.Error(this, "Error parsing ItemTypeData json on key '{0}':\n{1}", currentKey, ex);
      return;
    }

    int index = 0;
    try
    {
      this.Levels = new Level[jsonLevels.Count];
      for (index = 0; index < jsonLevels.Count; ++index)
      {
        Hashtable levelData = jsonLevels.GetValueAsHashtable(index);

        Level lvl = Level.FromHashTable(levelData, out currentKey);
        this.Levels[index] = lvl;
      }
    }
    catch (System.Exception ex)
    {
      Log.Error(this, "Error parsing ItemTypeData.Level json on key '{0}' and index '{1}':\n{2}", currentKey, index, ex);
      return;
    }

    try
    {
      // Handlers run in configuration order with the partly built item; the loop stops at the
      // first non-null result, so ExtraData stays null only when every handler declines.
      foreach (var itemTypeDataExtraDataHandler in SylatroConfiguration.ItemTypeDataExtraDataHandlers)
      {
        if ((this.ExtraData = itemTypeDataExtraDataHandler(this, jsonExtraData)) != null)
        {
          break;
        }
      }
    }
    catch (System.Exception ex)
    {
      Log.Error(this, "Error parsing ItemTypeData.ExtraData json for item '{0}':\n{1}", this.ItemType, ex);
      return;
    }

    this.IsValid = true;
    Log.Debug(this, "Succesfully loaded ItemTypeData for {0}", this.ItemType);
  }

  public ItemType ItemType { get; private set; }
  public ItemTypeCategory Category { get; private set; }
  public bool IsConsumable { get; private set; }
  /// <summary>
  /// Levels is set only once parsing reaches the level stage, so read this on valid items; a single
  /// level is not upgradable.
  /// </summary>
  public bool IsUpgradable { get { return this.Levels.Length > 1; } }
  public Level[] Levels { get; private set; }
  public object ExtraData { get; private set; }
  public bool IsValid { get; private set; }
}
