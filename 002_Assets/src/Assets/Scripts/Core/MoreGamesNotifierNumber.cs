/// <summary>
/// Decides once per run whether the more-games notifier number may show, by checking that at least
/// the configured number of whole days have passed since it was last hidden, and stores a new hide
/// time whenever it is hidden.
/// </summary>
public static class MoreGamesNotifierNumber {
    private static bool _hasCheckedSettings;
    private static bool _canShowNotifierNumber = true;

    public static bool CanShowNotifierNumber {
        get {
            if (!_hasCheckedSettings) {
                _canShowNotifierNumber = GetDaysSinceLastShow() >= SettingsManager.MoreGamesNotifierNumberMinHideDays;

                _hasCheckedSettings = true;
            }
            return _canShowNotifierNumber;
        }
    }

    static int GetDaysSinceLastShow() {
        System.DateTime lastHideDateDateTime = GetLastHideDate();
        System.TimeSpan elapsedTimeSpan = System.DateTime.Now.Subtract(lastHideDateDateTime);

        // The cast truncates, so 2.9 elapsed days counts as 2.
        return (int)elapsedTimeSpan.TotalDays;
    }

    static System.DateTime GetLastHideDate() {
        int lastHideDateSeconds = SettingsManager.GetInt("NOTIFIER_NUMBER_LAST_HIDE_DATE", -1);

        // -1 means it was never hidden; MinValue makes the elapsed days huge, so the number shows.
        if (lastHideDateSeconds == -1) {
            return System.DateTime.MinValue;
        } else {
            System.DateTime lastHideDateDateTime = EvlanixMath.UTCSecondsToDateTime(lastHideDateSeconds);
            return lastHideDateDateTime;
        }
    }

    static void SetLastHideDate() {
        SettingsManager.SetInt("NOTIFIER_NUMBER_LAST_HIDE_DATE", EvlanixMath.GetUTCNowSeconds());
    }

    public static void HideNotifierNumber() {
        SetLastHideDate();

        // Set directly because the cached value is not recomputed again during this run.
        _canShowNotifierNumber = false;
    }
}
