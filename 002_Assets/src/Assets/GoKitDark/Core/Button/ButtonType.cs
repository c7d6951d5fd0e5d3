/*
 * Identifies buttons and button outcomes, from leaderboard and store actions to level selection;
 * GiftApp is obsolete as an error, so naming it stops compilation.
 */
using System;

public enum ButtonType
{
    None = 0,
    ShowLeaderboard = 1,
    ShowAchievements = 2,
    HeyZapCheckin = 3,
    FeedbackIcon = 4,
    RateApp = 5,
    NewsIcon = 6,
    GetCoins = 7,
    CoinBalance = 8,
    Cancel = 9,
    OK = 10,
    BuyCoins = 11,
    Failed = 12,
    EmailIcon = 13,
    MoreGames = 14,
    FailedValidation = 15,
    GodModeEnabled = 16,
    SelectItem = 17,
    ViewItem = 18,
    PlayLevel = 19,
    TryLevel = 20,
    BuyLevel = 21,
    [Obsolete("Do not use this", true)]
    GiftApp = 22,
    OpenLocalNotification = 23,
    RestorePurchases = 24,
}
