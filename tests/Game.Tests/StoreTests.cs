// Store: soft currency and real-money purchases, the currency HUD, the store menu, the affordable-item notifier,
// rewards, Facebook, the mailing list and god mode; through the scene the Player builds, clicking as the player does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class StoreTests : GameTest
{
    /// <summary>
    /// Binding flags for the reflection in the test-bench test, which sets PurchaseManager's
    /// non-public instance fields.
    /// </summary>
    const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // A start with AVAILABLE_STORE_PRODUCTS in the settings (pulled from PlayerPrefs, as from an older install), to the main menu.
    static PurchaseManager StartToMain(string products = "zombitsucoins1000,zombitsucoins5000,zombitsucoins20k,zombitsugems10,zombitsugems50,zombitsucoindoubler,zombitsuremoveads")
    {
        // A null list leaves PlayerPrefs as they are, so a second start after NewProcess keeps
        // what the earlier process saved; any other string is saved before the start, so the
        // settings read it at launch.
        if (products != null) { PlayerPrefs.SetString("AVAILABLE_STORE_PRODUCTS", products); PlayerPrefs.Save(); }
        StartUntilSplashHides();
        // Every caller expects the main menu, so a start that lands anywhere else stops the test
        // here with a plain failure.
        Assert.Equal("Main", MenuPageManager.CurrentMenuName);
        return PurchaseManager.instance;
    }

    static void Click(GameObject go, float seconds = 2f)
    {
        // After the simulated press the engine runs for the given seconds, so menu transitions and
        // message boxes are in place before the caller asserts. A zero wait leaves the timing to
        // the caller, as the server tests do with RunUntil.
        UICamera.SimulateClick(go);
        Engine.RunSeconds(seconds);
    }

    static void Click(string path, float seconds = 2f)
    {
        GameObject go = GameObject.Find(path);
        // Asserting here names the path that is not in the scene, instead of SimulateClick failing
        // on a null object.
        Assert.True(go != null, "nothing at " + path);
        Click(go, seconds);
    }

    static string Text(string path)
    {
        // Find returns null for a path that is not in the scene, so a missing label ends in a
        // NullReferenceException rather than an assertion message.
        return GameObject.Find(path).GetComponent<UILabel>().text;
    }

    static StoreItemDisplay Row(Func<StoreItemWrapper, bool> match)
    {
        // Only rows active in the hierarchy count, so rows on tabs that are not shown are skipped.
        // First throws when no row matches.
        return Object.FindObjectsOfType(typeof(StoreItemDisplay)).Cast<StoreItemDisplay>().First(d => d.gameObject.activeInHierarchy && match(d.StoreItemWrapper));
    }

    static StoreItemDisplay ItemRow(ItemType item)
    {
        // Matches only rows whose wrapper is the item-type wrapper for the given item. Rows for
        // real-money products or other wrappers never match.
        return Row(w => w is StoreItemWrapperItemType && ((StoreItemWrapperItemType)w).ItemType == item);
    }

    static void SetBalances(int coins, int gems)
    {
        // The balances are written straight into the settings keys, and the tests then read the
        // same values back through PurchaseManager.GetCurrencyBalance.
        SettingsManager.SetInt("COIN_BALANCE", coins);
        SettingsManager.SetInt("BALANCE_GEMS", gems);
    }

    [Fact]
    public void SoftCurrency_BuyingInTheStoreSpendsCoinsAndGemsAndOffersTheCheapestPackWhenShort()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            // Worked numbers: with 2000 coins, unlocking Double Jump at 500 coins leaves 1500, and
            // the upgrade press then takes the remaining 1500 down to 0 at level 2. With 10 gems,
            // one Revive leaves 5.
            SetBalances(2000, 10);
            Click("UI/Camera/Main/ButtonStore", 3f);
            Click(ItemRow(ItemType.SkillDoubleJump)._buttonUnlock.gameObject);
            Assert.Equal(1500, purchases.GetCurrencyBalance(CurrencyType.Coins));
            // The unlock is recorded under a key that joins the UpgradableItemSkill prefix and the
            // item type, and the row's button text turns from Unlock to Upgrade.
            Assert.Equal(1, SettingsManager.GetInt("IS_PURCHASED_ITEM_UpgradableItemSkill_SkillDoubleJump"));
            Assert.Equal("Upgrade", ItemRow(ItemType.SkillDoubleJump)._buttonUnlock._description.text);
            // The row is looked up afresh before each press, so the test does not depend on an
            // earlier row object staying in place.
            Click(ItemRow(ItemType.SkillDoubleJump)._buttonUnlock.gameObject);
            Assert.Equal(0, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Equal(2, purchases.GetPurchasedUpgradeLevel(ItemType.SkillDoubleJump));
            Click(ItemRow(ItemType.Revive)._buttonUnlock.gameObject);
            Click(ItemRow(ItemType.Revive)._buttonUnlock.gameObject); // a revive held shows the row Owned: its button takes no press
            Assert.Equal(5, purchases.GetCurrencyBalance(CurrencyType.Gems));
            Assert.Equal(1, purchases.GetInventoryQuantity(ItemType.Revive));

            // With 0 coins left the axe cannot be bought. A message box titled for the shortfall
            // offers the 20,000-coin pack and has a negative button to decline, and the axe stays
            // unowned.
            Click(ItemRow(ItemType.WeaponAxe)._buttonUnlock.gameObject);
            Assert.Equal("Not enough coins!", Text("UI/Camera/MessageBox/labelTitle"));
            Assert.Equal("Buy 20,000 Coins now?", Text("UI/Camera/MessageBox/labelMessage"));
            Assert.True(GameObject.Find("UI/Camera/MessageBox/containerButtons/buttonNegative") != null);
            Assert.False(purchases.GetIsPurchased(ItemType.WeaponAxe));
            // Any exception the engine caught during the frames fails the test, even when every
            // visible result looked right.
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void RealMoney_TheCurrencyButtonOpensTheProductsTabAndAGooglePlayPurchaseEndsUnpaid()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            // The balance before the attempt, used to check that a cancelled purchase credits
            // nothing.
            int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
            // The HUD balance button opens the store straight on its StoreProducts tab, whose rows
            // wrap real-money products picked out by SKU.
            Click("UI/Camera/CurrencyBalance/buttonCurrencyBalance", 3f);
            Assert.Equal("Store", MenuPageManager.CurrentMenuName);
            Assert.Equal("StoreProducts", PageNamed<MenuPageScrollStore>("Store").CurrentTabName);
            StoreItemDisplay row = Row(w => w is StoreItemWrapperStoreProduct && ((StoreItemWrapperStoreProduct)w).StoreProduct.SKU == "zombitsucoins1000");
            // A product row shows the product's price string, $0.99 here, in place of a coin cost.
            Assert.Equal("$0.99", row._buttonUnlock._cost.text);

            // With no simulated outcome queued, the Google Play purchase ends as user-cancelled
            // with response -1005. The box shows that message, no coins are credited, no external
            // purchase is flagged and the manager stops processing.
            Click(row._buttonUnlock.gameObject);
            Assert.Equal("User canceled. (response: -1005:User cancelled)", Text("UI/Camera/MessageBox/labelMessage"));
            Assert.Equal("Google Play", Text("UI/Camera/MessageBox/labelTitle"));
            Assert.Equal(coins, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.False(SettingsManager.HasMadeExternalPurchase);
            Assert.False(purchases.IsProcessing);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void RealMoney_APaidGooglePlayPurchaseWhoseReceiptTheServerFindsInvalidFailsUncredited()
    {
        // Each run gets a fresh temporary folder for the server's files.
        string folder = Path.Combine(Path.GetTempPath(), "store-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Server.StandInServer server = new Server.StandInServer();
        // GAME_HOSTS maps the game's host name to the local server on the port that Start returns,
        // so the receipt check in this test goes to that server.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "sylatro.example=127.0.0.1:" + server.Start(folder));
        try
        {
            OnMain(() =>
            {
                PurchaseManager purchases = StartToMain();
                int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
                Click("UI/Camera/CurrencyBalance/buttonCurrencyBalance", 3f);
                // The next Google Play purchase reports success with this order, signature and
                // empty JSON body. The outcome then rests on the server's receipt check, which
                // rejects it.
                GoogleIAB.SimulateNextPurchaseSucceeds(new GooglePurchase { productId = "zombitsucoins1000", orderId = "GPA.1", signature = "sig", originalJson = "{}" });
                // No wait after the press, because the server round trip has no fixed length.
                // RunUntil then waits until processing has ended.
                Click(Row(w => w is StoreItemWrapperStoreProduct && ((StoreItemWrapperStoreProduct)w).StoreProduct.SKU == "zombitsucoins1000")._buttonUnlock.gameObject, 0f);
                RunUntil(() => !purchases.IsProcessing);
                Assert.Equal("The purchase failed.", Text("UI/Camera/MessageBox/labelTitle"));
                Assert.Equal(coins, purchases.GetCurrencyBalance(CurrencyType.Coins));
                Assert.False(SettingsManager.HasMadeExternalPurchase);
            });
        }
        finally
        {
            // Clearing the variable and stopping the server in finally keeps later tests off this
            // server even when an assertion fails.
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
            server.Stop();
        }
    }

    [Fact]
    public void RealMoney_TheTestBenchStoreCompletesValidatedPurchasesAndRestoresThem()
    {
        OnMain(() =>
        {
            // Only two SKUs are listed, in this order, and LoadProducts below returns them in the
            // same order.
            PurchaseManager purchases = StartToMain("zombitsuCoinDoubler,zombitsuCoins1000");
            ProductStoreHandlerTestBench bench = new ProductStoreHandlerTestBench();
            // The bench handler replaces the manager's product store through the private
            // _productStore field.
            typeof(PurchaseManager).GetField("_productStore", Instance).SetValue(purchases, bench);
            // The cache time stamp is pushed to float.MinValue before LoadProducts, so the product
            // list checked below comes from the bench handler set just above.
            typeof(PurchaseManager).GetField("_cachedStoreProductsTimeStamp", Instance).SetValue(purchases, float.MinValue);
            bench.Setup(null, null);
            StoreProduct[] products = null;
            // LoadProducts reports through the callback. The 1.5 seconds of engine time let the
            // result arrive before products is read, and products stays null if it never does.
            purchases.LoadProducts(p => products = p, null);
            Engine.RunSeconds(1.5f);
            Assert.Equal(new[] { "zombitsuCoinDoubler", "zombitsuCoins1000" }, products.Select(p => p.SKU).ToArray());

            int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
            // TryPurchase returns true when the purchase starts, and the 2.5 seconds let the bench
            // complete it. Worked: the 1000-coin product raises the balance from coins to coins +
            // 1000 and flags an external purchase.
            Assert.True(purchases.TryPurchase(products[1]));
            Engine.RunSeconds(2.5f);
            Assert.Equal(coins + 1000, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.True(SettingsManager.HasMadeExternalPurchase);
            Assert.Equal("Thank you for your purchase!", Text("UI/Camera/MessageBox/labelMessage"));
            // The thank-you box is dismissed before the next purchase, so later message checks
            // read a new box.
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");

            Assert.True(purchases.TryPurchase(products[0]));
            Engine.RunSeconds(2.5f);
            // The doubler is recorded under an IS_PURCHASED_IAP key with its SKU, and a second
            // TryPurchase for it returns false.
            Assert.Equal(1, SettingsManager.GetInt("IS_PURCHASED_IAP_zombitsuCoinDoubler"));
            Assert.False(purchases.TryPurchase(products[0]));
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");

            // Deleting the key makes the doubler look unbought, so only RestorePurchases can bring
            // it back, and the five seconds let the restore run. The balance stays at coins +
            // 1000, so the restore does not credit the coin pack again.
            SettingsManager.DeleteKey("IS_PURCHASED_IAP_zombitsuCoinDoubler");
            purchases.RestorePurchases();
            Engine.RunSeconds(5f);
            Assert.True(purchases.GetIsPurchased(products[0]));
            Assert.Equal(coins + 1000, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Equal("Your purchases were restored.", Text("UI/Camera/MessageBox/labelMessage"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void CurrencyHud_CountsUpToTheNewBalance()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
            // 1234 coins are added with the earned reason. After 0.2 seconds the label still shows
            // a value in between, and after 1.7 seconds in all it shows the new balance in N0
            // format plus ZBC. For example, a balance of 700 becomes 1,934ZBC under a culture that
            // groups with commas.
            purchases.IncrementCurrencyBalance(CurrencyType.Coins, 1234, CurrencyBalanceChangeReason.CurrencyEarned);
            Engine.RunSeconds(0.2f);
            Assert.NotEqual((coins + 1234).ToString("N0") + "ZBC", Text("UI/Camera/CurrencyBalance/labelCoinBalance"));
            Engine.RunSeconds(1.5f);
            Assert.Equal((coins + 1234).ToString("N0") + "ZBC", Text("UI/Camera/CurrencyBalance/labelCoinBalance"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void StoreMenu_TabsAndRowsFromTheConfigurationWithTheirButtonStates()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            SetBalances(0, 0);
            // The sword is marked owned and the hammer chop set to level 1 before the store opens,
            // so their rows read Owned and Upgrade. With zero balances, Double Jump still reads
            // Unlock at 500 coins and Fireball reads Locked.
            purchases.SetIsPurchased(ItemType.WeaponSamuraiSword);
            purchases.SetIsPurchased(ItemType.SkillHammerChopAttack, 1);
            Click("UI/Camera/Main/ButtonStore", 3f);
            Assert.Equal("Items", Text("UI/Camera/Store/titleLabel"));
            Assert.Equal("Skills", Text("UI/Camera/Store/draggableScrollPanel/TabItems/scrollableMenuCategoryHeaderPrefab/label"));
            Assert.Equal("Double Jump", ItemRow(ItemType.SkillDoubleJump)._name.text);
            Assert.Equal("Unlock", ItemRow(ItemType.SkillDoubleJump)._buttonUnlock._description.text);
            Assert.Equal("500 Coins", ItemRow(ItemType.SkillDoubleJump)._buttonUnlock._cost.text);
            Assert.Equal("Upgrade", ItemRow(ItemType.SkillHammerChopAttack)._buttonUnlock._description.text);
            Assert.Equal("Locked", ItemRow(ItemType.PowerupFireball)._buttonUnlock._description.text);
            Assert.Equal("Owned", ItemRow(ItemType.WeaponSamuraiSword)._buttonUnlock._description.text);
            // The Facebook-like row's button reads Earn rather than showing a cost.
            Assert.Equal("Earn", Row(w => w is StoreItemWrapperLikeFacebookApplicationPage)._buttonUnlock._description.text);
            // BUTTON_JOIN_MAILING_LIST_ENABLED is not set here, and no display of any kind, active
            // or not, holds a mailing-list row. The mailing-list test sets that key before the
            // start and finds the row.
            Assert.DoesNotContain(Object.FindObjectsOfType(typeof(StoreItemDisplay)).Cast<StoreItemDisplay>(), d => d.StoreItemWrapper is StoreItemWrapperJoinMailingList);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void AffordableItemNotifier_CountsWhatTheBalanceNewlyAffords_OnTheMainMenu()
    {
        OnMain(() =>
        {
            StartToMain();
            SetBalances(0, 0);
            // The count is read right after SetBalances, with no frames run. Worked: 0 coins
            // afford nothing and 800 coins newly afford 2 items. The separate check only needs
            // Revive among the available item types.
            Assert.Equal(0, MenuPageScrollStore.GetCurrentlyAffordableItemsNotifierNumber());
            SetBalances(800, 0);
            Assert.Equal(2, MenuPageScrollStore.GetCurrentlyAffordableItemsNotifierNumber());
            Assert.Contains(ItemType.Revive, MenuPageScrollStore.GetAvailableStoreItemTypes());
            // The main menu is hidden and shown again, two seconds each. The test then expects the
            // page's notifier sprite to be enabled and named for the count: NN2 for 2.
            MenuPageManager.HideCurrentMenu(true);
            Engine.RunSeconds(2);
            MenuPageManager.ShowMenu("Main", false, null);
            Engine.RunSeconds(2);
            UISprite notifier = PageNamed<MenuPageMain>("Main")._notifierNumberSprite;
            Assert.True(notifier.enabled);
            Assert.Equal("NN2", notifier.spriteName);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void DailyReward_AFirstStartCreditsTheFirstDaysReward_AStartTheDayAfterTheNextDays()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            // The balance after a first start.
            Assert.Equal(200 + 500, purchases.GetCurrencyBalance(CurrencyType.Coins)); // the new install's coins and day 0's Coins500
            Assert.Equal(0, SettingsManager.GetInt("REWARD_CURRENT_DAY"));
            // The last play date is stored as DateTimeToUTCSeconds of today's date, and the day
            // counter starts at 0.
            Assert.Equal(DateTime.Now.Date.DateTimeToUTCSeconds(), SettingsManager.GetInt("REWARD_LAST_PLAY_DATE"));

            // a day later: the saved play date a day back, as the clock a day on would have it
            SettingsManager.SetInt("REWARD_LAST_PLAY_DATE", DateTime.Now.Date.AddDays(-1).DateTimeToUTCSeconds());
            // Saving before NewProcess keeps the date moved back a day for the next process.
            // StartToMain(null) leaves PlayerPrefs untouched for the restart.
            SettingsManager.Save();
            NewProcess();
            purchases = StartToMain(null);
            Assert.Equal(1, SettingsManager.GetInt("REWARD_CURRENT_DAY"));
            // Worked: 700 from the first start plus day 1's 1000 gives 1700, and the day counter
            // moves from 0 to 1.
            Assert.Equal(700 + 1000, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void RewardCodes_ParseCurrencyThousandsAndItems_AndConsumeOnce()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            SetBalances(0, 0);
            // A reward code names a currency or an item followed by an amount. A k suffix
            // multiplies by a thousand, so Coins1k is 1000, and Coins with no amount is invalid.
            RewardItem coins = new RewardItem("Coins1k"), gems = new RewardItem("Gems10"), revive = new RewardItem("Revive3"), bad = new RewardItem("Coins");
            Assert.Equal(1000, coins.Quantity);
            Assert.Equal(CurrencyType.Gems, gems.CurrencyType);
            Assert.Equal(ItemType.Revive, revive.ItemType);
            Assert.False(bad.IsValid);
            coins.Consume();
            // Consuming the same reward twice credits it once. From a zero start the coins end at
            // 1000, not 2000.
            coins.Consume();
            gems.Consume();
            revive.Consume();
            Assert.Equal(1000, purchases.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Equal(10, purchases.GetCurrencyBalance(CurrencyType.Gems));
            Assert.Equal(3, purchases.GetInventoryQuantity(ItemType.Revive));
        });
    }

    [Fact]
    public void Facebook_LikingThePageRewardsOnReturn_LoginLoadsFriends_InviteShowsTheDialog()
    {
        OnMain(() =>
        {
            PurchaseManager purchases = StartToMain();
            int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
            // Liking the page pays 200 coins only after the app has been paused and resumed, as
            // when the player comes back from the page, and after two more frames.
            FacebookSylatroManager.LikeApplicationPage();
            Engine.Pause(true);
            Engine.Pause(false);
            Engine.RunFrames(2);
            Assert.True(FacebookSylatroManager.HasLikedApplicationPage);
            Assert.Equal(coins + 200, purchases.GetCurrencyBalance(CurrencyType.Coins));

            bool loggedIn = false, invited = false;
            // The handler goes on the static event before Login raises it. Logout first makes the
            // login start from a logged-out state.
            FacebookSylatroManager.OnLoginSuccess += () => loggedIn = true;
            FacebookSylatroManager.Logout();
            FacebookSylatroManager.Login();
            Engine.RunFrames(5);
            Assert.True(loggedIn);
            // After login the friend list holds exactly these two IDs, in this order.
            Assert.Equal(new[] { "100000000000002", "100000000000003" }, FacebookSylatroManager.GetFriendIds().ToArray());
            // The invite counts as shown when the dialog-completed event fires within two frames
            // of InviteFriends.
            Prime31.FacebookManager.dialogCompletedWithUrlEvent += url => invited = true;
            FacebookSylatroManager.InviteFriends();
            Engine.RunFrames(2);
            Assert.True(invited);
            FacebookSylatroManager.Logout();
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void MailingList_ANewAddressIsAskedToConfirm_SentAgainItIsListedAndRewarded_AnInvalidOneIsRefused()
    {
        string folder = Path.Combine(Path.GetTempPath(), "store-server-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Server.StandInServer server = new Server.StandInServer();
        // Maps the mailing-list host name to the local server, as in the receipt test.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "www.mailinglist.example=127.0.0.1:" + server.Start(folder));
        try
        {
            OnMain(() =>
            {
                // Set before the start so the store shows the join row, which the store-menu test
                // finds absent without it.
                PlayerPrefs.SetInt("BUTTON_JOIN_MAILING_LIST_ENABLED", 1);
                PurchaseManager purchases = StartToMain();
                int coins = purchases.GetCurrencyBalance(CurrencyType.Coins);
                Click("UI/Camera/Main/ButtonStore", 3f);
                Click(Row(w => w is StoreItemWrapperJoinMailingList)._buttonUnlock.gameObject);
                Assert.Equal("Join our mailing list", EtceteraAndroid.OpenDialog.title);
                // Answers the open dialog with the given text. Text that is not an email address
                // credits nothing.
                EtceteraAndroid.Answer(0, "not-an-email");
                Engine.RunSeconds(2);
                Assert.Equal(coins, purchases.GetCurrencyBalance(CurrencyType.Coins));

                Click(Row(w => w is StoreItemWrapperJoinMailingList)._buttonUnlock.gameObject);
                EtceteraAndroid.Answer(0, "ninja@example.com");
                // A valid new address first brings a check-your-email box and no coins yet.
                RunUntil(() => GameObject.Find("UI/Camera/MessageBox") != null);
                Assert.Equal("Check your email", Text("UI/Camera/MessageBox/labelTitle"));
                Assert.Equal(coins, purchases.GetCurrencyBalance(CurrencyType.Coins));
                // OK sends the address again, now on the list: subscribed
                Click("UI/Camera/MessageBox/containerButtons/buttonPositive", 0f);
                RunUntil(() => SettingsManager.JoinedMailingListEmail == "ninja@example.com");
                Assert.Equal("ninja@example.com", SettingsManager.JoinedMailingListEmail);
                // After the second send the address is saved, 5000 coins are credited, and the
                // server's mailinglist.txt holds exactly that one line.
                Assert.Equal(coins + 5000, purchases.GetCurrencyBalance(CurrencyType.Coins));
                Assert.Equal(new[] { "ninja@example.com" }, File.ReadAllLines(Path.Combine(folder, "mailinglist.txt")));
                Assert.Empty(Engine.Exceptions);
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_HOSTS", null);
            server.Stop();
        }
    }

    [Fact]
    public void GodMode_TheConfiguredSwipeSequenceMakesEverythingOwned()
    {
        OnMain(() =>
        {
            // Read from PlayerPrefs at start: U, D, L and R match the four swipes sent below, in
            // order.
            PlayerPrefs.SetString("GOD_MODE_GESTURE_SEQUENCE", "UDLR");
            PurchaseManager purchases = StartToMain();
            Assert.False(purchases.GetIsPurchased(ItemType.WeaponAxe));
            foreach (string swipe in new[] { "up", "down", "left", "right" }) Program.Run("swipe " + swipe);
            Assert.True(GodModeGestureInput.GodModeEnabled);
            // After the sequence the axe reports owned and Double Jump's upgrade level reads 3.
            Assert.True(purchases.GetIsPurchased(ItemType.WeaponAxe));
            Assert.Equal(3, purchases.GetPurchasedUpgradeLevel(ItemType.SkillDoubleJump));
            Assert.Empty(Engine.Exceptions);
        });
    }

    static T PageNamed<T>(string name) where T : Component
    {
        // Pages sit under UI/Camera by menu name. A missing object throws, and GetComponent
        // returns null when the page has no T.
        return GameObject.Find("UI/Camera/" + name).GetComponent<T>();
    }
}
