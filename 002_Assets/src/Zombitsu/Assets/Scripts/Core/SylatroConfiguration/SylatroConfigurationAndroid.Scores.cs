using System;

// Android score and achievement handlers; the first score handler is the primary one (sign-in, player id, leaderboards): Parse with Facebook.
public static partial class SylatroConfigurationAndroid
{
    public static IScoreHandler[] GetScoreHandlers()
    {
        return new IScoreHandler[] { new ScoreHandlerParse(), new ScoreHandlerAndroidGooglePlayGameServices(), new ScoreHandlerStatisticsManager() };
    }

    public static IAchievementHandler[] GetAchievementHandlers()
    {
        return new IAchievementHandler[] { new AchievementHandlerAndroidGooglePlayGameServices() };
    }
}

public static partial class SylatroConfiguration
{
    public static Action<AchievementType> AchievementUnlockedNotificationHandler = MenuPageNotificationWindow.ShowAchievementUnlockedNotification;
}
