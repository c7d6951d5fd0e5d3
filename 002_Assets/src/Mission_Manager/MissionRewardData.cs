/*
 * Extracts only a mission's reward item and reward currency from its JSON text, by searching for
 * the two string keys rather than parsing the whole document. Each value is parsed through
 * RewardItem. A value that does not parse, or a mission with neither reward, is logged and leaves
 * IsValid false. MissionIndex is zero-based and MissionNumber one-based.
 */
using System;

[Serializable]
public class MissionRewardData {
  public bool IsValid = false;

  public int MissionIndex;
  public int MissionNumber;

  public ItemType RewardItem {
    get;
    private set;
  }

  public int RewardItemLevel {
    get;
    private set;
  }

  public bool HasRewardItem {
    get { return RewardItem != ItemType.None; }
  }

  public bool HasRewardCurrency {
    get { return RewardCurrencyAmount > 0; }
  }

  public int RewardCurrencyAmount {
    get;
    private set;
  }

  public CurrencyType RewardCurrencyType {
    get;
    private set;
  }

  /// <summary>
  /// Any exception is caught and logged with the key being read at the time, and the constructor
  /// returns with IsValid false and whatever fields were already set.
  /// </summary>
  public MissionRewardData(string jsonText, int missionIndex) {
    IsValid = false;

    string currentElementName = null;

    MissionIndex = missionIndex;
    MissionNumber = missionIndex + 1;

    this.RewardItem = ItemType.None;
    this.RewardItemLevel = 0;

    try {
      string rewardItemString = FindJSONStringElementValue(jsonText, (currentElementName = "RewardItem"));

      if (!string.IsNullOrEmpty(rewardItemString)) {
        RewardItem rewardItem = new RewardItem(rewardItemString);

        // An item reward must name a real item type, not None.
        if (!rewardItem.IsValid || rewardItem.ItemType == ItemType.None)
          throw new FormatException(string.Format("Invalid RewardItem {0}", rewardItemString));

        this.RewardItem = rewardItem.ItemType;
        this.RewardItemLevel = rewardItem.ItemLevel;
      }

      string rewardCurrencyString = FindJSONStringElementValue(jsonText, (currentElementName = "RewardCurrency"));

      if (!string.IsNullOrEmpty(rewardCurrencyString)) {
        RewardItem rewardItem = new RewardItem(rewardCurrencyString);

        if (!rewardItem.IsValid || !rewardItem.IsCurrency)
          throw new FormatException(string.Format("Invalid reward currency {0}", rewardCurrencyString));

        this.RewardCurrencyType = rewardItem.CurrencyType;
        this.RewardCurrencyAmount = rewardItem.Quantity;
      }
      else {
        this.RewardCurrencyAmount = 0;
      }

      // A currency amount of 0 counts as no currency reward.
      if (!HasRewardItem && !HasRewardCurrency)
        throw new FormatException("A mission must have a RewardItem and/or a RewardCurrency value");

      this.IsValid = true;
    }
    catch (Exception ex) {
      if (currentElementName != null) Log.Error(this, "Error parsing mission json on key '{0}':\n{1}", currentElementName, ex);
      else Log.Error(this, "Error parsing mission json: {0}", ex);
      return;
    }

    if (this.IsValid) Log.Debug(this, "Succesfully loaded mission reward data for mission index {0}", this.MissionIndex);
    else Log.Error(this, "Mission reward data for mission index {0} failed to load due to invalid data", this.MissionIndex);
  }

  /// <summary>
  /// Finds the exact text "Name":" with no spaces around the colon and returns everything up to the
  /// next quote, e.g. {"RewardItem":"X"} gives X; returns null when the key is missing.
  /// </summary>
  private string FindJSONStringElementValue(string json, string elementName) {
    string elementNameString = string.Format("\"{0}\":\"", elementName);
    int jsonIndexStart = json.IndexOf(elementNameString, StringComparison.Ordinal);
    if (jsonIndexStart < 0) return null;
    int jsonValueStart = jsonIndexStart + elementNameString.Length;
    int jsonValueEnd = json.IndexOf("\"", jsonValueStart, StringComparison.Ordinal);
    string value = json.Substring(jsonValueStart, jsonValueEnd - jsonValueStart);

    return value;
  }
}
