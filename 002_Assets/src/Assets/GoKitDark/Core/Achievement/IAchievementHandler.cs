/*
 * Contract for an achievement backend tied to a ScoringSystem: it is set up and torn down,
 * authenticates the user through success and failure callbacks, loads unlocked achievements as
 * AchievementType values, records new unlocks and shows the achievement list when its flags allow.
 */
using System;
using System.Collections.Generic;

public interface IAchievementHandler
{
    ScoringSystem ScoringSystem { get; }
    bool ShouldLoadHandler { get; }
    void Setup();
    void Teardown();
    void AuthenticateUser(bool silent, Action userAuthenticatedCallback, Action<string> userNotAuthenticatedCallback);
    bool IsAvailable { get; }
    bool IsUserAuthenticated { get; }
    bool CanShowAchievementUnlockedNotifications { get; }
    bool CanShowAchievementsList { get; }
    void LoadUnlockedAchievements(Action<List<AchievementType>> unlockedAchievementsLoadedCallback, Action<string> unlockedAchievementsNotLoadedCallback);
    void SaveUnlockedAchievement(AchievementType achievementType, bool showNotification);
    void ShowAchievementsList();
}
