// Settings: remote settings updates from the stand-in server, news, push and local notifications (version info and feedback
// have no caller in this version: see README).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class SettingsUpdateTests : GameTest
{
    // The settings site of one test: its own stand-in server on a folder, GAME_HOSTS pointing the settings site at it.
    sealed class Site : IDisposable
    {
        /// <summary>
        /// Each Site owns its own server, started in the constructor and stopped in Dispose, so
        /// tests do not share served files or request logs.
        /// </summary>
        readonly Server.StandInServer _server = new Server.StandInServer();
        /// <summary>
        /// The console writer in place before the redirect, kept so Dispose can put it back.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        public readonly string Folder = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), "site");
        /// <summary>
        /// Collects everything written to the console while the Site exists; the tests count
        /// request lines and warning messages in it.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();

        public Site()
        {
            Directory.CreateDirectory(Folder);
            // Start returns the port it listens on, and the settings host is mapped to that port.
            // The folder is created first so the server has a directory to serve.
            Environment.SetEnvironmentVariable("GAME_HOSTS", "sylatro.example=127.0.0.1:" + _server.Start(Folder));
            // Synchronized serializes writes to Log, so output from several threads cannot
            // interleave mid-line.
            Console.SetOut(TextWriter.Synchronized(Log));
        }

        /// <summary>
        /// Passing false writes a plain body, which the second test expects the game to refuse.
        /// </summary>
        public void Serve(string json, bool encoded = true) { SettingsSite.Write(Folder, json, encoded); }

        public void Dispose()
        {
            // Undoes the constructor: restores the console, stops the server, and clears
            // GAME_HOSTS so later tests cannot reach this port.
            Console.SetOut(_console);
            _server.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    /// <summary>
    /// Version bounds are added only when given. Traced through the first test with installed
    /// version 1.3.0: NEWS_URL from "2.0" is left out, while MORE_GAMES_URL from "1.0" to "1.3.0"
    /// is applied, so the upper bound includes the version itself.
    /// </summary>
    static Hashtable Setting(string key, object value, string versionFrom = null, string versionTo = null)
    {
        Hashtable setting = new Hashtable { { "key", key }, { "value", value } };
        if (versionFrom != null) setting["version_from"] = versionFrom;
        if (versionTo != null) setting["version_to"] = versionTo;
        return setting;
    }

    static string Config(string id, params Hashtable[] settings)
    {
        // A ttl of 0 makes the game ask again on every resume, which the first test relies on.
        return new Hashtable { { "id", id }, { "ttl", 0.0 }, { "settings", new ArrayList(settings) } }.toJson();
    }

    static string News(string id, string validTo)
    {
        // The JSON is built by concatenation without escaping, so id and validTo must not contain
        // quotes.
        return "{\"Id\":\"" + id + "\",\"ValidFrom\":\"2000-01-01\",\"ValidTo\":\"" + validTo + "\",\"Description\":{\"English\":\"A new dojo\"}}";
    }

    // Runs frames until the condition holds (real-time limit: the downloads are real HTTP).
    static void Until(Func<bool> condition)
    {
        // Frames keep running until the condition holds or 30 wall-clock seconds pass. The final
        // Assert evaluates the condition again, so a timeout fails the test.
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed.TotalSeconds < 30) Engine.RunFrames(1);
        Assert.True(condition());
    }

    static void StartToMainMenu()
    {
        StartUntilSplashHides();
    }

    static int Count(string text, string part)
    {
        int n = 0;
        // Each search restarts one character after the previous match, so overlapping matches
        // count: "aa" in "aaa" gives 2.
        for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal)) n++;
        return n;
    }

    [Fact]
    public void SettingsUpdate_AppliesTheEncodedConfigAndTheListenersReReadTheirSettings()
    {
        string catalogue = Resources.Load<TextAsset>("ItemTypeData").text.Replace("\"Cost\": 2500", "\"Cost\": 1234");
        using (Site site = new Site())
        {
            site.Serve(Config("update-7",
                Setting("DAILY_REWARD_ITEMS", "Coins1k#Gems10"),
                Setting("SETTINGS_UPDATE_DOWNLOAD_TIMEOUT", 8.5),
                Setting("BUTTON_JOIN_MAILING_LIST_ENABLED", true),
                Setting("ITEM_TYPE_DATA_CONFIGURATION", catalogue),
                Setting("INSTALLED_VERSION", "9.9.9"),
                Setting("NEWS_URL", "http://news.example/", "2.0"),
                Setting("MORE_GAMES_URL", "http://more.example/", "1.0", "1.3.0")));
            OnMain(() =>
            {
                int updated = 0;
                Program.Start();
                // The handler is attached before any frame runs, so the download started by
                // Program.Start is still counted.
                SettingsUpdateManager.OnSettingsUpdated += () => updated++;
                Until(() => updated == 1 && ItemTypeDataStore.IsLoaded && ItemType.WeaponSamuraiSword.GetCost() == 1234);
                Engine.RunSeconds(15);

                Assert.Equal("Coins1k#Gems10", SettingsManager.DailyRewardItems);
                Assert.Equal(8.5f, SettingsManager.SettingUpdateDownloadTimeout);
                // The boolean true is read back as the int 1.
                Assert.Equal(1, SettingsManager.GetInt("BUTTON_JOIN_MAILING_LIST_ENABLED"));
                Assert.Equal("http://more.example/", SettingsManager.GetString("MORE_GAMES_URL"));
                Assert.Equal("update-7", SettingsManager.SettingUpdateId);
                Assert.Equal(0f, SettingsManager.SettingUpdateTTL);
                Assert.Equal("DAILY_REWARD_ITEMS,SETTINGS_UPDATE_DOWNLOAD_TIMEOUT,BUTTON_JOIN_MAILING_LIST_ENABLED,ITEM_TYPE_DATA_CONFIGURATION,MORE_GAMES_URL",
                    SettingsManager.GetString("LAST_SETTING_UPDATE_KEYS"));
                Assert.Equal("1.3.0", SettingsManager.InstalledVersion);
                Assert.False(SettingsManager.HasKey("NEWS_URL"));

                // on resume it asks again (ttl 0): the same id changes nothing but still reports an update
                Engine.Pause(true);
                Engine.Pause(false);
                Until(() => updated == 2);
                // One request comes from the start and one from the resume.
                Assert.Equal(2, Count(site.Log.ToString(), "GET /go?app=zombitsu-android"));
                Assert.Empty(Engine.Exceptions);
            });
        }
    }

    [Fact]
    public void SettingsUpdate_RefusesAPlainBodyAndReportsNotUpdatedAfterThreeTries()
    {
        using (Site site = new Site())
        {
            site.Serve(Config("plain-1", Setting("DAILY_REWARD_ITEMS", "Gems1000")), false);
            OnMain(() =>
            {
                bool notUpdated = false, updated = false;
                Program.Start();
                SettingsUpdateManager.OnSettingsNotUpdated += () => notUpdated = true;
                SettingsUpdateManager.OnSettingsUpdated += () => updated = true;
                Until(() => notUpdated);

                string log = site.Log.ToString();
                // The game tries three times and rejects each plain body with the same message
                // before raising OnSettingsNotUpdated.
                Assert.Equal(3, Count(log, "GET /go?"));
                Assert.Equal(3, Count(log, "SettingsUpdateManager: Downloaded config was not compressed and is therefore insecure, ignoring it!"));
                Assert.False(updated);
                // The defaults stay in place: the built-in daily reward list, and update id "0"
                // since no update was accepted.
                Assert.Equal("Coins500#Coins1k#Coins2k#Coins4k#Coins10k", SettingsManager.DailyRewardItems);
                Assert.Equal("0", SettingsManager.SettingUpdateId);
                Assert.Empty(Engine.Exceptions);
            });
        }
    }

    [Fact]
    public void SettingsUpdate_ADownloadThatHangsTimesOutAsNotUpdated()
    {
        // Port 0 lets the system pick a free port. The listener never accepts or answers, so the
        // download can only end by its timeout.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        Environment.SetEnvironmentVariable("GAME_HOSTS", "sylatro.example=127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
        try
        {
            OnMain(() =>
            {
                // The timeout is stored before Program.Start so the game reads 0.5 s, well inside
                // the 30-second limit of Until.
                PlayerPrefs.SetFloat("SETTINGS_UPDATE_DOWNLOAD_TIMEOUT", 0.5f);
                PlayerPrefs.Save();
                bool notUpdated = false;
                Program.Start();
                SettingsUpdateManager.OnSettingsNotUpdated += () => notUpdated = true;
                Until(() => notUpdated);
                Assert.Equal("0", SettingsManager.SettingUpdateId);
            });
        }
        finally
        {
            // Runs even when an assertion fails, so the port and the host mapping do not leak into
            // other tests.
            silent.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    [Fact]
    public void SettingsUpdate_AnUpgradeInstallDeletesThePreviousRemoteKeys()
    {
        OnMain(() =>
        {
            StartToMainMenu();
            // These four calls set up an earlier install at 1.2.0 with one remote key recorded as
            // coming from an update.
            SettingsManager.SetString("DAILY_REWARD_ITEMS", "Gems1000");
            SettingsManager.SetString("LAST_SETTING_UPDATE_KEYS", "DAILY_REWARD_ITEMS");
            SettingsManager.SetString("INSTALLED_VERSION", "1.2.0");
            SettingsManager.Save();
            // On the next start the stored version differs from 1.3.0, so the keys listed in
            // LAST_SETTING_UPDATE_KEYS, and that list itself, are deleted.
            NewProcess();
            StartToMainMenu();
            Assert.False(SettingsManager.HasKey("DAILY_REWARD_ITEMS"));
            Assert.False(SettingsManager.HasKey("LAST_SETTING_UPDATE_KEYS"));
            Assert.Equal("1.3.0", SettingsManager.InstalledVersion);
        });
    }

    [Fact]
    public void News_AValidUnreadItemBecomesTheCurrentNewsItemAndReadOrOutOfDateOnesDoNot()
    {
        using (Site site = new Site())
        {
            // The startup config has no settings, so no news exists before the first call to
            // update.
            site.Serve(Config("news-a"));
            OnMain(() =>
            {
                string raised = null;
                int updates = 0;
                StartToMainMenu();
                NewsManager.OnNewNewsItem += item => raised = item.Id;
                // Each call serves a fresh id (news-1, news-2, ...) so the game treats it as new,
                // forces a check, and waits for it. The handler is removed afterwards so handlers
                // do not pile up across calls.
                Func<string, NewsManager.NewsItem> update = news =>
                {
                    site.Serve(Config("news-" + ++updates, Setting("NEWS", news)));
                    bool done = false;
                    Action onDone = () => done = true;
                    SettingsUpdateManager.OnSettingsUpdated += onDone;
                    SettingsUpdateManager.CheckForUpdates(true);
                    Until(() => done);
                    SettingsUpdateManager.OnSettingsUpdated -= onDone;
                    return NewsManager.instance.CurrentNewsItem;
                };

                NewsManager.NewsItem current = update(News("n1", "2099-12-31"));
                Assert.Equal("n1", raised);
                Assert.True(current.IsValid);
                Assert.Equal("A new dojo", current.Description);

                // Once read, the same item served again is no longer valid. An item whose ValidTo
                // has passed is never valid. Since raised stays null, neither of them raised
                // OnNewNewsItem.
                current.HasBeenRead = true;
                raised = null;
                Assert.False(update(News("n1", "2099-12-31")).IsValid);
                Assert.False(update(News("n2", "2001-01-01")).IsValid);
                Assert.Null(raised);
                Assert.Empty(Engine.Exceptions);
            });
        }
    }

    [Fact]
    public void Push_TheFirstStartRegistersAndAStartFromAPushOpensItsUrl_TheRewardsReadNoLocalNotification()
    {
        Environment.SetEnvironmentVariable("GAME_PUSH_NOTIFICATION", "{\"cmd\":{\"url\":\"news.example/dojo\"}}");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            OnMain(() =>
            {
                StartToMainMenu();
                Assert.Single(AndroidDevice.PushRegistrations);
                Assert.Equal(true, AndroidDevice.PushRegistrations[0][3]);
                Assert.Equal("http://news.example/dojo", Application.lastOpenedURL);
                Assert.Equal(200 + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins)); // the new install's coins and the first day's reward
                Assert.DoesNotContain("Unknown local notification reward data", log.ToString());

                // Clears the opened url, then pauses and resumes. The push is not opened again and
                // no second registration happens.
                Application.lastOpenedURL = null;
                Engine.Pause(true);
                Engine.Pause(false);
                Engine.RunFrames(2);
                Assert.Null(Application.lastOpenedURL);
                Assert.Single(AndroidDevice.PushRegistrations);
            });
        }
        finally
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("GAME_PUSH_NOTIFICATION", null);
        }
    }

    [Fact]
    public void LocalNotifications_PauseSchedulesTheRewardsResumeCancelsThemAndAStartFromOneCreditsItsReward()
    {
        int coins = 0;
        OnMain(() =>
        {
            StartToMainMenu();
            Engine.RunFrames(2);
            Engine.Pause(true);
            // Pausing schedules four notifications. The payload of the third names Coins2k, and
            // their four ids are stored as a comma-separated list.
            Assert.Equal(4, AndroidDevice.ScheduledNotifications.Count);
            Assert.Contains("\"RewardItem\":\"Coins2k\"", (string)AndroidDevice.ScheduledNotifications[2][4]);
            Assert.Equal(4, SettingsManager.GetString("LOCAL_NOTIFICATION_IDS").Split(',').Length);
            Engine.Pause(false);
            Engine.RunFrames(1);
            // Resuming cancels all of them and empties the stored list to "".
            Assert.Empty(AndroidDevice.ScheduledNotifications);
            Assert.Equal("", SettingsManager.GetString("LOCAL_NOTIFICATION_IDS"));
            // The balance after the first run is the baseline for the second process.
            coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
        });

        // The next process starts as if from the Coins2k notification, so its balance must be
        // exactly 2000 above the baseline.
        Environment.SetEnvironmentVariable("GAME_LOCAL_NOTIFICATION", "{\"RewardItem\":\"Coins2k\",\"Days\":\"3\"}");
        try
        {
            OnMain(() =>
            {
                NewProcess();
                StartToMainMenu();
                Assert.Equal(coins + 2000, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_LOCAL_NOTIFICATION", null);
        }
    }
}
