// Advertising and analytics: interstitials and their gates, rewarded video, more games, the network adapters,
// analytics dispatch and the MixPanel tracker, on the managers that scene 0's loader builds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ChartboostSDK;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test runs its steps inside OnMain and moves time only through Engine frames (RunSeconds,
/// RunFrames, or Until, which calls RunFrames), so caching, ad callbacks and rewards happen only
/// while those frames run; every test except the MixPanel one starts the game with Boot first.
/// </summary>
public class AdvertisingTests : GameTest
{
    // The game started (no settings site reachable) and at its main menu; 5 s after the settings check the points are cached.
    static void Boot()
    {
        StartUntilSplashHides();
    }

    // A player who installed long ago, with no show frequency left.
    static void AllowInterstitials()
    {
        // Right after Boot an interstitial is refused even at frequency 0, as the second test
        // shows, so both values are needed: a negative install delay and a zero frequency let the
        // next ShowInterstitial pass both gates.
        SettingsManager.SetFloat("ADVERTISING_INTERSTITIAL_DELAY_FROM_GAME_INSTALL", -1);
        SettingsManager.SetFloat("ADVERTISING_INTERSTITIAL_SHOW_FREQUENCY", 0);
    }

    static IAdvertisingHandler Handler(AdvertisingSystem system)
    {
        // Picks the loaded handler of one network; First throws InvalidOperationException when
        // that network has no loaded handler, which fails the calling test at that point.
        return AdvertisingManager.GetLoadedAvertisingHandlers().First(h => h.AdvertisingSystem == system);
    }

    static bool ChartboostHas(AdvertisingPoint point)
    {
        // The Chartboost location is looked up by the point's enum name, so a point and its
        // Chartboost location share one name, for example main_menu.
        return CBExternal.hasInterstitial(CBLocation.locationFromName(point.ToString()));
    }

    static int Coins()
    {
        return PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
    }

