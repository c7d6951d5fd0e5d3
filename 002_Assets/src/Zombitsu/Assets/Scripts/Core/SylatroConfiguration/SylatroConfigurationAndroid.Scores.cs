using System;

// Android score and achievement handlers; the first score handler is the primary one (sign-in, player id, leaderboards).
public static partial class SylatroConfigurationAndroid
{
    public static IScoreHandler[] GetScoreHandlers()
    {
        return new IScoreHandler[] { new ScoreHandlerAndroidGooglePlayGameServices(), new ScoreHandlerParse(), new ScoreHandlerStatisticsManager() };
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
