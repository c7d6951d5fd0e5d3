// Boot: from the start to the main menu, with the managers, install bookkeeping, settings, localization and session time.
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact runs its body through OnMain and steps the engine by frames or seconds before
/// asserting on the game's static managers. The boot facts start the Player with StartAndWait or
/// Program.Start; the facts that need a second boot go through Restart.
/// </summary>
public class BootTests : GameTest
{
    // A start of the Player (a new process as far as the game can tell), run until the main menu shows.
    static void StartAndWait()
    {
        StartUntilSplashHides();
    }

    /// <summary>
    /// NewProcess has to run before StartAndWait, so that the second boot reads whatever the first
    /// one saved. The upgrade fact and the settings-store fact both write and save values and then
    /// depend on this order to see them read back.
    /// </summary>
    static void Restart()
    {
        NewProcess();
        StartAndWait();
    }

    /// <summary>
    /// Reads a private instance field by reflection. If the name does not exist, GetField returns
    /// null and the GetValue call throws, so a renamed field fails the test at once.
    /// </summary>
    static object Field(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    [Fact]
    public void Start_ShowsTheMainMenuAfterTheSplash()
    {
        OnMain(() =>
        {
            Program.Start();
            // After 0.4 s of engine time the splash must still be up and level 0 loaded, because
            // the main menu has not been reached yet.
            Engine.RunSeconds(0.4f);
            Assert.True(SplashScreenManager.IsSplashScreenVisible);
            Assert.Equal(0, Application.loadedLevel);
            // The further 14.6 s brings the total to 15 s of engine time. By then level 1 must be
            // loaded, the splash hidden, the load progress at exactly 1 and the "Main" page
            // current.
            Engine.RunSeconds(14.6f);
            Assert.Equal(1, Application.loadedLevel);
            Assert.False(SplashScreenManager.IsSplashScreenVisible);
            Assert.Equal(1f, StartupBase.GameLoadProgress);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Thread.Sleep(2100); // the splash fades out over 2 s of real time, then destroys itself
            // Two engine frames after the real-time sleep let the splash act on its finished fade,
            // so its static instance reads null afterwards.
            Engine.RunFrames(2);
            Assert.Null(SplashScreenManager.instance);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void ManagerBootstrap_InstantiatesEachManagerOnceAndSkipsTheOnesThatCannotBe()
    {
        OnMain(() =>
        {
            StartAndWait();
            // Single() throws when there are zero or several SettingsManager objects, so this line
            // also checks that the bootstrap made exactly one. The asserts after it check that it
            // sits under the loader object.
            SettingsManager settings = Object.FindObjectsOfType(typeof(SettingsManager)).Cast<SettingsManager>().Single();
            Assert.Equal("SettingsManager", settings.name);
            Assert.Equal("_sylatroPrefabLoader_Main", settings.transform.parent.name);
            Assert.Single(Object.FindObjectsOfType(typeof(LocalizationManager)));
            Assert.Null(settings.transform.parent.Find("RewardManager")); // the scene holds it

            // A second loader with the same name as the first, carrying an extra prefab. Within
            // two frames the test expects this duplicate to be destroyed without instantiating
            // "Extra", and the original SettingsManager to stay the only one.
            GameObject second = new GameObject("_sylatroPrefabLoader_Main");
            second.AddComponent<SylatroMultiLevelGameObjectManager>()._gameObjectPrefabs = new[] { Prefab.Create("Extra") };
            Engine.RunFrames(2);
            // Comparing to null goes through Unity's overloaded equality, which is true for a
            // destroyed object; Assert.Null would still see a live C# reference.
            Assert.True(second == null);
            Assert.Null(GameObject.Find("Extra"));
            Assert.Single(Object.FindObjectsOfType(typeof(SettingsManager)));
        });
    }

    [Fact]
    public void NewInstallVsUpgrade_GrantsOnceAndResetsTheDragonDashTutorialOnUpgrade()
    {
        OnMain(() =>
        {
            StartAndWait();
            Assert.Equal(200 + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins)); // and the first day's daily reward
            Assert.Equal(10, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems));
            // A first start records the current version and an install date, which must be
            // positive.
            Assert.Equal("1.3.0", SettingsManager.InstalledVersion);
            Assert.True(SettingsManager.GetInt("INSTALLED_DATE", -1) > 0);

            // Writing an older installed version and a completed DragonDashAttack tutorial, then
            // saving, makes the next start look like an upgrade from 1.2.0.
            SettingsManager.SetString("INSTALLED_VERSION", "1.2.0");
            SettingsManager.SetString("TUTORIALS_COMPLETE", "DragonDashAttack");
            SettingsManager.Save();
            Restart();
            // The balance is still 700 after the upgrade start, so the new-install grant is not
            // paid a second time.
            Assert.Equal(200 + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins)); // and the first day's daily reward
            Assert.Equal("1.3.0", SettingsManager.InstalledVersion);
            // The upgrade removes DragonDashAttack from the completed-tutorials string, so that
            // tutorial shows again.
            Assert.DoesNotContain("DragonDashAttack", SettingsManager.GetString("TUTORIALS_COMPLETE"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Startup_HooksABoughtCoinDoublerStoreProductToTheCoinDoublerItem()
    {
        OnMain(() =>
        {
            StartAndWait();
            // Only the product id is filled in; the next assert expects the id alone to map the
            // product to the CoinDoubler product type.
            StoreProduct doubler = new StoreProductAndroidGooglePlay(new GoogleSkuInfo { productId = "zombitsuCoinDoubler", title = "", description = "", price = "" });
            Assert.Equal(StoreProductType.CoinDoubler, doubler.StoreProductType);
            // With false the item stays unpurchased and with true it becomes purchased. This shows
            // that startup wired the store's purchase callback to the CoinDoubler item.
            PurchaseManager.OnTryPurchase(doubler, false);
            Assert.False(PurchaseManager.instance.GetIsPurchased(ItemType.CoinDoubler));
            PurchaseManager.OnTryPurchase(doubler, true);
            Assert.True(PurchaseManager.instance.GetIsPurchased(ItemType.CoinDoubler));
        });
    }

    [Fact]
    public void SettingsStore_ValuesSurviveARestartEncryptedAndNothingIsSavedWhenNotDirty()
    {
        OnMain(() =>
        {
            StartAndWait();
            SettingsManager.SetString("BOOT_TEST_NAME", "ninja");
            SettingsManager.Save();
            // The saved blob must contain neither the value nor its key in plain text.
            string saved = PlayerPrefs.GetString("SAVE_DATA");
            Assert.DoesNotContain("ninja", saved);
            Assert.DoesNotContain("BOOT_TEST_NAME", saved);

            // Once the key is deleted, a second Save must not write it back, because nothing
            // changed since the last save. The earlier blob is then restored by hand so the
            // restart has something to read.
            PlayerPrefs.DeleteKey("SAVE_DATA");
            SettingsManager.Save();
            Assert.False(PlayerPrefs.HasKey("SAVE_DATA"));
            // PlayerPrefs.Save follows so that the restored blob is written before NewProcess
            // runs.
            PlayerPrefs.SetString("SAVE_DATA", saved);
            PlayerPrefs.Save();

            Restart();
            Assert.Equal("ninja", SettingsManager.GetString("BOOT_TEST_NAME"));
        });
    }

    [Fact]
    public void Localization_GetsTextNumbersAndCyclesTheSplashQuip()
    {
        OnMain(() =>
        {
            // Only half a second is run, so localization is checked while the splash is still
            // showing and its quip can be read.
            Program.Start();
            Engine.RunSeconds(0.5f);
            LocalizationManager localization = LocalizationManager.instance;
            Assert.Equal("OK", localization.Get("BUTTON_OK"));
            // A missing key comes back unchanged as the key itself.
            Assert.Equal("NO_SUCH_KEY", localization.Get("NO_SUCH_KEY"));
            // GetNumber picks the singular key for 1 and does not abbreviate. With the
            // abbreviation flag, 2500 becomes "2.5K" and takes the plural key.
            Assert.Equal("1 Coin", localization.GetNumber(1, false, "COINS_SINGULAR", "COINS_PLURAL", "COINS_THOUSANDS"));
            Assert.Equal("2.5K Coins", localization.GetNumber(2500, true, "COINS_SINGULAR", "COINS_PLURAL", "COINS_THOUSANDS"));

            string quip = (string)Field(SplashScreenManager.instance, "_quipString");
            // The quip must be one of the localized LABEL_RANDOM_QUIP_01 to LABEL_RANDOM_QUIP_08
            // texts.
            Assert.Contains(quip, Enumerable.Range(1, 8).Select(i => localization.Get("LABEL_RANDOM_QUIP_0" + i)));
            // The wait is one cycle period in real time plus 200 ms, the same real-time waiting
            // used for the splash fade. The two frames after it let the splash swap to a different
            // quip.
            Thread.Sleep((int)(SylatroConfigurationAndroid.SPLASHSCREENMANAGER_QUIP_CYCLE_FREQUENCY * 1000) + 200);
            Engine.RunFrames(2);
            Assert.NotEqual(quip, (string)Field(SplashScreenManager.instance, "_quipString"));
        });
    }

    [Fact]
    public void SessionTime_GrowsAcrossPauseAndResume()
    {
        OnMain(() =>
        {
            StartAndWait();
            // Pausing first freezes the reading. Between the resume and the next pause, 300 ms of
            // real time pass, and at least 250 ms of that must be added, which leaves 50 ms of
            // slack.
            Engine.Pause(true);
            float before = SettingsManager.TotalSessionSeconds;
            Engine.Pause(false);
            Thread.Sleep(300);
            Engine.Pause(true);
            Assert.True(SettingsManager.TotalSessionSeconds >= before + 0.25f);
        });
    }
}
