// Stand-in for Prime31's Play Game Services plug-in (Android): sign-in with a local player; the signed-in player, scores and achievements
// kept with the data (PlayGameServices.txt under persistentDataPath), as the device's Play services keep them from start to start.
using System;
using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine;

public enum GPGLeaderboardTimeScope { DURATION_ALL_TIME }

public class GPGAchievementMetadata
{
    public string achievementId;
    public string name;
    public float progress;
    public int state;
}

public static class GPGManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action userSignedOutEvent;
    public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
    public static event Action<string, string> submitScoreFailedEvent;
    public static event Action<string, bool> unlockAchievementSucceededEvent;
    public static event Action<string, string> unlockAchievementFailedEvent;

    internal static void RaiseAuthenticationSucceeded(string id) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(id); }
    internal static void RaiseAuthenticationFailed(string m) { if (authenticationFailedEvent != null) authenticationFailedEvent(m); }
    internal static void RaiseSubmitScoreSucceeded(string id, Dictionary<string, object> r) { if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(id, r); }
    internal static void RaiseSubmitScoreFailed(string id, string m) { if (submitScoreFailedEvent != null) submitScoreFailedEvent(id, m); }
    internal static void RaiseUnlockSucceeded(string id, bool newly) { if (unlockAchievementSucceededEvent != null) unlockAchievementSucceededEvent(id, newly); }
    internal static void RaiseUnlockFailed(string id, string m) { if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(id, m); }
}

// init only signs in silently a player who signed in before (this start or an earlier one); authenticate (asked for by the player) always succeeds.
public static class PlayGameServices
{
    public const string LocalPlayerId = "g100000000000001";
    static bool s_signedIn;
    static string s_loadedFrom;
    static readonly Dictionary<string, long> s_scores = new Dictionary<string, long>();
    static readonly List<string> s_achievements = new List<string>();

    public static bool IsSignedIn { get { Load(); return s_signedIn; } }
    public static IDictionary<string, long> SubmittedScores { get { Load(); return s_scores; } }
    public static IList<string> UnlockedAchievements { get { Load(); return s_achievements; } }
    public static string LastShownView { get; private set; }

    static string StateFile { get { return Path.Combine(Application.persistentDataPath, "PlayGameServices.txt"); } }

    // Lines "player ID", "score LEADERBOARD VALUE", "achievement ID", read once a start (or when the data folder changes).
    static void Load()
    {
        if (s_loadedFrom == StateFile) return;
        s_loadedFrom = StateFile;
        s_signedIn = false;
        s_scores.Clear();
        s_achievements.Clear();
        if (!File.Exists(StateFile)) return;
        foreach (string line in File.ReadAllLines(StateFile))
        {
            string[] w = line.Split(' ');
            if (w[0] == "player") s_signedIn = true;
            else if (w[0] == "score") s_scores[w[1]] = long.Parse(w[2]);
            else if (w[0] == "achievement") s_achievements.Add(w[1]);
        }
    }

    static void Save()
    {
        List<string> lines = new List<string>();
        if (s_signedIn) lines.Add("player " + LocalPlayerId);
        foreach (KeyValuePair<string, long> score in s_scores) lines.Add("score " + score.Key + " " + score.Value);
        foreach (string id in s_achievements) lines.Add("achievement " + id);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(StateFile, lines);
    }

    /// <summary>
    /// clientId and the flags are ignored, and nothing contacts Google Play.
    /// </summary>
    public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews)
    {
        Load();
        if (s_signedIn) P31NextFrame.Call(() => GPGManager.RaiseAuthenticationSucceeded(LocalPlayerId));
        else P31NextFrame.Call(() => GPGManager.RaiseAuthenticationFailed("Silent sign-in failed: no player signed in"));
    }

    /// <summary>
    /// No sign-in screen is shown and this cannot fail, unlike the real sign-in, which the player
    /// can cancel.
    /// </summary>
    public static void authenticate()
    {
        Load();
        s_signedIn = true;
        Save();
        P31NextFrame.Call(() => GPGManager.RaiseAuthenticationSucceeded(LocalPlayerId));
    }

    public static void submitScore(string leaderboardId, long score)
    {
        Load();
        if (!s_signedIn)
        {
            P31NextFrame.Call(() => GPGManager.RaiseSubmitScoreFailed(leaderboardId, "Not signed in"));
            return;
        }
        long best;
        // The higher score is kept for every leaderboard, whereas Play leaderboards can be set so
        // that a lower score ranks better.
        if (!s_scores.TryGetValue(leaderboardId, out best) || score > best) s_scores[leaderboardId] = score;
        Save();
        var report = new Dictionary<string, object> { { "leaderboardId", leaderboardId }, { "score", score } };
        P31NextFrame.Call(() => GPGManager.RaiseSubmitScoreSucceeded(leaderboardId, report));
    }

    public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
    {
        Load();
        if (!s_signedIn)
        {
            P31NextFrame.Call(() => GPGManager.RaiseUnlockFailed(achievementId, "Not signed in"));
            return;
        }
        bool newlyUnlocked = !s_achievements.Contains(achievementId);
        if (newlyUnlocked) s_achievements.Add(achievementId);
        Save();
        P31NextFrame.Call(() => GPGManager.RaiseUnlockSucceeded(achievementId, newlyUnlocked));
    }

    /// <summary>
    /// Only unlocked achievements are listed, each named by its id, while the real call gives
    /// metadata for every achievement of the game.
    /// </summary>
    public static List<GPGAchievementMetadata> getAllAchievementMetadata()
    {
        var list = new List<GPGAchievementMetadata>();
        Load();
        if (s_signedIn)
            foreach (var id in s_achievements) list.Add(new GPGAchievementMetadata { achievementId = id, name = id, progress = 100f, state = 0 });
        return list;
    }

    public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope) { Show("leaderboard " + leaderboardId); }

    public static void showAchievements() { Show("achievements"); }

    /// <summary>
    /// The view is only recorded and logged; no Play screen opens.
    /// </summary>
    static void Show(string view)
    {
        LastShownView = view;
        Debug.Log("PlayGameServices: show " + view);
    }
}
