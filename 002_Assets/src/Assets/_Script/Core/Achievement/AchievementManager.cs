/*
 * Keeps the set of unlocked achievements in settings storage and mirrors it to each achievement
 * handler supplied by the platform configuration. On Awake the stored list is loaded, every
 * handler is set up, and each available handler is synced, authenticating silently first when
 * needed. A sync merges the handler's unlocks into the local cache and pushes local-only ones back
 * to it. UnlockAchievement updates the cache, logs analytics, credits any currency reward, saves
 * to handlers and raises OnAchievementUnlocked. Unlocks made through it can also go into a
 * per-session list, which GetCurrencyEarned sums and Reset clears.
 */
using ZensaLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager>, ISylatroManager
{
    /// <summary>
    /// The bool is true only when a notification was requested and either the custom notification
    /// handler or a handler able to show notifications was asked to show it.
    /// </summary>
    public static Action<AchievementType, bool> OnAchievementUnlocked;
    /// <summary>
    /// The list is stored as enum integers, each followed by a comma; for example, values 3 and 7
    /// are stored as "3,7,".
    /// </summary>
    private static string KEY_UNLOCKED_ACHIEVEMENTS_CACHE = "UNLOCKED_ACHIEVEMENTS_CACHE";

    //
    //   INITIALIZATION
    //

    private List<AchievementType> _cachedUnlockedAchievements;
    /// <summary>
    /// Order matters: the first handler is logged as primary, ShowAchievementsList uses the first
    /// one that can show a list, and unlock notifications go to handlers up to the first one that
    /// can show them.
    /// </summary>
    private IAchievementHandler[] _iAchievementHandlers;
    /// <summary>
    /// Filled only by UnlockAchievement, never by a remote sync. Unlocking stops once the cache
    /// holds a type, so each type appears here at most once.
    /// </summary>
    private List<AchievementType> _acheivementsEarnedThisSession = new List<AchievementType>();

    void ISylatroManager.SetupPreInstantiation()
    {
    }

    bool ISylatroManager.CanBeInstantiated
    {
        get
        {
            // Just always instantiate this for now
            return true;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Must be loaded before SyncWithAchievementHandlers below, which merges into this list and
        // compares against it.
        _cachedUnlockedAchievements = GetUnlockedAchievementListFromCache(KEY_UNLOCKED_ACHIEVEMENTS_CACHE);
        _iAchievementHandlers = SylatroConfigurationAndroid.GetAchievementHandlers();
        if (_iAchievementHandlers.Length == 0)
        {
            Log.Debug(this, "No acheivement handlers were loaded, using local storage cache only");
        }
        else
        {
            bool firstHandler = true;
            foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
            {
                Log.Debug(this, firstHandler ? "Loaded primary achievement handler of type {0} for system {1}" : "Loaded achievement handler of type {0} for system {1}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
                firstHandler = false;
            }
            foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
            {
                achievementHandler.Setup();
            }
        }
        SyncWithAchievementHandlers();
    }


    //
    //   UNLOCK
    //

    public bool UnlockAchievement(AchievementType achievementType)
    {
        return UnlockAchievement(achievementType, true, true);
    }

    /// <summary>
    /// Returns true only for a new unlock. An already unlocked type is logged and returns false,
    /// with no reward, save or event.
    /// </summary>
    public bool UnlockAchievement(AchievementType achievementType, bool recordAsEarnedThisSession, bool showNotification)
    {
        // UserOwnsLevel returns true for every level, so this check blocks nothing.
        if (UserOwnsLevel(achievementType.GetLevelType()))
        {
            if (!IsAchievementUnlocked(achievementType))
            {

                if (recordAsEarnedThisSession)
                {
                    _acheivementsEarnedThisSession.Add(achievementType);
                }

                if (!_cachedUnlockedAchievements.Contains(achievementType))
                {
                    _cachedUnlockedAchievements.Add(achievementType);
                }
                // The whole list is rewritten, not just the new entry.
                SaveUnlockedAchievementsToLocalCache(KEY_UNLOCKED_ACHIEVEMENTS_CACHE, _cachedUnlockedAchievements);
                AnalyticsManager.LogAchievementUnlocked(achievementType);

                // Award the achievement if it comes with a currency reward
                int rewardValue = achievementType.GetRewardValue();
                if (rewardValue > 0)
                {
                    CurrencyType rewardCurrencyType = achievementType.GetRewardCurrencyType();
                    Log.Debug(this, achievementType.GetIsSecret() ? "Unlocked secret achievement {0} with reward of {1} {2}" : "Unlocked achievement {0} with reward of {1} {2}", achievementType, rewardValue, rewardCurrencyType);
                    PurchaseManager.instance.IncrementCurrencyBalance(rewardCurrencyType, rewardValue, CurrencyBalanceChangeReason.CurrencyEarned);
                }
                else
                {
                    Log.Debug(this, achievementType.GetIsSecret() ? "Unlocked secret achievement {0}" : "Unlocked achievement {0}", achievementType);
                }
                // Because && short-circuits, the configured custom handler is called only when
                // showNotification is true. If TryCall returns true, the platform handlers are not
                // asked to notify.
                bool hasShownUnlockedNotificationInCustomHandler = showNotification && ActionUtils.TryCall(SylatroConfiguration.AchievementUnlockedNotificationHandler, achievementType);

                // Example: showNotification is true and TryCall returns false, so the handlers are
                // asked to notify. If one of them can show notifications, this returns true and
                // the event receives true.
                bool hasSavedUnlockedAchivementsToHandlers = SaveUnlockedAchievementsToHandlers(achievementType, showNotification && !hasShownUnlockedNotificationInCustomHandler);
                ActionUtils.TryCall(OnAchievementUnlocked, achievementType, showNotification && (hasSavedUnlockedAchivementsToHandlers || hasShownUnlockedNotificationInCustomHandler));
                return true;
            }
            else
            {
                Log.Debug(this, "Already unlocked achievement {0}", achievementType);
            }
        }
        return false;
    }


    //
    //   LEADERBOARD
    //

    public bool CanShowAchievementsList
    {
        get
        {
            foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
            {
                if (achievementHandler.CanShowAchievementsList)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Only the first handler that can show a list is used. Later handlers are ignored even if
    /// authentication with that first handler fails. Nothing happens when no handler qualifies.
    /// </summary>
    public void ShowAchievementsList()
    {
        foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
        {
            if (achievementHandler.CanShowAchievementsList)
            {
                if (achievementHandler.IsUserAuthenticated)
                {
                    achievementHandler.ShowAchievementsList();
                }
                else
                {
                    AuthenticateUserAndShowAchievementsList(achievementHandler);
                }
                // Note this will only show the leaderboard handled by the first achievement handler that supports it
                return;
            }
        }
    }

    private void AuthenticateUserAndShowAchievementsList(IAchievementHandler achievementHandler)
    {
        Log.Debug(this, "Authenticating with achievement handler {0} for system {1}, then showing achievements list...", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
        // Passes false where the sync path passes true and logs a silent attempt. The list is
        // shown only from the success callback.
        achievementHandler.AuthenticateUser(false,
            () =>
            {
                Log.Debug(this, "Authenticated with achievement handler {0} for system {1}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
                achievementHandler.ShowAchievementsList();
            },
            (message) =>
            {
                Log.Warning(this, "Unable to show achievements list with achievement handler {0} for system {1}, failed to authenticate: {2}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem, message);
            }
        );
    }


    //
    //   OPTIONS
    //

    private bool SaveUnlockedAchievementsToHandlers(AchievementType achievementType, bool showNotificationInFirstAvailableHandler)
    {
        // Example with the flag true and handlers A (cannot notify), B (can) and C (can): A and B
        // are told to notify, C is not, and true is returned. With the flag false, no handler is
        // told to notify and the method returns false. Every handler saves the achievement in both
        // cases.
        bool hasShownUnlockedNotification = false;
        foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
        {
            achievementHandler.SaveUnlockedAchievement(achievementType, !hasShownUnlockedNotification && showNotificationInFirstAvailableHandler);
            if (showNotificationInFirstAvailableHandler && achievementHandler.CanShowAchievementUnlockedNotifications)
            {
                hasShownUnlockedNotification = true;
            }
        }
        return hasShownUnlockedNotification;
    }

    //
    //   ACHIEVEMENTS
    //

    public bool IsAchievementUnlocked(AchievementType achievementType)
    {
        // Only the local cache is checked, so a remote-only unlock counts only after a sync has
        // merged it in.
        return _cachedUnlockedAchievements.Contains(achievementType);
    }

    public List<AchievementType> GetUnlockedAchievements()
    {
        // Clone it so external modifications won't effect the _cachedUnlockedAchievements
        return _cachedUnlockedAchievements.ToList();
    }

    public List<AchievementType> GetUnlockedAchievementsForThisSession()
    {
        return _acheivementsEarnedThisSession.ToList();
    }

    private bool UserOwnsLevel(ItemType levelType)
    {
        return true;
    }


    //
    //   COIN REWARDS
    //

    public Dictionary<CurrencyType, int> GetCurrencyEarned()
    {
        // Every currency starts at 0, so the += below never hits a missing key. Example: session
        // rewards of 10 and 5 in one currency give 15 for that currency and 0 for the others.
        Dictionary<CurrencyType, int> currencyEarned = GetEmptyCurrencyEarnedDictionary();

        // Sum up Currency for unlocked rewards
        foreach (AchievementType achievementType in _acheivementsEarnedThisSession)
        {
            CurrencyType rewardCurrencyType = achievementType.GetRewardCurrencyType();
            int rewardValue = achievementType.GetRewardValue();
            currencyEarned[rewardCurrencyType] += rewardValue;
        }
        return currencyEarned;
    }

    private Dictionary<CurrencyType, int> GetEmptyCurrencyEarnedDictionary()
    {
        CurrencyType[] currencyTypes = (CurrencyType[])Enum.GetValues(typeof(CurrencyType));
        Dictionary<CurrencyType, int> currencyEarned = new Dictionary<CurrencyType, int>();
        foreach (CurrencyType currencyType in currencyTypes)
        {
            currencyEarned.Add(currencyType, 0);
        }
        return currencyEarned;
    }

    //
    //   RESET
    //

    public void Reset()
    {
        // Only the session list is cleared. The stored cache keeps those unlocks, so they cannot
        // be unlocked or rewarded again. A new sync with every handler follows.
        _acheivementsEarnedThisSession.Clear();
        SyncWithAchievementHandlers();
    }


    //
    //   HELPERS
    //

    private void SaveUnlockedAchievementsToLocalCache(string playerPrefsKey, IList<AchievementType> achievementList)
    {
        StringBuilder sb = new StringBuilder(100);
        foreach (AchievementType achievementCategory in achievementList)
        {
            // Stored as the integer value, which Enum.Parse accepts along with member names.
            sb.Append((int)achievementCategory);
            sb.Append(",");
        }
        SettingsManager.SetString(playerPrefsKey, sb.ToString());
    }

    private List<AchievementType> GetUnlockedAchievementListFromCache(string playerPrefsKey)
    {
        List<AchievementType> unlockedAchievementList = new List<AchievementType>();
        string currentString = SettingsManager.GetString(playerPrefsKey, string.Empty);
        foreach (string value in currentString.SplitByComma(','))
        {
            // Enum.Parse throws on text that is neither a number nor a member name, and it accepts
            // a number that matches no member.
            AchievementType achievementCategory = (AchievementType)Enum.Parse(typeof(AchievementType), value, true);
            Log.Debug(this, "Found cached unlocked achievement {0}", achievementCategory);
            unlockedAchievementList.Add(achievementCategory);
        }
        return unlockedAchievementList;
    }

    //
    //   REMOTE SYNC
    //

    private void SyncWithAchievementHandlers()
    {
        if (_iAchievementHandlers.Length == 0)
        {
            Log.Warning(this, "Unable to sync with acheivement handlers, none loaded");
        }
        else
        {
            Log.Debug(this, "Syncing with all {0} loaded acheivement handlers", _iAchievementHandlers.Length);
        }
        foreach (IAchievementHandler achievementHandler in _iAchievementHandlers)
        {
            // A handler that is unavailable now is only retried on a later sync, such as the one
            // in Reset.
            if (!achievementHandler.IsAvailable)
            {
                Log.Warning(this, "Unable to sync with acheivement handler {0} for system {1}, it is not available", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
            }
            else if (achievementHandler.IsUserAuthenticated)
            {
                SyncWithAchievementHandler(achievementHandler);
            }
            else
            {
                AuthenticateUserAndSyncWithAchievementHandler(achievementHandler);
            }
        }
    }

    private void SyncWithAchievementHandler(IAchievementHandler achievementHandler)
    {
        Log.Debug(this, "Syncing with achievement handler {0} for system {1}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
        // The merge runs only in the success callback. A failure just logs and leaves the local
        // cache as it was.
        achievementHandler.LoadUnlockedAchievements(
            (loadedUnlockedAchievements) =>
            {
                SyncWithAchievementHandler(achievementHandler, loadedUnlockedAchievements);
            },
            (message) =>
            {
                Log.Warning(this, "Failed to load unlocked acheivements from achievement handler {0} for system {1}, unable to sync: {2}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem, message);
            }
        );
    }

    private void SyncWithAchievementHandler(IAchievementHandler achievementHandler, List<AchievementType> unlockedRemoteAchievements)
    {
        Log.Debug(this, "Achievement handler {0} for system {1} loaded {2} remote unlocked achievements", achievementHandler.GetType().Name, achievementHandler.ScoringSystem, unlockedRemoteAchievements.Count);
        // Yields the remote entries that are missing from the cache, each once even if the remote
        // list repeats it. Comparing against a copy keeps this independent of the Adds below.
        // Example: local {1,2} and remote {2,3} add 3, giving {1,2,3}.
        IEnumerable<AchievementType> localAchievementsNotYetInRemote = unlockedRemoteAchievements.Except(_cachedUnlockedAchievements.ToList());
        foreach (AchievementType localAchievementNotYetInRemote in localAchievementsNotYetInRemote)
        {
            Log.Debug(this, "Found new remote unlocked achievement {0}, adding to local cache", localAchievementNotYetInRemote);
            // Merged entries bypass the session list, analytics, rewards and
            // OnAchievementUnlocked.
            _cachedUnlockedAchievements.Add(localAchievementNotYetInRemote);
        }
        SaveUnlockedAchievementsToLocalCache(KEY_UNLOCKED_ACHIEVEMENTS_CACHE, _cachedUnlockedAchievements);

        // Runs after the merge, so only local-only types remain. In the example above, 1 is sent
        // to the handler without a notification.
        IEnumerable<AchievementType> localAchievementsNotYetInLocal = _cachedUnlockedAchievements.Except(unlockedRemoteAchievements);
        foreach (AchievementType localAchievementsNotYetInRemoteAchievementType in localAchievementsNotYetInLocal)
        {
            Log.Debug(this, "Found local unlocked acheivement of type {0} that was not in the remote list, syncing", localAchievementsNotYetInRemoteAchievementType);
            achievementHandler.SaveUnlockedAchievement(localAchievementsNotYetInRemoteAchievementType, false);
        }

        Log.Debug(this, "Sync with achievement handler {0} for system {1} complete", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
    }

    private void AuthenticateUserAndSyncWithAchievementHandler(IAchievementHandler achievementHandler)
    {
        Log.Debug(this, "Authenticating silently with achievement handler {0} for system {1}, then syncing...", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
        // true marks the attempt as silent, as the log says. On failure the handler stays unsynced
        // until the next sync.
        achievementHandler.AuthenticateUser(true,
            () =>
            {
                Log.Debug(this, "Authenticated with achievement handler {0} for system {1}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem);
                SyncWithAchievementHandler(achievementHandler);
            },
            (message) =>
            {
                Log.Warning(this, "Unable to sync with achievement handler {0} for system {1}, failed to authenticate: {2}", achievementHandler.GetType().Name, achievementHandler.ScoringSystem, message);
            }
        );
    }
}
