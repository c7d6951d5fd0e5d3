/*
 * Keeps a static ItemType-to-ItemTypeData table shared by every instance, built from a JSON array
 * of item objects. Rebuild prefers a remote configuration string from SettingsManager over the
 * bundled TextAsset, and a settings update either reloads the remote text or, when remote text was
 * used before and is now gone, reverts to the bundled asset. Parsing runs as a background
 * coroutine holding the table's lock, so lookups wait for a rebuild to finish and IsLoaded is
 * false meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A store of ItemTypeData with delayed initialization while the JSON
/// data is parsed.
/// </summary>
public class ItemTypeDataStore
{
  private const string REMOTE_CONFIGURATION_KEY = "ITEM_TYPE_DATA_CONFIGURATION";

  /// <summary>
  /// Set when Rebuild chooses remote text; it lets a later settings update fall back to the local
  /// asset.
  /// </summary>
  private static bool _lastRebuildUsedRemoteConfiguration = false;
  private static TextAsset _internalConfiguration = null;

  private static Dictionary<ItemType, ItemTypeData> _dataStore = new Dictionary<ItemType, ItemTypeData>();

  public static bool IsLoaded { get; private set; }

  public ItemTypeDataStore()
  {
    SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
    IsLoaded = false;
  }

  public void Rebuild(TextAsset textAsset)
  {
    // A missing or empty remote string selects the local asset.
    string remoteConfiguration = SettingsManager.GetString(REMOTE_CONFIGURATION_KEY, null);
    _internalConfiguration = textAsset;

    if ( !string.IsNullOrEmpty(remoteConfiguration) ) {
      _lastRebuildUsedRemoteConfiguration = true;
      Log.Debug(this, "Rebuilding ItemTypeData configuration from remote configuration...");
      RebuildInternal(remoteConfiguration);
    } else {
      Log.Debug(this, "Rebuilding ItemTypeData configuration from local configuration...");
      RebuildInternal(textAsset.text);
    }
  }

  private void SettingsUpdateManager_OnSettingsUpdated()
  {
    string remoteConfiguration = SettingsManager.GetString(REMOTE_CONFIGURATION_KEY, null);

    if ( !string.IsNullOrEmpty(remoteConfiguration) ) {
      Log.Debug(this, "Settings update detected with remote ItemTypeData configuration, rebuilding store...");
      RebuildInternal(remoteConfiguration);
    } else if ( _lastRebuildUsedRemoteConfiguration && _internalConfiguration != null ) {
      Log.Debug(this, "Settings update detected with remote ItemTypeData configuration removed, rebuilding store with local configuration...");
      RebuildInternal(_internalConfiguration.text);
    }
  }

  private void RebuildInternal(string jsonText)
  {
    lock (_dataStore) {

    }

    // Returns before parsing ends; callers wait on IsLoaded or on the lock in GetItemTypeData.
    ZensaLor.CoroutineManager.StartCoroutine(this, ZensaLor.CoroutineManager.ThreadType.Background, this.RebuildInternalBackground(jsonText));
  }

  private IEnumerator RebuildInternalBackground(string jsonText)
  {
    int elementIndex = 0;
    int elementsSkipped = 0;
    lock (_dataStore)
    {
      IsLoaded = false;

      _dataStore.Clear();

      ArrayList jsonData = null;
      try
      {
        jsonData = MiniJsonExtensions.arrayListFromJson(jsonText);
        foreach (var universalItemTypeData in jsonData)
        {
          try
          {
            Hashtable hashtable = universalItemTypeData as Hashtable;
            ItemTypeData data = new ItemTypeData(hashtable);

            // The first valid entry for an ItemType wins; later duplicates and invalid entries are
            // counted as skipped.
            if (data.IsValid && !_dataStore.ContainsKey(data.ItemType))
            {
              _dataStore.Add(data.ItemType, data);
            }
            else if (data.IsValid)
            {
              Log.Warning(this, "Found duplicate ItemTypeData entry for ItemType {0}, ignoring...", data.ItemType);
              elementsSkipped += 1;
            }
            else
            {
              Log.Error(this, "Failed parsing ItemTypeData ArrayList json on element index {0}, data was {1}",
                elementIndex, hashtable.ToStringEx());
              elementsSkipped += 1;
            }

            elementIndex += 1;
          }
          catch (System.Exception exInternal)
          {
            Log.Error(this, "Error parsing ItemTypeData ArrayList json on element index {0}: {1}",
              elementIndex, exInternal);
          }
        }

        // Reached only when the array itself parsed; a top-level parse failure leaves IsLoaded
        // false and the table empty.
        IsLoaded = true;
      }
      catch (System.Exception ex)
      {
        Log.Error(this, "Error parsing ItemTypeData ArrayList json: {0}", ex);
      }
    }

    Log.Debug(this, "Succesfully loaded {0:N0} ItemTypeData configuration items out of {1:N0} elements", elementIndex + 1 - elementsSkipped, elementIndex + 1);
    yield break;
  }

  public static ItemTypeData GetItemTypeData(ItemType itemType)
  {
    // Returns null for unknown types and while nothing is loaded.
    lock (_dataStore) {
      ItemTypeData val = null;
      return _dataStore.TryGetValue(itemType, out val) ? val : null;
    }
  }
}
