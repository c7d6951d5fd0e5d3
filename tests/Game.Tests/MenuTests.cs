// Menus: navigation, the first and later games, pause, death -> mission results -> game over, the HUD,
// message boxes and toasts, the credits page; each through the scene the Player builds, clicking the buttons by path.
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Runs until the splash screen hides and requires the menu manager to land on the Main page,
    /// the state every test here starts from.
    /// </summary>
    static void StartToMain()
    {
        StartUntilSplashHides();
        Assert.Equal("Main", MenuPageManager.CurrentMenuName);
    }

    /// <summary>
    /// Finds the object by its full hierarchy path and fails with that path if nothing is there. It
    /// then simulates a UI click and advances the engine by the given seconds (2 by default), so
    /// that transitions settle before the next assertion. Callers pass 3 s where a page change must
    /// finish first.
    /// </summary>
    static void Click(string path, float seconds = 2f)
    {
        GameObject go = GameObject.Find(path);
        Assert.True(go != null, "nothing at " + path);
        UICamera.SimulateClick(go);
        Engine.RunSeconds(seconds);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so this reports whether the object at the path
    /// is active in the scene, not merely whether it exists.
    /// </summary>
    static bool Active(string path)
    {
        return GameObject.Find(path) != null;
    }

    // A first game shows the tutorials: while a step shows the HUD hides the combo, and a death with steps left restarts the run.
    static void StartFirstGame(bool tutorials = true)
    {
        // IsEnabled must be set before the click, because the run starts on that click; tests that
        // drive the run with their own input pass false.
        TutorialController.instance.IsEnabled = tutorials;
        // With no game counted yet, the background click starts play directly. Once GamePlayed
        // holds a game, the same click opens the match setup dialog instead, as the later-game
        // test relies on.
        Click("UI/Camera/Main/ButtonBackground", 3f);
        Assert.Equal("HUD", MenuPageManager.CurrentMenuName);
    }

    [Fact]
    public void Navigation_MainToCreditsStoreAndBack_ModalDialogKeepsThePageUnderIt()
    {
        OnMain(() =>
        {
            StartToMain();
            Click("UI/Camera/Main/ButtonHelp", 3f);
            Assert.Equal("Credits", MenuPageManager.CurrentMenuName);
            // Credits replaces Main rather than stacking over it, so the Main object is inactive
            // while Credits is current.
            Assert.False(Active("UI/Camera/Main"));
            Click("UI/Camera/Credits/tabBackButton", 3f);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.True(Active("UI/Camera/Main"));

            Click("UI/Camera/Main/ButtonStore", 3f);
            Assert.Equal("Store", MenuPageManager.CurrentMenuName);
            // Leaving the Store through HideCurrentMenu instead of a button must still return to
            // Main.
            MenuPageManager.HideCurrentMenu(true);
            Engine.RunSeconds(3);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);

            // A message box opens over the page without replacing it: Main stays active and
            // remains the current menu while the box shows.
            MessageBox.Show("MSG", "TITLE");
            Engine.RunSeconds(1);
            Assert.True(Active("UI/Camera/MessageBox"));
            Assert.True(Active("UI/Camera/Main"));
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void FirstGame_ClickingTheBackgroundStartsTheGame()
    {
        OnMain(() =>
        {
            StartToMain();
            bool started = false;
            // The handler ignores the isRevive flag; only whether the start event fires at all is
            // checked.
            GameStatus.OnGameStart += isRevive => started = true;
            StartFirstGame();
            Assert.True(GameStatus.instance.IsGamePlaying);
            Assert.True(started);
            // A time scale of 1 shows that the menus did not leave the game paused on the way into
            // the HUD.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Active("UI/Camera/HUD"));
            Assert.False(Active("UI/Camera/Main"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void LaterGame_MatchSetupDialogPicksTheClickedTilesAndChargesOnPlay_OrAsksForMoreCurrency()
    {
        OnMain(() =>
        {
            StartToMain();
            // One counted game makes the next background click open the match setup dialog instead
            // of starting the run.
            StatisticsManager.instance.UpdateStatistic(StatisticType.GamePlayed, 1);
            Click("UI/Camera/Main/ButtonBackground");
            Assert.True(Active("UI/Camera/MatchSetupDialog"));
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);

            // the picked weapon shows in the first tile: each tile is named after the item it shows
            Click("UI/Camera/MatchSetupDialog/ButtonWeapons");
            Click("UI/Camera/PanelWeapons/WeaponAxe");
            Assert.Equal(ItemType.WeaponAxe, MatchSetup.MatchWeapon);
            Click("UI/Camera/MessageBox/containerButtons/buttonNegative"); // not now: the Hammer Chop that the Axe wants
            Click("UI/Camera/MatchSetupDialog/ButtonWeapons");
            Click("UI/Camera/PanelWeapons/WeaponKatana");
            Assert.Equal(ItemType.WeaponKatana, MatchSetup.MatchWeapon);
            Click("UI/Camera/MatchSetupDialog/ButtonGameMode");
            Click("UI/Camera/PanelGameMode/GameModeEndless");
            Assert.Equal(ItemType.GameModeEndless, MatchSetup.GameMode);
            // The preloaded slots are set directly rather than through the power-up panel, with a
            // Fireball in the first slot.
            MatchSetup.PreLoadedPowerUps = new[] { ItemType.PowerupFireball, ItemType.None, ItemType.None };
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            // Drains the whole coin balance, so the Play click below cannot afford the setup; it
            // must show a message box and leave the game unstarted.
            PurchaseManager.instance.DecrementCurrencyBalance(CurrencyType.Coins, coins);
            Click("UI/Camera/MatchSetupDialog/ButtonPlay");
            Assert.True(Active("UI/Camera/MessageBox"));
            Assert.False(GameStatus.instance.IsGamePlaying);
            // no currency pack on offer (the store lists no products here): the box only says so, with its Ok button
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");
            Assert.False(GameStatus.instance.IsGamePlaying);

            // With 1000 coins credited, Play succeeds, and a balance ending below 1000 shows that
            // the setup was charged when Play was clicked.
            PurchaseManager.instance.IncrementCurrencyBalance(CurrencyType.Coins, 1000, CurrencyBalanceChangeReason.CurrencyEarned);
            Click("UI/Camera/MatchSetupDialog/ButtonPlay", 3f);
            Assert.True(PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins) < 1000);
            Assert.True(GameStatus.instance.IsGamePlaying);
            Assert.Equal("HUD", MenuPageManager.CurrentMenuName);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void MatchSetupDialog_OnceItLedToTheStore_ClosedLaterItStaysOnTheMainMenu()
    {
        OnMain(() =>
        {
            StartToMain();
            StatisticsManager.instance.UpdateStatistic(StatisticType.GamePlayed, 1);
            Click("UI/Camera/Main/ButtonBackground");
            Click("UI/Camera/MatchSetupDialog/ButtonPowerUps");
            // The Bomb is locked here, so picking it raises a message box that offers the store.
            Click("UI/Camera/PanelPowerUps/PowerupBomb");
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive", 3f); // yes: the store, for the locked powerup
            Assert.Equal("Store", MenuPageManager.CurrentMenuName);
            // Back from the Store, the manager lands on Main, not back in the match setup dialog.
            Click("UI/Camera/Store/tabBackButton", 3f);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            // Reopening the dialog and then hiding it must also leave Main current, even though
            // the dialog led to the store earlier.
            Click("UI/Camera/Main/ButtonBackground");
            Click("UI/Camera/MatchSetupDialog/ButtonHide", 3f);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Pause_ShowsPausedWithItsTabs_PlayResumesRestartRestartsHomeExits()
    {
        OnMain(() =>
        {
            StartToMain();
            StartFirstGame();
            Click("UI/Camera/HUD/buttonPause");
            Assert.Equal("Paused", MenuPageManager.CurrentMenuName);
            // Pausing stops game time with a time scale of 0; Play must restore 1.
            Assert.Equal(0f, Time.timeScale);
            // The paused page opens on its Missions tab.
            Assert.Equal("Missions", ((MenuPageScrollPaused)MenuPageManager.CurrentMenu).CurrentTabName);
            Click("UI/Camera/Paused/ButtonPlay");
            Assert.Equal("HUD", MenuPageManager.CurrentMenuName);
            Assert.Equal(1f, Time.timeScale);

            Click("UI/Camera/HUD/buttonPause");
            // Restart goes straight back to the HUD with a game playing, without passing through
            // the main menu.
            Click("UI/Camera/Paused/ButtonRestart");
            Assert.Equal("HUD", MenuPageManager.CurrentMenuName);
            Assert.True(GameStatus.instance.IsGamePlaying);

            Click("UI/Camera/HUD/buttonPause");
            // Home ends the game; the longer wait lets the page change to Main finish.
            Click("UI/Camera/Paused/ButtonHome", 3f);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.False(GameStatus.instance.IsGamePlaying);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Death_ShowsTheMissionResults_ThenGameOverCreditsTheRunDoubled_PlayLeadsToMatchSetup()
    {
        OnMain(() =>
        {
            StartToMain();
            // Owning the Coin Doubler doubles the coins credited from the run's picked-up coins,
            // while gems are credited once, as the final balance checks show.
            PurchaseManager.instance.SetIsPurchased(ItemType.CoinDoubler);
            StartFirstGame(false);
            // These counts are added on top of whatever the run collects by itself, so the run
            // totals are read back below rather than assumed to be 20 and 2.
            StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpCoin, 20);
            StatisticsManager.instance.UpdateStatistic(StatisticType.PickedUpGem, 2);
            // The balances are read before the run ends, because crediting happens on the way
            // through the results pages.
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            int gems = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems);
            // the run's own pickups and kills (2 coins each) count too
            int runCoins = StatisticsManager.instance.GetStatistic(StatisticType.PickedUpCoin, StatisticStoreType.Current);
            int runGems = StatisticsManager.instance.GetStatistic(StatisticType.PickedUpGem, StatisticStoreType.Current);
            int kills = StatisticsManager.instance.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Current);
            Assert.True(runCoins >= 20 && runGems >= 2);
            // Ends the run directly rather than through play; the mission results page follows
            // after the wait.
            GameStatus.instance.EndGame(false);
            Engine.RunSeconds(3);
            Assert.Equal("Mission", MenuPageManager.CurrentMenuName);

            Click("UI/Camera/Mission/ButtonNext", 3f);
            Assert.Equal("GameOverLeaderboard", MenuPageManager.CurrentMenuName);
            // The 15 s wait lets the game-over page finish counting up the run before the balances
            // are compared.
            Click("UI/Camera/GameOverLeaderboard/ButtonNext", 15f);
            Assert.Equal("GameOver", MenuPageManager.CurrentMenuName);
            // Worked example: from 100 coins, with 20 coins picked up and 3 kills, the balance
            // becomes 100 + 40 + 6 = 146.
            Assert.Equal(coins + runCoins * 2 + kills * 2, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Equal(gems + runGems, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems));

            // Play on the game-over page opens the full MatchSetup page, not the dialog that Main
            // shows.
            Click("UI/Camera/GameOver/buttonPlay", 3f);
            Assert.Equal("MatchSetup", MenuPageManager.CurrentMenuName);
            Click("UI/Camera/MatchSetup/ButtonHome", 3f);
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Hud_FollowsTheScoreAndTheCombo()
    {
        OnMain(() =>
        {
            StartToMain();
            Program.Run("set PlayerController._vitality._hitPointsMax 30"); // a tester's hit points, so that enemies do not end the run first
            StartFirstGame(false);
            // Cast to the HUD page, so that its combo and score labels can be read directly.
            MenuPageHUD hud = (MenuPageHUD)MenuPageManager.CurrentMenu;
            // what the HUD shows as each combo count is reported, in a run played as the enemies come, the attack pressed quickly: a
            // combo joins hits within 0.3 s of real time. A fall into the water pit ends a run whatever the hit points: then another.
            var combos = new List<string>();
            var shown = new List<string>();
            // For each reported combo above 1, records both the text the localized combo format
            // gives for that count and the label's text at that moment. The two lists match only
            // if the HUD updates in step with every report. Counts of 0 and 1 are skipped.
            System.Action<int, int> watch = (combo, kills) =>
            {
                if (combo <= 1) return;
                combos.Add(string.Format(LocalizationManager.instance.Get("MENU_HUD_COMBO"), combo));
                shown.Add(hud._labelCombo.text);
            };
            ZombitsuScoreManager.OnComboCountUpdated += watch;
            // Taps every 0.15 s until the first combo above 1 is seen, for at most 600 rounds,
            // restarting with PlayAgain whenever the run has ended.
            for (int i = 0; i < 600 && combos.Count == 0; i++)
            {
                if (!GameStatus.instance.IsGamePlaying) PlayAgain();
                Run("tap 1000 360", "wait 0.15");
            }
            // Unsubscribes before asserting, so the handler on the static event does not outlive
            // this test.
            ZombitsuScoreManager.OnComboCountUpdated -= watch;
            Assert.NotEmpty(combos);
            Assert.Equal(combos, shown);
            CurrentScore score = ScoreManager.instance.GetScore(ScoreType.Points);
            Assert.True(score.Value > 0);
            // The score label must show the points score through the localized score format.
            Assert.Equal(string.Format(LocalizationManager.instance.Get("MENU_HUD_SCORE"), score.Value), hud._labelScore.text);
            // the combo closes on the real clock and its label fades away
            Program.Run("wait 5");
            Assert.Equal("", hud._labelCombo.text);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void MessageBoxes_ASecondBoxWaitsForTheFirstsAnswer_ToastsHideThemselves()
    {
        OnMain(() =>
        {
            StartToMain();
            bool? first = null, second = null;
            // Both boxes are requested at once; the second stays unanswered until the first is
            // closed.
            MessageBox.Show("FIRST", "TITLE", MessageBoxButtonStyle.Ok, r => first = r);
            MessageBox.Show("SECOND", "TITLE", MessageBoxButtonStyle.Ok, r => second = r);
            Engine.RunSeconds(1);
            // One box page serves both messages, so the same label object is read again after the
            // first answer.
            MenuPageMessageBox box = (MenuPageMessageBox)MenuPageModalDialog.CurrentModalMenu;
            Assert.Equal("FIRST", box._labelMessage.text);
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive", 1f);
            Assert.True(first);
            Assert.Null(second);
            // After the first answer the box does not close; it shows the queued message instead.
            Assert.Equal("SECOND", box._labelMessage.text);
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive", 1f);
            Assert.True(second);
            Assert.False(Active("UI/Camera/MessageBox"));

            // a toast waits and shows on the real clock: 0.5 s delay, then its display duration (shortened here as the inspector may)
            GameObject.Find("UI/Camera").transform.Find("Notification").GetComponent<MenuPageNotificationWindow>()._notificationDisplayDuration = 0.5f;
            MenuPageNotificationWindow.ShowNotificationMessage("Done", "A task");
            bool shown = false;
            // Sleeps 5 ms each frame so that real time passes. It stops once the toast has been
            // seen and has gone again, or after 1000 frames (at least 5 s).
            for (int frame = 0; frame < 1000 && !(shown && !Active("UI/Camera/Notification")); frame++)
            {
                Thread.Sleep(5);
                Engine.RunFrames(1);
                shown |= Active("UI/Camera/Notification");
            }
            Assert.True(shown);
            Assert.False(Active("UI/Camera/Notification"));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Credits_AutoScrollsShowsTheSavedStatsOfAGameAndTogglesSoundAndMusic()
    {
        OnMain(() =>
        {
            StartToMain();
            // Playing one game and going Home gives the Stats tab a saved game to show.
            StartFirstGame(false);
            Click("UI/Camera/HUD/buttonPause");
            Click("UI/Camera/Paused/ButtonHome", 3f);
            Click("UI/Camera/Main/ButtonHelp", 3f);
            MenuPageScrollCredits credits = (MenuPageScrollCredits)MenuPageManager.CurrentMenu;
            // Records the panel's start height; after 5 s it must be higher, which shows that the
            // credits scroll on their own.
            float y = credits._draggableScrollPanel.transform.localPosition.y;
            Engine.RunSeconds(5);
            Assert.True(credits._draggableScrollPanel.transform.localPosition.y > y);

            Click("UI/Camera/Credits/tabButtonsAnchor/Stats"); // a tab button is named after its tab
            Assert.Equal("Stats", credits.CurrentTabName);
            // The game played and quit above must already be counted in the saved totals when the
            // page opens.
            Assert.Contains("Total Games Played: 1", credits._statsLabel.text);

            bool music = SettingsManager.MusicEnabled, sound = SettingsManager.SoundEnabled;
            // Each button flips one setting, and each is compared with the value read before the
            // clicks.
            Click("UI/Camera/Credits/ButtonMusic", 0.5f);
            Click("UI/Camera/Credits/ButtonSound", 0.5f);
            Assert.Equal(!music, SettingsManager.MusicEnabled);
            Assert.Equal(!sound, SettingsManager.SoundEnabled);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void StartHint_TapToStartFlashesOnTheMainPage()
    {
        OnMain(() =>
        {
            StartToMain();
            UILabel hint = GameObject.Find("UI/Camera/Main/startHint/startHintLabel").GetComponent<UILabel>();
            Assert.Equal(LocalizationManager.instance.Get("MENU_SPLASH_HINT"), hint.text);
            // Starting min at 1 and max at 0 lets the first sample replace both.
            float min = 1f, max = 0f;
            // Samples the label's alpha every 0.1 s for 3 s; a flashing hint must dip below 0.5
            // and rise above 0.9 within that time.
            for (int i = 0; i < 30; i++)
            {
                Engine.RunSeconds(0.1f);
                min = Mathf.Min(min, hint.alpha);
                max = Mathf.Max(max, hint.alpha);
            }
            // The failure message shows the range of alpha values seen.
            Assert.True(min < 0.5f && max > 0.9f, min + ".." + max);
        });
    }

    [Fact]
    public void PowerupHint_ShowsItsTextWhenManaFillsWithAPowerupInASlot()
    {
        OnMain(() =>
        {
            StartToMain();
            StartFirstGame(false);
            PlayerController player = PlayerController.instance;
            // Puts a power-up in a slot and then fills the mana bar, the pair of conditions under
            // which the activate hint appears.
            player.TryPickupPowerup(ItemType.PowerupMagnet);
            player.GiveMana(player.ManaPointsMax);
            Engine.RunSeconds(1f);
            // The hint is an instance of a prefab, hence the (Clone) suffix in its path.
            UILabel label = GameObject.Find("UI/Camera/HUD/PowerupButtonController/hintPanel/hintDisplayPrefab(Clone)/label").GetComponent<UILabel>();
            Assert.Equal(LocalizationManager.instance.Get("LABEL_HINT_ACTIVATE_POWERUP"), label.text);
            // Rules out a label that shows the key itself, which the first assertion alone would
            // allow if the lookup returned the key.
            Assert.NotEqual("LABEL_HINT_ACTIVATE_POWERUP", label.text);
            Assert.Empty(Engine.Exceptions);
        });
    }

    // The Main page's dev-mode buttons: Reset asks, then resets the progress; Toggle Music toggles it; Test Reward Items asks, then
    // consumes the reward codes it tries (Coins200 and Coins2k credit their coins).
    [Fact]
    public void DevModeButtons_ResetAsksThenResetsTheProgress_MusicToggles_TestRewardItemsCreditsTheValidCodes()
    {
        OnMain(() =>
        {
            StartToMain();
            StartFirstGame(false);
            Click("UI/Camera/HUD/buttonPause");
            Click("UI/Camera/Paused/ButtonHome", 3f);
            // The game quit above counted one game in the saved totals, which Reset must clear.
            Assert.Equal(1, StatisticsManager.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total));
            Click("UI/Camera/Main/ButtonResetProgress");
            MenuPageMessageBox box = (MenuPageMessageBox)MenuPageModalDialog.CurrentModalMenu;
            Assert.Equal("DEV MODE", box._labelTitle.text);
            // Opening the box resets nothing; the count changes only after the positive answer.
            Assert.Equal(1, StatisticsManager.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total));
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");
            Assert.Equal(0, StatisticsManager.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total));
            // The same box page is reused for the completion message.
            Assert.Equal("Reset Complete", box._labelTitle.text);
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");

            bool music = SettingsManager.MusicEnabled;
            Click("UI/Camera/Main/ButtonToggleMusic");
            Assert.Equal(!music, SettingsManager.MusicEnabled);

            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            Click("UI/Camera/Main/ButtonTestRewardItems");
            Click("UI/Camera/MessageBox/containerButtons/buttonPositive");
            // Of the reward codes tried, only Coins200 and Coins2k credit coins: 200 + 2000 on top
            // of the balance read before.
            Assert.Equal(coins + 200 + 2000, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            Assert.Empty(Engine.Exceptions);
        });
    }
}