    [Fact]
    public void Interstitials_ShowAtTheGamePointsThroughTheSelectedNetworkThenItsFallback()
    {
        OnMain(() =>
        {
            Boot();
            AllowInterstitials();
            // After Boot the main_menu ad is already cached at Chartboost, the network the first
            // show goes through, and the show uses that cached ad up.
            Assert.True(ChartboostHas(AdvertisingPoint.main_menu));
            Assert.True(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            Assert.False(ChartboostHas(AdvertisingPoint.main_menu));

            // Chartboost has no level_complete ad left: the configured fallback (HeyZap) shows it
            CBExternal.showInterstitial(CBLocation.locationFromName("level_complete"));
            // HeyZap must hold its own level_complete ad before the show and lose it after, which
            // shows the ad came from HeyZap and not from Chartboost.
            Assert.True(HZInterstitialAd.isAvailable("level_complete"));
            Assert.True(AdvertisingManager.ShowInterstitial(AdvertisingPoint.level_complete));
            Assert.False(HZInterstitialAd.isAvailable("level_complete"));

            bool done = false;
            // CacheAndShowInterstitial returns true at once, but its callback only runs while
            // frames run; 0.2 s of frames is enough for done to be set and for the pause_menu ad
            // to be used up.
            Assert.True(AdvertisingManager.CacheAndShowInterstitial(AdvertisingPoint.pause_menu, () => done = true));
            Engine.RunSeconds(0.2f);
            Assert.True(done);
            Assert.False(ChartboostHas(AdvertisingPoint.pause_menu));

            // Boot's points were cached 5 s after the settings check, and 6 s of frames here lets
            // the main_menu ad shown above be cached again.
            Engine.RunSeconds(6);
            Assert.True(ChartboostHas(AdvertisingPoint.main_menu));
            // Any exception the engine recorded while these frames ran fails the test here.
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Interstitials_HeldBackByInstallDelayAndFrequency_TurnedOffByRemoveAdsOrPaidApp()
    {
        OnMain(() =>
        {
            Boot();
            SettingsManager.SetFloat("ADVERTISING_INTERSTITIAL_SHOW_FREQUENCY", 0);
            // Frequency 0 alone is not enough right after Boot: the install-delay gate still
            // refuses, and the refused call leaves the Chartboost ad cached.
            Assert.False(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            Assert.True(ChartboostHas(AdvertisingPoint.main_menu));

            AllowInterstitials();
            Assert.True(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            Engine.RunSeconds(6);
            // One ad has just been shown, so with a 300 s show frequency a second show 6 s later
            // is refused and nothing is used up.
            SettingsManager.SetFloat("ADVERTISING_INTERSTITIAL_SHOW_FREQUENCY", 300);
            Assert.False(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            Assert.True(ChartboostHas(AdvertisingPoint.main_menu));

            SettingsManager.SetFloat("ADVERTISING_INTERSTITIAL_SHOW_FREQUENCY", 0);
            // A paid app gets no interstitial even with both gates open; the flag is set back so
            // the next case tests remove-ads alone.
            SettingsManager.IsPaidApp = true;
            Assert.False(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            SettingsManager.IsPaidApp = false;
            int removed = TapForTap.RemoveAdViewCount;
            // With remove-ads bought the show is refused, and the call also removes the TapForTap
            // ad view exactly once, as RemoveAdViewCount going up by one shows.
            SettingsManager.AdvertisingRemoveAdsIsPurchased = true;
            Assert.False(AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu));
            Assert.Equal(removed + 1, TapForTap.RemoveAdViewCount);
            Assert.True(ChartboostHas(AdvertisingPoint.main_menu));
        });
    }

    [Fact]
    public void RewardedVideo_FromTheStoreAndGameOver_WatchedToTheEndCreditsItsReward()
    {
        OnMain(() =>
        {
            Boot();
            int coins = Coins();
            Assert.True(AdvertisingManager.IsVideoAvailable(AdvertisingPoint.main_menu));
            // The store's watch-video item plays a rewarded video, and two frames later its 200
            // coins are in the balance.
            new StoreItemWrapperWatchVideo().TryPurchase();
            Engine.RunFrames(2);
            Assert.Equal(coins + 200, Coins());

            ShowVideoResult result = ShowVideoResult.Failed;
            RewardItem reward = null;
            // The video at level_complete reports Success with a 200-coin reward item, so the
            // balance ends 400 above the start: 200 from the store video and 200 from this one.
            AdvertisingManager.ShowVideo(AdvertisingPoint.level_complete, (r, item) => { result = r; reward = item; });
            Engine.RunFrames(2);
            Assert.Equal(ShowVideoResult.Success, result);
            Assert.Equal(200, reward.Quantity);
            Assert.Equal(coins + 400, Coins());
            // The Flurry event text names the network that played the video (HeyZap) and the point
            // it was shown at.
            Assert.Contains(FlurryAndroid.LoggedEvents, e => e.StartsWith("Show Video {AdvertisingSystem: HeyZap, AdvertisingPoint: level_complete"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void MoreGames_ShowsThroughItsNetworkAndIsCachedAgain()
    {
        OnMain(() =>
        {
            Boot();
            IAdvertisingHandler playHaven = Handler(AdvertisingSystem.PlayHaven);
            // PlayHaven holds a cached more-games screen after Boot; showing it empties that
            // cache, and 6 s of frames fill it again.
            Assert.True(playHaven.HasCachedMoreGames());
            Assert.True(AdvertisingManager.ShowMoreGames());
            Assert.False(playHaven.HasCachedMoreGames());
            Engine.RunSeconds(6);
            Assert.True(playHaven.HasCachedMoreGames());
        });
    }

    [Fact]
    public void NetworkAdapters_MapTheirSdkCallbacksToTheManagersResults()
    {
        OnMain(() =>
        {
            // The flag is stored before Boot; the three asserts after Boot expect the mediated
            // networks Vungle, UnityAds and Chartboost to have videos ready.
            PlayerPrefs.SetInt("HEYZAP_INITIALIZE_MEDIATED_VIDEO_ADVERTISING_SYSTEMS", 1);
            PlayerPrefs.Save();
            Boot();
            Assert.True(Handler(AdvertisingSystem.Vungle).IsVideoAvailable(AdvertisingPoint.main_menu));
            Assert.True(Handler(AdvertisingSystem.UnityAds).IsVideoAvailable(AdvertisingPoint.main_menu));
            Assert.True(Handler(AdvertisingSystem.Chartboost).IsVideoAvailable(AdvertisingPoint.main_menu));

            int coins = Coins();
            AdvertisingSystem[] videos = { AdvertisingSystem.TestBench, AdvertisingSystem.Chartboost, AdvertisingSystem.UnityAds, AdvertisingSystem.Vungle, AdvertisingSystem.AdColony };
            // Each pass selects one network through ADVERTISING_SYSTEM_VIDEO and calls
            // SetupForVideos on it before showing; the assert message names the network whose
            // video did not report Success.
            foreach (AdvertisingSystem system in videos)
            {
                SettingsManager.SetString("ADVERTISING_SYSTEM_VIDEO", system.ToString());
                Handler(system).SetupForVideos();
                ShowVideoResult result = ShowVideoResult.Failed;
                AdvertisingManager.ShowVideo(AdvertisingPoint.main_menu, (r, item) => result = r);
                Engine.RunFrames(2);
                Assert.True(result == ShowVideoResult.Success, system + " video");
            }
            // Each of the five videos pays 200 coins, so the balance ends 5 × 200 = 1000 above the
            // start.
            Assert.Equal(coins + 200 * videos.Length, Coins());

            AllowInterstitials();
            // Each network is selected for both interstitials and more games, caches a
            // level_complete ad and shows it through the manager; more games is tried only where
            // the handler supports it.
            foreach (AdvertisingSystem system in new[] { AdvertisingSystem.TestBench, AdvertisingSystem.HeyZap, AdvertisingSystem.PlayHaven, AdvertisingSystem.TapForTap })
            {
                SettingsManager.SetString("ADVERTISING_SYSTEM_INTERSTITIAL", system.ToString());
                SettingsManager.SetString("ADVERTISING_SYSTEM_MORE_SCREEN", system.ToString());
                IAdvertisingHandler handler = Handler(system);
                handler.CacheInterstital(AdvertisingPoint.level_complete);
                Assert.True(handler.HasCachedInterstitial(AdvertisingPoint.level_complete), system + " cached");
                Assert.True(AdvertisingManager.ShowInterstitial(AdvertisingPoint.level_complete), system + " shown");
                if (handler.SupportsMoreGames)
                {
                    handler.CacheMoreGames();
                    Assert.True(AdvertisingManager.ShowMoreGames(), system + " more games");
                }
            }
            // TapForTap comes last in the loop, so its level_complete ad was just shown and none
            // is left cached.
            Assert.False(Handler(AdvertisingSystem.TapForTap).HasCachedInterstitial(AdvertisingPoint.level_complete));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Analytics_SessionsFollowPauseAndEveryEventAndSuperPropertyReachesItsHandlers()
    {
        OnMain(() =>
        {
            Boot();
            // The Flurry session stops when the engine pauses and starts again when it resumes.
            Assert.True(FlurryAndroid.IsSessionStarted);
            Engine.Pause(true);
            Assert.False(FlurryAndroid.IsSessionStarted);
            Engine.Pause(false);
            Assert.True(FlurryAndroid.IsSessionStarted);

            // One LogEvent reaches Flurry, logged as "name {key: value}", and reaches MixPanel,
            // which writes it to its events cache file read below.
            AnalyticsManager.LogEvent("Ads Test", new Dictionary<string, object> { { "Point", "main_menu" } });
            AnalyticsManager.SetSuperProperty("SplitTestGroup", "B");
            Assert.Contains("Ads Test {Point: main_menu}", FlurryAndroid.LoggedEvents);
            string cache = File.ReadAllText(Path.Combine(Application.persistentDataPath, "MixPanelEventsCache.txt"));
            Assert.Contains("\"event\":\"Ads Test\"", cache);
            Assert.Equal("B", MixPanelManager.Instance.GetSuperProperty("SplitTestGroup"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void MixPanel_CachesEventsSendsThemDropsAFailedSendAndLooksUpTheCountryOnce()
    {
        string site = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), "site");
        Directory.CreateDirectory(Path.Combine(site, "json"));
        File.WriteAllText(Path.Combine(site, "json", "index.json"), "{\"country_name\":\"Testland\"}");
        Server.StandInServer server = new Server.StandInServer();
        int port = server.Start(site);
        // GAME_HOSTS routes api.mixpanel.com and freegeoip.net to the local server, written as
        // host=ip:port pairs joined by commas.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "api.mixpanel.com=127.0.0.1:" + port + ",freegeoip.net=127.0.0.1:" + port);
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so the server's request lines can be searched; it is
        // synchronized because web answers come on other threads.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            OnMain(() =>
            {
                string events = Path.Combine(Application.persistentDataPath, "MixPanelEventsCache.txt");
                string failed = Path.Combine(Application.persistentDataPath, "MixPanelFailedSendURLCache.txt");
                MixPanelManager.CreateInstance("token", true, true, false);
                // The country reply arrives on another thread, so frames run until USER_COUNTRY
                // holds Testland.
                Until(() => PlayerPrefs.GetString("USER_COUNTRY", "") == "Testland");
                MixPanelManager.Instance.LogEvent("x");
                Assert.True(File.Exists(events));

                server.Stop();
                MixPanelManager.Instance.Flush(false);
                // With the server stopped the flush fails, yet the events cache file is still
                // removed.
                Assert.False(File.Exists(events));
                Assert.False(File.Exists(failed)); // a failed send is not recached

                // The server comes back on the same port, so the GAME_HOSTS routing set above
                // still reaches it.
                server.Start(site, port);
                MixPanelManager.Instance.LogEvent("y");
                MixPanelManager.Instance.Flush(true);
                // The send counts as done once the server has logged a GET /track/?data= request.
                Until(() => log.ToString().Contains("GET /track/?data="));

                // A second instance makes no new country request: over the whole log of both
                // instances /json/ is asked for once, by the first instance, which stored
                // USER_COUNTRY.
                MixPanelManager.DestroyInstance();
                MixPanelManager.CreateInstance("token", true, true, false);
                Engine.RunFrames(5);
                Assert.Equal(1, CountOf(log.ToString(), "GET /json/"));
            });
        }
        finally
        {
            // Restores the console and stops the server even when the test failed, and clears
            // GAME_HOSTS so no later test is routed to this port.
            Console.SetOut(console);
            server.Stop();
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
        }
    }

    [Fact]
    public void RelaunchInterstitial_SkipsTheReturnFromAVideoOnlyOnce()
    {
        OnMain(() =>
        {
            Boot();
            AllowInterstitials();
            // A video with no callback; the first return to the game after it skips the relaunch
            // interstitial, so the game_relaunch ad stays cached.
            AdvertisingManager.ShowVideo(AdvertisingPoint.main_menu, null);
            Engine.RunFrames(2);
            Engine.Pause(true);
            Engine.Pause(false);
            Assert.True(ChartboostHas(AdvertisingPoint.game_relaunch));
            Engine.Pause(true);
            Engine.Pause(false);
            // The second pause and resume show the relaunch ad, which uses the cached one up.
            Assert.False(ChartboostHas(AdvertisingPoint.game_relaunch));
        });
    }

    // Runs frames until the condition holds (web answers come on other threads), at most 5 real seconds.
    static void Until(Func<bool> condition)
    {
        // The limit is 5 s of real time, not game time, so a condition that never holds fails the
        // final assert after about 5 s; the short sleep gives the other threads time to answer.
        DateTime end = DateTime.UtcNow.AddSeconds(5);
        while (!condition() && DateTime.UtcNow < end)
        {
            Engine.RunFrames(1);
            Thread.Sleep(5);
        }
        Assert.True(condition());
    }

    static int CountOf(string text, string part)
    {
        int count = 0;
        // Each search starts one character after the last match, so overlapping matches are
        // counted: "aaa" holds "aa" twice.
        for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + 1, StringComparison.Ordinal)) count++;
        return count;
    }
}
