/*
 * Grants the player at most one reward per launch or resume, either from a local notification
 * payload or from a daily streak. It also schedules future notification rewards when the app
 * pauses or quits. Start and the resume path call TryRewardPlayer, which asks the subclass through
 * IsReadyForNextReward and hands the chosen RewardItem to ProcessRewardItem. Streak day, last play
 * date and scheduled notification ids live in SettingsManager so they survive restarts. Reward
 * configs are '#'-separated day entries of comma-separated keys, filtered to valid, allowed and
 * unowned items.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class RewardManagerBase : SingletonMonoBehaviour<RewardManagerBase>, ISylatroManager
{
    /// <summary>
    /// 86400 seconds, used to turn notification day offsets into a delay.
    /// </summary>
    private const float SECONDS_PER_DAY = 24f * 60f * 60f;
    private const string KEY_REWARD_ITEM = "RewardItem";
    private const string KEY_DAYS = "Days";

    /// <summary>
    /// Ids of scheduled notifications. The list is loaded in Start and written to settings after
    /// each cancel or queue pass, so a later run can cancel them. It is null until Start runs.
    /// </summary>
    private List<int> _androidLocalNotificationIds;

    bool ISylatroManager.CanBeInstantiated
    {
        get { return true; }
    }

    public int DaysSinceLastPlay
    {
        get
        {
            // Counts whole days from a stored date that holds midnight only. For example, a date
            // stored yesterday with the time now 10:00 today gives 1 day 10 hours, so 1. A stored
            // date in the future gives a negative value.
            return (System.DateTime.Now - LastPlayDate).Days;
        }
    }

    public int CurrentRewardDay
    {
        get
        {
            // Returns -1 until a streak day has been stored.
            return SettingsManager.GetInt("REWARD_CURRENT_DAY", -1);
        }
        private set
        {
            SettingsManager.SetInt("REWARD_CURRENT_DAY", value);
        }
    }

    private System.DateTime LastPlayDate
    {
        get
        {
            int seconds = SettingsManager.GetInt("REWARD_LAST_PLAY_DATE", -1);
            if (seconds == -1)
            {
                // An unset date becomes MinValue, which makes DaysSinceLastPlay very large and
                // sends the daily path to its reset branch.
                return DateTime.MinValue;
            }

            DateTime result = seconds.UTCSecondsToDateTime();

            return result;
        }
        set
        {
            // Only the date part is kept, so every play on the same calendar day counts as the
            // same day.
            SettingsManager.SetInt("REWARD_LAST_PLAY_DATE", value.Date.DateTimeToUTCSeconds());
        }
    }

    /// <summary>
    /// Lets OnApplicationPause ignore a resume until Start has run and made its own reward attempt.
    /// </summary>
    private bool _isFirstRun = true;

    private string PersistentAndroidLocalNotificationIds
    {
        get
        {
            return SettingsManager.GetString("LOCAL_NOTIFICATION_IDS", string.Empty);
        }
        set
        {
            SettingsManager.SetString("LOCAL_NOTIFICATION_IDS", value);
            // Saved immediately, since these ids must survive the app being killed while paused.
            SettingsManager.Save(false);
        }
    }

    void ISylatroManager.SetupPreInstantiation()
    {
    }

    private void Start()
    {
        _isFirstRun = false;
        _androidLocalNotificationIds = PersistentAndroidLocalNotificationIds.ToInt32List();
        TryRewardPlayer();
    }

    private void OnApplicationPause(bool didPause)
    {
        Log.Debug(this, "OnApplicationPause(didPause: {0})", didPause);
        if (didPause)
        {
            // Old schedules are cancelled before queueing, so the same rewards are not scheduled
            // twice.
            CancelAllLocalNotifications();
            QueueLocalNotificationRewards();
        }
        else
        {
            // On resume the reward is tried first, which reads any notification payload, and then
            // the remaining schedules are dropped.
            if (!_isFirstRun)
            {
                TryRewardPlayer();
                CancelAllLocalNotifications();
            }
        }
    }

    private void OnApplicationQuit()
    {
        Log.Debug(this, "OnApplicationQuit()");
        CancelAllLocalNotifications();
        QueueLocalNotificationRewards();
    }

    private void CancelAllLocalNotifications()
    {
        Log.Debug(this, "Cancelling {0} scheduled local notifications", _androidLocalNotificationIds.Count);
        foreach (int id in _androidLocalNotificationIds)
        {
            Log.Debug(this, "Cancelling local notification id: {0}", id);
            SylatroNative.CancelLocalNotification(id);
        }

        _androidLocalNotificationIds.Clear();
        PersistentAndroidLocalNotificationIds = string.Empty;
    }

    private void ClearLocalNotifications()
    {
        SylatroNative.ClearAllDisplayedNotifications();
    }

    private void TryRewardPlayer()
    {
        if (!IsReadyForNextReward)
        {
            return;
        }

        // A notification reward takes priority over the daily one. It restarts the streak at day 0
        // and clears the last play date.
        if (TryRewardPlayerFromLocalNotifications())
        {
            CurrentRewardDay = 0;
            LastPlayDate = DateTime.MinValue;
            return;
        }

        TryRewardPlayerFromDailyReward();
    }

    private bool TryRewardPlayerFromLocalNotifications()
    {
        RewardItem rewardItem = TryGetLocalNotificationReward();
        if (rewardItem != null && rewardItem.IsValid)
        {
            Log.Debug(this, "Rewarding player from local notification reward {0}", rewardItem);
            ProcessRewardItem(rewardItem, false);
            return true;
        }

        if (rewardItem != null)
        {
            Log.Debug(this, "Unable to reward player with invalid local notification reward item: {0}", rewardItem);
        }
        return false;
    }

    private void TryRewardPlayerFromDailyReward()
    {
        Log.Debug(this, "TryRewardPlayerFromDailyReward()");
        // With no daily config nothing is granted and the date is cleared.
        if (string.IsNullOrEmpty(SettingsManager.DailyRewardItems))
        {
            Log.Warning(this, "No reward items are defined, unable to reward player");
            LastPlayDate = DateTime.MinValue;
            return;
        }

        // The gap is read before the date is overwritten; otherwise it would always be 0.
        var currentDays = DaysSinceLastPlay;
        LastPlayDate = DateTime.Now;

        List<RewardItem> rewardItems = null;
        // Exactly one day later advances the streak; e.g. stored day 2 becomes 3 and day 3's list
        // is used. Running past the last entry restarts at day 0.
        if (currentDays == 1)
        {
            rewardItems = GetRewardItemsForDay(++CurrentRewardDay);
            if (rewardItems == null)
            {
                Log.Warning(this, "No reward items found for day {0}, reseting to 0", CurrentRewardDay);
                CurrentRewardDay = 0;
                rewardItems = GetRewardItemsForDay(CurrentRewardDay);
            }
        }
        else if (currentDays == 0)
        {
            // same day play, no reward
        }
        else
        {
            // Any other gap restarts the streak at day 0: a first run, a missed day or a clock set
            // back.
            CurrentRewardDay = 0;
            rewardItems = GetRewardItemsForDay(CurrentRewardDay);
        }

        if (rewardItems != null)
        {
            // Only the first item of the day is granted. A list returned by GetRewardItemsForDay
            // is never empty, so index 0 exists.
            RewardItem rewardItem = rewardItems[0];
            if (rewardItem.IsValid)
            {
                Log.Debug(this, "Rewarding player from daily return reward {0} for day {1}", rewardItem, CurrentRewardDay);
                ProcessRewardItem(rewardItem, true);
            }
        }
        else
        {
            Log.Debug(this, "Not rewarding player, not eligible");
        }
    }

    private List<RewardItem> GetRewardItemsForDay(int day)
    {
        Log.Debug(this, "Reward Items: {0}", SettingsManager.DailyRewardItems);

        var daysString = SettingsManager.DailyRewardItems.Split('#');

        // Days past the configured entries give null. The streak branch then restarts at day 0.
        if (day > daysString.Length - 1)
        {
            return null;
        }

        var itemsFromDays = (from rewardItemDay in daysString select GetFilteredRewardItems(rewardItemDay)).ToList();

        // Walks forward to the first day with a usable item. For example, with
        // "Coins5#Ice1#Gems10" and Ice1 filtered out, day 1 returns day 2's list. CurrentRewardDay
        // is not moved to the skipped-to day.
        while (day < daysString.Length)
        {
            if (itemsFromDays[day].Count > 0)
            {
                return itemsFromDays[day];
            }
            day++;
        }

        return null;
    }

    private List<RewardItem> GetFilteredRewardItems(string rewardItemNamesCommaSep)
    {
        // Empty entries are dropped, so a leading comma or doubled commas cause no empty keys.
        var rewardItems = rewardItemNamesCommaSep.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        var rewardItemsList = new List<RewardItem>(rewardItems.Length);
        var allowedItemTypes = GetAllowedItemTypes();

        foreach (var rewardItemKey in rewardItems)
        {
            RewardItem rewardItem = new RewardItem(rewardItemKey);
            if (ValidateRewardItem(rewardItem, allowedItemTypes))
            {
                rewardItemsList.Add(rewardItem);
            }
        }

        return rewardItemsList;
    }

    /// <summary>
    /// Null means every item type is allowed. Subclasses can return a list to restrict items;
    /// currency is never restricted.
    /// </summary>
    protected virtual List<ItemType> GetAllowedItemTypes()
    {
        return null;
    }

    private bool ValidateRewardItem(RewardItem rewardItem, List<ItemType> allowedItemTypes)
    {
        if (!rewardItem.IsValid)
        {
            return false;
        }

        if (rewardItem.IsCurrency)
        {
            return true;
        }

        if (allowedItemTypes != null &&
            !allowedItemTypes.Contains(rewardItem.ItemType))
        {
            return false;
        }

        // Items already purchased are dropped, checked by type without a level.
        return !SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(rewardItem.ItemType);
    }

    private void QueueLocalNotificationRewards()
    {
        // Each '#' entry is "days,key[,key...]"; e.g. "3,Coins100" schedules Coins100 three days
        // out.
        var strings = SettingsManager.LocalNotificationRewardItems.Split('#');
        int commaPos = 0;
        int days = 0;
        foreach (var databaseString in strings)
        {
            // Entries with no comma or a non-numeric day count are skipped.
            commaPos = databaseString.IndexOf(",");
            if (commaPos == -1 || int.TryParse(databaseString.Substring(0, commaPos), out days) == false)
            {
                Log.Debug(this, "Unable to parse local notification reward day config of {0}", databaseString);
                continue;
            }

            Log.Debug(this, "Preparing to queue local notification reward day config for day {0}", days);

            // The substring keeps the leading comma, and GetFilteredRewardItems drops the
            // resulting empty entry.
            var rewardItemString = databaseString.Substring(databaseString.IndexOf(","));
            var rewardItemsList = GetFilteredRewardItems(rewardItemString);
            if (rewardItemsList.Count > 0)
            {
                // Only the first usable reward of each entry is scheduled.
                var localNotificationId = QueueLocalNotificationReward(days, rewardItemsList[0]);
                _androidLocalNotificationIds.Add(localNotificationId);
            }
        }

        // Both callers cancel first, which empties the list, so it now holds only this pass's ids.
        PersistentAndroidLocalNotificationIds = _androidLocalNotificationIds.ToCommaSeparatedString();
    }

    private int QueueLocalNotificationReward(int days, RewardItem rewardItem)
    {
        // Debug builds shrink a day to 15 seconds, e.g. 3 days fires after 45 seconds instead of
        // 259200.
        var seconds = UnityEngine.Debug.isDebugBuild ? (float)days * 15f : days * SECONDS_PER_DAY;
        // Picks a random id across the int range; Unity's integer Range excludes the upper bound.
        int localNotificationId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

        string message;
        string title;
        if (rewardItem.IsCurrency)
        {
            title = SingletonMonoBehaviour<LocalizationManager>.instance.Get(string.Format("PROMPT_LOCAL_NOTIFICATION_BONUS_{0}_TITLE", rewardItem.CurrencyType.ToString().ToUpper()));
            // The message template receives the quantity with group separators via "N0", e.g. 5000
            // as 5,000 in an English culture.
            message = string.Format(SingletonMonoBehaviour<LocalizationManager>.instance.Get(string.Format("PROMPT_LOCAL_NOTIFICATION_BONUS_{0}_WIN_MESSAGE", rewardItem.CurrencyType.ToString().ToUpper())), rewardItem.Quantity.ToString("N0"));
        }
        else
        {
            title = SingletonMonoBehaviour<LocalizationManager>.instance.Get("PROMPT_LOCAL_NOTIFICATION_BONUS_ITEM_TITLE");
            message = string.Format(SingletonMonoBehaviour<LocalizationManager>.instance.Get("PROMPT_LOCAL_NOTIFICATION_BONUS_ITEM_WIN_MESSAGE"), rewardItem.ItemType.GetName());
        }

        // This payload is what ProcessLocalNotificationDataReward later parses, and it needs both
        // keys.
        System.Collections.Hashtable hashtable = new Hashtable(2);
        hashtable.Add(KEY_REWARD_ITEM, rewardItem.Key);
        hashtable.Add(KEY_DAYS, days.ToString());

        SylatroNative.ScheduleLocalNotification(localNotificationId,
                                                title,
                                                message,
                                                message,
                                                hashtable.toJson(),
                                                Convert.ToInt64(seconds));

        Log.Debug(this,
                  "Queued local notification reward for {0} in {1} seconds, with id of {2}",
                  rewardItem.ToString(),
                  seconds,
                  localNotificationId);

        return localNotificationId;
    }

    private RewardItem TryGetLocalNotificationReward()
    {
        string stringData = null;
        RewardItem rewardItem = null;
        if (SylatroNative.TryGetLocalNotificationData(out stringData))
        {
            rewardItem = ProcessLocalNotificationDataReward(stringData);
        }
        else
        {
            Log.Debug(this, "No local notification reward data found");
        }
        // Whether or not data was found, displayed notifications are cleared and scheduled ones
        // cancelled, so queued rewards no longer fire once one is read.
        ClearLocalNotifications();
        CancelAllLocalNotifications();
        return rewardItem;
    }

    private RewardItem ProcessLocalNotificationDataReward(string stringData)
    {
        Log.Debug(this, "Processing local notification reward data: {0}", stringData);

        System.Collections.Hashtable hashtable = stringData.hashtableFromJson();

        // Data missing either key yields null, which the caller treats as no notification reward.
        if (!hashtable.ContainsKey(KEY_REWARD_ITEM) || !hashtable.ContainsKey(KEY_DAYS))
        {
            Log.Error(this, "Unknown local notification reward data: {0}", stringData);
            return null;
        }

        string rewardItemString = hashtable[KEY_REWARD_ITEM].ToString();
        string days = hashtable[KEY_DAYS].ToString();
        RewardItem rewardItem = new RewardItem(rewardItemString);

        // Logged before validity is checked, so an invalid key is reported as RewardItem(Invalid).
        AnalyticsManager.LogOpenLocalNofitication(rewardItem.ToString(), days);

        return rewardItem;
    }

    /// <summary>
    /// isDailyReward is true for streak rewards and false for notification rewards.
    /// </summary>
    protected abstract void ProcessRewardItem(RewardItem rewardItem, bool isDailyReward);
    /// <summary>
    /// Checked first on each attempt. When false, no notification data is read and nothing is
    /// granted.
    /// </summary>
    protected abstract bool IsReadyForNextReward { get; }
}
