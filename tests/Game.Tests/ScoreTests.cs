// Scores, high scores, leaderboards, achievements, Google Play Game Services and Parse with Facebook (the primary
// handler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests scoring end to end: in-run kills through AttackHit, high scores that outlast a restart,
/// and the Facebook/Parse and Google Play Game Services sign-in flows. Results are checked through
/// the leaderboard rows, the settings and the calls recorded by PlayGameServices and FlurryAndroid.
/// Tests that span a restart use two OnMain blocks: the first leaves state in settings,
/// ParseServer.json or PlayGameServices.txt, and the second quits, starts a new process and reads
/// it back. UseLeaderboardHandler swaps the manager's handler list by reflection for fixed rows,
/// and Rows flattens a page's rows into "rank name score" strings.
/// </summary>
public class ScoreTests : GameTest
{
    /// <summary>
    /// Shorthand for the score manager singleton, used by every test below.
    /// </summary>
    static ScoreManager Scores { get { return ScoreManager.instance; } }

    static void NoExceptions()
    {
        // Joins every recorded exception into the failure message so a failing test shows them
        // all.
        Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions.Select(e => e.ToString())));
    }

    // A kill by the player's sword on a fresh enemy: the path AttackHit takes in a run.
    static AttackHit Kill()
    {
        // Takes the first prefab bound to ObstacleType.Enemy in the level generator's bindings and
        // instantiates it.
        ObstacleEnemy prefab = (ObstacleEnemy)LevelGenerator.instance._obstacleTypeToPrefabBindings.First(b => b._obstacleType == ObstacleType.Enemy)._obstaclePrefab;
        ObstacleEnemy enemy = (ObstacleEnemy)UnityEngine.Object.Instantiate(prefab);
        // One frame lets the new enemy initialise before it is hit.
        Engine.RunFrames(1);
        // The enemy is the receiver and the player the sender, with a katana sword swing of 1000
        // damage, enough to kill and gib the enemy in the scoring test.
        return AttackHit.NewAttack(enemy, PlayerController.instance, AttackIdGenerator.GetNextAttackId(), AttackType.SwordSwing, ItemType.WeaponKatana, 1000f, 1f, 1f);
    }

    static GameObject Ui(string path)
    {
        // Looks the path up under the root UI object, and the assertion names the path if it is
        // missing.
        Transform t = GameObject.Find("UI").transform.Find(path);
        Assert.True(t != null, path);
        return t.gameObject;
    }

    // A primary score handler with a signed-in player ("me") whose leaderboards load: stands for a social network's handler.
    sealed class LeaderboardHandler : IScoreHandler
    {
        /// <summary>
        /// Rows handed to leaderboard loads; a copy is delivered one frame later through
        /// CallNextFrame on the score manager, so callers must run frames before the rows appear.
        /// </summary>
        public readonly List<Score> Scores = new List<Score>();
        public ScoringSystem ScoringSystem { get { return ScoringSystem.TestBench; } }
        public bool ShouldLoadHandler { get { return true; } }
        public void Setup() { }
        public void Teardown() { }
        /// <summary>
        /// Sign-in succeeds at once and reports the fixed player "me", whose row the leaderboard
        /// page marks.
        /// </summary>
        public void AuthenticatePlayer(bool silent, Action ok, Action<string> failed) { ok(); }
        public bool IsAvailable { get { return true; } }
        public bool IsPlayerAuthenticated { get { return true; } }
        public string PlayerId { get { return "me"; } }
        public string PlayerName { get { return "Me"; } }
        public bool SupportsScoreRanks { get { return true; } }
        public bool CanShowLeaderboard { get { return false; } }
        public bool CanLoadGetLeaderboardScores { get { return true; } }
        public void LoadLeaderboardScores(ScoreType type, ScoreRankType rank, ScoreTimeScope scope, Action<List<Score>> ok, Action<string> failed)
        {
            ZensaLor.ActionUtils.CallNextFrame(ScoreManager.instance, () => ok(Scores.ToList()));
        }
        /// <summary>
        /// Reports no stored high scores and a null dictionary, so only the local scores count.
        /// </summary>
        public void LoadHighScores(ScoreType[] types, Action<List<Score>, Dictionary<ScoreType, string>> done) { done(new List<Score>(), null); }
        public void SaveHighScore(Score score, Action ok, Action<string> failed) { ok(); }
        public void ShowLeaderboard(ScoreType type) { }
    }

    /// <summary>
    /// Overwrites the private _iScoreHandlers array with this handler alone, so any handler loaded
    /// at start is dropped for the rest of the process.
    /// </summary>
    static LeaderboardHandler UseLeaderboardHandler(params Score[] scores)
    {
        LeaderboardHandler handler = new LeaderboardHandler();
        handler.Scores.AddRange(scores);
        typeof(ScoreManager).GetField("_iScoreHandlers", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Scores, new IScoreHandler[] { handler });
        return handler;
    }

    [Fact]
    public void InRunScoring_HitsAndKillsAddPointsAndTheComboBonus()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            List<string> events = new List<string>();
            ZombitsuScoreManager.OnComboEnded += (combo, kills) => events.Add("combo " + combo + "/" + kills);
            ScoreManager.OnScoreUpdated += score => events.Add(score.ScoreType + " " + score.Value);

            AttackHit hit = Kill();
            Assert.True(hit.IsKillHit);
            ObstacleEnemy enemy = (ObstacleEnemy)hit.Receiver;
            Assert.True(enemy.LastAttackHitCausedGibs); // a blow this strong gibs, which trebles the swing's points
            // Expected points are the swing's points trebled, plus the enemy's kill points, times
            // the score multiplier, truncated to long. For instance, a swing worth 10, a kill
            // worth 5 and a multiplier of 2 would give (30 + 5) × 2 = 70.
            long points = (long)((AttackType.SwordSwing.GetScorePoints() * 3 + enemy._killScorePoints) * ZombitsuScoreManager.instance.ScoreMultiplier);
            Assert.Equal(1, ZombitsuScoreManager.instance.KillCount);
            Assert.Equal(1, Scores.GetScore(ScoreType.ZombieKills).Value);
            long afterHit = Scores.GetScore(ScoreType.Points).Value;
            Assert.Equal(points, afterHit);

            // When the combo ends, OnComboEnded reports one combo of one kill, and Points grows by
            // exactly one.
            RunUntil(() => events.Contains("combo 1/1"));
            Assert.Equal(afterHit + 1, Scores.GetScore(ScoreType.Points).Value);
            Assert.Contains("combo 1/1", events);
            Assert.Contains("ZombieKills 1", events);
            NoExceptions();
        });
    }

    [Fact]
    public void HighScores_TheBestSurvivesARestartAndABetterRunSavesToEveryHandler()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Scores 300 and records the statistic, then resets the run and the current
            // statistics; the 300 stays as the high score.
            Scores.IncrementScoreValue(ScoreType.Points, 300);
            StatisticsManager.instance.UpdateStatistic(StatisticType.PointsHighest, 300);
            ZombitsuScoreManager.instance.Reset(true);
            StatisticsManager.instance.ResetCurrentStatistics();
            Assert.Equal(300, Scores.GetScore(ScoreType.Points).HighScore);

            // A better run of 500 saves; the frames let the handlers finish before the total
            // statistic is read.
            Scores.IncrementScoreValue(ScoreType.Points, 500);
            StatisticsManager.instance.UpdateStatistic(StatisticType.PointsHighest, 500);
            Assert.True(Scores.TrySaveHighScore(ScoreType.Points));
            Engine.RunFrames(5);
            Assert.Equal(500, StatisticsManager.instance.GetStatistic(StatisticType.PointsHighest, StatisticStoreType.Total));
            StatisticsManager.instance.ResetCurrentStatistics();
            // The best is persisted in settings under the key "STATISTIC_" followed by the
            // statistic's integer value.
            Assert.Equal(500, SettingsManager.GetInt("STATISTIC_" + (int)StatisticType.PointsHighest, 0));
        });
        OnMain(() =>
        {
            // The new process reloads the 500 from storage.
            Engine.Quit();
            NewProcess();
            StartUntilSplashHides();
            Assert.Equal(500, Scores.GetScore(ScoreType.Points).HighScore);
            NoExceptions();
        });
    }

    static string[] Rows(string page)
    {
        // Each row becomes its rank, name and score label texts joined by single spaces, in child
        // order.
        return Ui(page).GetComponentsInChildren<LeaderboardItemDisplay>().Select(r => r._labelRank.text + " " + r._labelName.text + " " + r._labelScore.text).ToArray();
    }

    [Fact]
    public void SignInFromTheLeaderboardButton_SignsInWithFacebookAndParseSavesTheBestShowsRankedRowsAndIsRemembered()
    {
        OnMain(() =>
        {
            // the server holds a friend's best
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "ParseServer.json"),
                "[{\"Username\":\"" + Prime31.FacebookCombo.LocalFriends[0][0] + "\",\"name\":\"Ann\",\"Scores\":{\"Points\":5000}}]");
            StartUntilSplashHides();
            // Reset after 420 points makes 420 the local best that sign-in saves to the server.
            Scores.IncrementScoreValue(ScoreType.Points, 420);
            Scores.Reset();

            // Clicking the leaderboard button signs in and loads the page; the wait ends once both
            // rows are shown.
            UICamera.SimulateClick(Ui("Camera/Main/ButtonLeaderboard"));
            RunUntil(() => Rows("Camera/Leaderboard").Length == 2);

            // The Parse user's name is the local Facebook player id.
            Assert.Equal(Prime31.FacebookCombo.LocalPlayerId, Parse.ParseUser.CurrentUser.Username);
            Assert.Equal("Leaderboard", MenuPageManager.CurrentMenuName);
            // Rows are ranked by score, and scores carry thousands separators.
            Assert.Equal(new[] { "1 Ann 5,000", "2 Local Player 420" }, Rows("Camera/Leaderboard"));
            NoExceptions();
        });
        OnMain(() =>
        {
            Engine.Quit();
            NewProcess();
            StartUntilSplashHides();
            // The restarted game is still signed in, and the best of 420 arrives asynchronously,
            // hence the wait.
            Assert.True(Scores.IsPlayerAuthenticated);
            RunUntil(() => Scores.GetScore(ScoreType.Points).HighScore == 420);
            Assert.Equal(420, Scores.GetScore(ScoreType.Points).HighScore);
            UICamera.SimulateClick(Ui("Camera/Main/ButtonLeaderboard"));
            RunUntil(() => Rows("Camera/Leaderboard").Length == 2);
            Assert.Equal("2 Local Player 420", Rows("Camera/Leaderboard")[1]);
            NoExceptions();
        });
    }

    [Fact]
    public void LeaderboardPage_ShowsRankNameAndScoreRowsWithThePlayersRowMarked()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Both scores carry a friend rank, which is what the page shows as the rank label.
            Score first = new Score(ScoreType.Points, 1234, "f1", "Ann");
            first.SetRank(ScoreRankType.Friend, new ScoreRank(1));
            Score me = new Score(ScoreType.Points, 900, "me", "Me");
            me.SetRank(ScoreRankType.Friend, new ScoreRank(2));
            UseLeaderboardHandler(first, me);

            MenuPageManager.ShowMenu("Leaderboard", true, ScoreType.Points);
            // Three seconds cover the handler's next-frame delivery of the rows.
            Engine.RunSeconds(3);

            LeaderboardItemDisplay[] rows = Ui("Camera/Leaderboard").GetComponentsInChildren<LeaderboardItemDisplay>();
            Assert.Equal(new[] { "1 Ann 1,234", "2 Me 900" }, rows.Select(r => r._labelRank.text + " " + r._labelName.text + " " + r._labelScore.text).ToArray());
            // Only the row whose player id matches the handler's "me" uses the highlight colour.
            Assert.Equal(rows[1]._backgroundColorMe, rows[1]._background.color);
            Assert.NotEqual(rows[0]._backgroundColorMe, rows[0]._background.color);
            NoExceptions();
        });
    }

    [Fact]
    public void NextFriendIndicator_ComesFromTheFriendsCache()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Bob at 200 and Ann at 100. After the reset the friends cache holds three entries,
            // one more than the handler's two rows.
            UseLeaderboardHandler(new Score(ScoreType.Points, 200, "f2", "Bob"), new Score(ScoreType.Points, 100, "f1", "Ann"));
            ZombitsuScoreManager.instance.Reset(true);
            Engine.RunFrames(2);
            Assert.Equal(3, ZombitsuScoreManager.instance.FriendsLeaderboardCache.GetLeaderboard().Count);

            MenuPageManager.ShowMenu("HUD");
            Engine.RunSeconds(1);
            // At 50 points the indicator shows 100, the lowest friend score above the player's,
            // rather than Bob's 200.
            Scores.SetScoreValue(ScoreType.Points, 50);
            NextFriendsScoreIndicator indicator = Ui("Camera/HUD").GetComponentInChildren<NextFriendsScoreIndicator>();
            RunUntil(() => indicator._label.text == "100");
            Engine.RunSeconds(1);
            Assert.Equal("100", indicator._label.text);
            // A second later the indicator's scale is back to one.
            Assert.Equal(Vector3.one, indicator.transform.localScale);
            NoExceptions();
        });
    }

    [Fact]
    public void AvatarDownload_WithoutNetworkReportsTheAvatarNotLoaded()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            List<string> notLoaded = new List<string>();
            ScoreManager.OnAvatarNotLoaded += id => notLoaded.Add(id);
            // With no network, LoadAvatar reports the id as not loaded before any frame runs.
            Application.internetReachability = NetworkReachability.NotReachable;
            Scores.LoadAvatar("fb:f2", new Vector2(64, 64));
            Assert.Equal(new[] { "fb:f2" }, notLoaded);
            NoExceptions();
        });
    }

    // After a death: Mission -> GameOverLeaderboard, whose Connect button signs in with Facebook and shows the player among the
    // friends with their avatars (the picture host mapped to the stand-in server); the invite button then invites them.
    [Fact]
    public void GameOverLeaderboard_AfterADeathConnectsShowsThePlayerAmongTheFriendsWithAvatarsAndInvitesThem()
    {
        string friend = Prime31.FacebookCombo.LocalFriends[0][0];
        // A unique temporary folder per run; the friend's subfolder holds the picture the local
        // server serves.
        string folder = Path.Combine(Path.GetTempPath(), "score-avatars-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, friend));
        int port = new Server.StandInServer().Start(folder);
        // Routes graph.facebook.com to the local port for the game; the finally block clears the
        // variable even when the test fails.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "graph.facebook.com=127.0.0.1:" + port);
        try
        {
            OnMain(() =>
            {
                // A 64 by 64 PNG written as the friend's picture, whose width is checked later.
                File.WriteAllBytes(Path.Combine(folder, friend, "picture"), new Texture2D(64, 64).EncodeToPNG());
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "ParseServer.json"),
                    "[{\"Username\":\"" + friend + "\",\"name\":\"Ann\",\"Scores\":{\"Points\":5000}}]");
                StartUntilSplashHides();
                TutorialController.instance.IsEnabled = false;
                UICamera.SimulateClick(Ui("Camera/Main/ButtonBackground"));
                // Waits up to 120 seconds for the run to end and the Mission page to show; with
                // the tutorial disabled, a death ends the run.
                for (int i = 0; i < 120 && MenuPageManager.CurrentMenuName != "Mission"; i++) Engine.RunSeconds(1);
                Engine.RunSeconds(3);
                UICamera.SimulateClick(Ui("Camera/Mission/ButtonNext"));
                Engine.RunSeconds(3);
                Assert.Equal("GameOverLeaderboard", MenuPageManager.CurrentMenuName);

                UICamera.SimulateClick(Ui("Camera/GameOverLeaderboard/ButtonConnectFacebook"));
                RunUntil(() => Rows("Camera/GameOverLeaderboard").Length == 2);
                // The player's row shows its high score formatted with thousands separators, below
                // Ann's 5,000.
                Assert.Equal(new[] { "1 Ann 5,000", "2 Local Player " + Scores.GetScore(ScoreType.Points).HighScore.ToString("N0") }, Rows("Camera/GameOverLeaderboard"));
                LeaderboardItemDisplay ann = Ui("Camera/GameOverLeaderboard").GetComponentsInChildren<LeaderboardItemDisplay>()[0];
                RunUntil(() => ann._textureAvatar.mainTexture != null);
                Assert.Equal(64, ann._textureAvatar.mainTexture.width);

                UICamera.SimulateClick(Ui("Camera/GameOverLeaderboard/buttonInviteFriends"));
                Engine.RunFrames(3);
                // The invite logs an InviteFacebookFriends event counting two recipients.
                Assert.Contains(FlurryAndroid.LoggedEvents, e => e.StartsWith("InviteFacebookFriends") && e.Contains("RecipientCount: 2"));
                UICamera.SimulateClick(Ui("Camera/GameOverLeaderboard/ButtonNext"));
                Engine.RunSeconds(3);
                Assert.Equal("GameOver", MenuPageManager.CurrentMenuName);
                NoExceptions();
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    [Fact]
    public void GooglePlay_SignInAndOutSubmitAScoreShowTheLeaderboardAndAchievements()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Not signed in at start; showing the leaderboard signs in and records the shown view.
            Assert.False(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            Scores.ShowLeaderboard(ScoreType.Points);
            Engine.RunFrames(3);
            Assert.True(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            Assert.Equal("leaderboard leaderboard_points", PlayGameServices.LastShownView);

            // Seven kills, a reset, then nine: the best, 9, is submitted to the kills leaderboard.
            Scores.IncrementScoreValue(ScoreType.ZombieKills, 7);
            Scores.Reset();
            Scores.IncrementScoreValue(ScoreType.ZombieKills, 9);
            Assert.True(Scores.TrySaveHighScore(ScoreType.ZombieKills));
            Engine.RunFrames(3);
            Assert.Equal(9, PlayGameServices.SubmittedScores["leaderboard_zombie_kills"]);

            AchievementManager.instance.ShowAchievementsList();
            Assert.Equal("achievements", PlayGameServices.LastShownView);

            GooglePlayGameServicesAuthenticationWrapper.SignOut();
            Assert.False(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            NoExceptions();
        });
    }

    [Fact]
    public void Achievements_UnlockOncePayTheirCoinsShowTheNotificationAndSyncWithGooglePlay()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Showing the list first signs in to Google Play, so the unlock below also reaches it.
            AchievementManager.instance.ShowAchievementsList();
            Engine.RunFrames(3);
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            List<AchievementType> unlocked = new List<AchievementType>();
            AchievementManager.OnAchievementUnlocked += (type, shown) => unlocked.Add(type);

            // The first unlock succeeds and a repeat returns false; coins and the notification
            // come only once.
            Assert.True(AchievementManager.instance.UnlockAchievement(AchievementType.ZombieHunter));
            Assert.False(AchievementManager.instance.UnlockAchievement(AchievementType.ZombieHunter));
            MenuPageNotificationWindow window = Ui("Camera/Notification").GetComponent<MenuPageNotificationWindow>();
            RunUntil(() => window._message.text != "");

            // The unlocked-achievements cache is a comma-terminated list, holding a single entry
            // after the one unlock.
            Assert.Equal("1,", SettingsManager.GetString("UNLOCKED_ACHIEVEMENTS_CACHE", ""));
            Assert.Equal(coins + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Equal(new[] { AchievementType.ZombieHunter }, unlocked);
            Assert.Contains("achievement_zombie_hunter", PlayGameServices.UnlockedAchievements);
            Assert.Equal("Zombie Hunter", window._message.text);
            NoExceptions();
        });
    }

    [Fact]
    public void ParseHighScores_ASessionTheServerRefusesLogsOut_TheLeaderboardSignsInAnewAndTheLocalBestHolds()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // The first start signs in through the leaderboard button and leaves the session
            // stored for the next process.
            UICamera.SimulateClick(Ui("Camera/Main/ButtonLeaderboard"));
            RunUntil(() => MenuPageManager.CurrentMenuName == "Leaderboard");
            Assert.True(Scores.IsPlayerAuthenticated);
        });
        OnMain(() =>
        {
            Engine.Quit();
            NewProcess();
            File.Delete(Path.Combine(Application.persistentDataPath, "ParseServer.json")); // the server has lost the account
            // Logged captures the log of the startup, which finds the session refused and logs
            // out.
            Assert.Contains("Player is not authenticated with Parse, logging out of parse and facebook", Logged(StartUntilSplashHides));
            Assert.False(Scores.IsPlayerAuthenticated);
            // 250, a reset, then 300, so the local best is 300 before signing in again.
            Scores.IncrementScoreValue(ScoreType.Points, 250);
            Scores.Reset();
            Scores.IncrementScoreValue(ScoreType.Points, 300);
            Assert.True(Scores.TrySaveHighScore(ScoreType.Points));

            UICamera.SimulateClick(Ui("Camera/Main/ButtonLeaderboard"));
            // Signing in anew shows one row, the player's 300, from a server that has no other
            // users.
            RunUntil(() => Rows("Camera/Leaderboard").Length == 1);
            Assert.True(Scores.IsPlayerAuthenticated);
            Assert.Equal(new[] { "1 Local Player 300" }, Rows("Camera/Leaderboard"));
            Assert.Equal(300, Scores.GetScore(ScoreType.Points).HighScore);
            NoExceptions();
        });
    }

    [Fact]
    public void SignIn_ASilentTryDoesNotBlockTheNext_ASignedInPlayerIsAnswered_TheNextStartSignsInSilentlyAndSyncsAchievements()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            AchievementManager.instance.UnlockAchievement(AchievementType.ZombieHunter); // signed out: in the local cache only
            // A silent sign-in returns without leaving one in progress, so the next sign-in is not
            // blocked.
            GooglePlayGameServicesAuthenticationWrapper.AuthenticateUser(true);
            Assert.False(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticationInProgress);
            AchievementManager.instance.ShowAchievementsList(); // Google Play's sign-in, then its achievements
            Engine.RunFrames(3);
            Assert.True(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            Scores.AuthenticatePlayer();
            RunUntil(() => Scores.IsPlayerAuthenticated);
            Assert.True(Scores.IsPlayerAuthenticated);
            // Asking again while signed in completes with true.
            System.Threading.Tasks.Task<bool> signIn = Scores.AuthenticatePlayerAsync();
            RunUntil(() => signIn.IsCompleted);
            Assert.True(signIn.Result);
            // The achievement unlocked while signed out has not been sent to Google Play yet in
            // this process.
            Assert.DoesNotContain("achievement_zombie_hunter", PlayGameServices.UnlockedAchievements);
            Engine.Quit();
        });
        OnMain(() =>
        {
            NewProcess();
            StartUntilSplashHides();
            // The next start signs in silently and sends the cached achievement.
            Assert.True(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            Assert.Contains("achievement_zombie_hunter", PlayGameServices.UnlockedAchievements);
            NoExceptions();
        });
    }

    [Fact]
    public void Achievements_OneEarnedOnAnotherDeviceIsKeptAfterTheSync_ASignedOutStartDoesNotPayItAgain()
    {
        // Captured so the second block rewrites the same file.
        string playServices = null;
        OnMain(() =>
        {
            playServices = Path.Combine(Application.persistentDataPath, "PlayGameServices.txt");
            // The service file lists a signed-in player who already has the achievement, as if
            // earned on another device.
            File.WriteAllLines(playServices, new[] { "player " + PlayGameServices.LocalPlayerId, "achievement achievement_zombie_hunter" });
            StartUntilSplashHides();
            Assert.True(GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated);
            Engine.Quit();
        });
        OnMain(() =>
        {
            NewProcess();
            // Without the player line this start is signed out, yet the synced achievement stays
            // unlocked and unlocking it again pays no coins.
            File.WriteAllLines(playServices, new[] { "achievement achievement_zombie_hunter" }); // signed out on this device
            StartUntilSplashHides();
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            Assert.True(AchievementManager.instance.IsAchievementUnlocked(AchievementType.ZombieHunter));
            Assert.False(AchievementManager.instance.UnlockAchievement(AchievementType.ZombieHunter));
            Assert.Equal(coins, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
        });
    }
}
