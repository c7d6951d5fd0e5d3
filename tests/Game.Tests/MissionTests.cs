// Statistics, missions and mission tasks, tutorials and hints, on the scene the Player builds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MissionTests : GameTest
{
    /// <summary>
    /// Each access reads the singletons again, so a mission loaded later is the one returned.
    /// </summary>
    static StatisticsManager Stats { get { return StatisticsManager.instance; } }
    static Mission Current { get { return MissionManager.instance.CurrentMission; } }

    // No exception from this area's classes (other areas' faults are their tests' concern).
    static void NoExceptions()
    {
        // An exception counts as this area's when its full text, message or stack trace, contains
        // one of these words.
        string[] ours = { "Statistic", "Mission", "Tutorial", "Hint" };
        Exception[] exceptions = Engine.Exceptions.Where(e => ours.Any(o => e.ToString().Contains(o))).ToArray();
        // The failure message lists every matching exception, one per line.
        Assert.True(exceptions.Length == 0, string.Join("\n", exceptions.Select(e => e.ToString())));
    }

    [Fact]
    public void Statistics_APlayedRunCountsItsGameJumpKillsDeathAndTime_TheExitFoldsThemIntoTheSavedTotalsShownInCreditsStats()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Tutorials are off, so that the taps below act on the run directly.
            TutorialController.instance.IsEnabled = false;
            Program.Run("click UI/Camera/Main/ButtonBackground");
            // Marks the run start for the 15 s attack phase and for the PlayTime check.
            float start = Time.time;
            // A single tap on the left side, the jump counted by PlayerSkillUsedJump.
            Program.Run("tap 200 360");
            // attacks as the enemies come, then none until the runner dies
            while (Time.time - start < 15f) foreach (string line in new[] { "wait 0.35", "tap 1000 360" }) Program.Run(line);
            // Waits up to 120 s for the runner, left without attacks, to die.
            for (int i = 0; i < 120 && GameStatus.instance.IsGamePlaying; i++) Program.Run("wait 1");
            Assert.False(GameStatus.instance.IsGamePlaying);
            int kills = Stats.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Current);
            Assert.True(kills > 0);
            Assert.Equal(1, Stats.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Current));
            Assert.Equal(1, Stats.GetStatistic(StatisticType.PlayerDeath, StatisticStoreType.Current));
            Assert.True(Stats.GetStatistic(StatisticType.PlayerSkillUsedJump, StatisticStoreType.Current) >= 1);
            // PlayTime must be at least the 15 s attack phase and at most the elapsed time plus 1
            // s.
            Assert.InRange(Stats.GetStatistic(StatisticType.PlayTime, StatisticStoreType.Current), 15, Time.time - start + 1);

            Program.Run("wait 3");
            Program.Run("click UI/Camera/Mission/ButtonNext");
            Program.Run("wait 3");
            Program.Run("click UI/Camera/GameOverLeaderboard/ButtonNext");
            Program.Run("wait 15");
            // Going Home from the game-over page ends the run. By then the current values are
            // reset and added to the saved totals, stored under STATISTIC_ followed by the enum's
            // integer value.
            Program.Run("click UI/Camera/GameOver/buttonHome");
            Program.Run("wait 3");
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
            Assert.Equal(0, Stats.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Current));
            Assert.Equal(kills, SettingsManager.GetInt("STATISTIC_" + (int)StatisticType.EnemyKilled, 0));
            Assert.Equal(1, SettingsManager.GetInt("STATISTIC_" + (int)StatisticType.PlayerDeath, 0));

            Program.Run("click UI/Camera/Main/ButtonHelp");
            Program.Run("wait 3");
            MenuPageScrollCredits credits = MenuPageManager.GetMenuPageInstance<MenuPageScrollCredits>();
            // Switches to the Stats tab directly rather than by clicking its tab button.
            credits.ChangeTab("Stats");
            Engine.RunSeconds(1);
            Assert.Contains("Total Zombies Killed: " + kills, credits._statsLabel.text);
            NoExceptions();
        });
    }

    [Fact]
    public void Missions_CurrentMissionLoadsDrivesTheLevelAndOnCompletionRewardsOnceAndLoadsTheNext()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // A fresh install starts on M001, which has three tasks, starts in the Castle area and
            // allows only the drunk zombie.
            Assert.Equal("M001", Current.Id);
            Assert.Equal(3, Current.Tasks.Count);
            Assert.Equal(LevelTileArea.Castle, MissionManager.instance.StartArea);
            Assert.Equal(new[] { EnemyType.ZombieDrunk }, MissionManager.instance.AllowedEnemyTypes);
            Assert.False(MissionManager.instance.IsAllowedEnemyType(EnemyType.ZombieNinja));
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);

            Mission mission = Current;
            // Two games, three jumps and five kills meet all three of M001's tasks. Completion and
            // its reward happen as the statistics update, with no further call.
            Stats.UpdateStatistic(StatisticType.GamePlayed, 1);
            Stats.UpdateStatistic(StatisticType.GamePlayed, 1);
            Stats.UpdateStatistic(StatisticType.PlayerSkillUsedJump, 3);
            Stats.UpdateStatistic(StatisticType.EnemyKilled, 5);
            Assert.True(mission.IsComplete);
            Assert.True(mission.HasPlayerBeenRewarded);
            Assert.Equal(coins + 500 + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins)); // and Zombie Hunter's
            // Calling the completion handler a second time must not pay again.
            Mission.OnMissionComplete(mission);
            Assert.Equal(coins + 500 + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));

            // With M001 complete, ensuring the mode's mission advances to M002 and saves index 1.
            MissionManager.instance.EnsureCorrectGameModeMissionLoaded();
            Assert.Equal("M002", Current.Id);
            Assert.Equal(1, SettingsManager.GetInt("MISSION_CURRENT_INDEX", 0));
            // Compared to three decimal places.
            Assert.Equal(0.1f, MissionManager.instance.StartDifficulty, 3);
            NoExceptions();
        });
    }

    [Fact]
    public void Missions_ArcadeModeLoadsTheArcadeMissionAndAValidSettingsOverrideWins()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            string arcade = Resources.Load<TextAsset>("Missions/MissionArcade").text;
            // A settings string under MISSION_HCM_ARCADE replaces the bundled arcade mission; the
            // changed id shows which of the two was loaded.
            SettingsManager.SetString("MISSION_HCM_ARCADE", arcade.Replace("\"ARCADE\"", "\"ARCADE2\""));
            // A malformed override for mission 002 must not stop TryLoadNextMission below from
            // loading M002.
            SettingsManager.SetString("MISSION_HCM_002", "{not json");
            MatchSetup.GameMode = ItemType.GameModeArcade;
            MissionManager.instance.EnsureCorrectGameModeMissionLoaded();
            Assert.Equal("ARCADE2", Current.Id);
            // In arcade mode the saved mission index becomes -1.
            Assert.Equal(-1, SettingsManager.GetInt("MISSION_CURRENT_INDEX", 0));

            MatchSetup.GameMode = ItemType.GameModeEndless;
            MissionManager.instance.EnsureCorrectGameModeMissionLoaded();
            // Back in Endless, the index-based mission M001 is loaded again.
            Assert.Equal("M001", Current.Id);
            MissionManager.instance.TryLoadNextMission();
            Assert.Equal("M002", Current.Id);
            Assert.Equal(1, SettingsManager.GetInt("MISSION_CURRENT_INDEX", 0));
        });
    }

    [Fact]
    public void MissionTasks_ExpressionsOverStatisticsCompleteOnceSavedSkippableAndBadOnesAreInvalid()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            List<MissionTask> completed = new List<MissionTask>();
            Mission.OnMissionTaskComplete += t => completed.Add(t);
            // Task 2 is the five-kills task and task 0 the two-games task.
            MissionTask kills = Current.Tasks[2], games = Current.Tasks[0];

            // Four kills leave the task incomplete, the fifth completes it, and a sixth raises no
            // second completion event.
            Stats.UpdateStatistic(StatisticType.EnemyKilled, 4);
            Assert.False(kills.IsComplete);
            Stats.UpdateStatistic(StatisticType.EnemyKilled, 1);
            Assert.True(kills.IsComplete);
            Stats.UpdateStatistic(StatisticType.EnemyKilled, 1);
            Assert.Equal(new[] { kills }, completed);
            // The completion is saved under the mission id, the task index and IsComplete.
            Assert.Equal(1, SettingsManager.GetInt("M001_2_IsComplete", 0));

            Stats.UpdateStatistic(StatisticType.GamePlayed, 1);
            // One game out of two: half complete, with one event left.
            Assert.Equal(0.5f, games.PercentComplete);
            Assert.Equal(1, games.EventsRemaining);
            // Completing through TryComplete(true) marks the task as skipped as well as complete,
            // and the skip is saved.
            games.TryComplete(true);
            Assert.True(games.IsComplete && games.WasSkipped);
            Assert.Equal(1, SettingsManager.GetInt("M001_0_WasSkipped", 0));

            // Reloading the mission must read both saved flags back.
            MissionManager.instance.EnsureCorrectGameModeMissionLoaded();
            Assert.True(Current.Tasks[2].IsComplete);
            Assert.True(Current.Tasks[0].IsComplete);

            // Swaps the kill expression for an unknown statistic and the id for BAD, so the task
            // ids become BAD_0 to BAD_2.
            string json = Resources.Load<TextAsset>("Missions/Mission001").text.Replace("EnemyKilledCurrent >= 5", "NoSuchThing > 5").Replace("M001", "BAD");
            Mission bad = null;
            // Captures the log output while the mission is built, so that the parse error can be
            // checked.
            string log = Logged(() => bad = new Mission(json));
            // One unparsable task makes the whole mission invalid.
            Assert.False(bad.IsValid);
            Assert.False(bad.Tasks[2].IsValid);
            Assert.Contains("Error parsing mission task 'BAD_2' expression", log);
        });
    }

    [Fact]
    public void MissionTasks_ATaskCountingTheEventsOfATrueFalseExpressionCountsNoneAsItLoads()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // The exact JSON fragment of Mission001's jump task; the replacement turns it into a
            // task that needs three trigger events of PlayerSkillUsedJump.
            string jumps = "\"EventsRequired\":0,\"Achievement\":\"None\",\"CanBeSkipped\":false,\"Icon\":\"SkillDoubleJump\",\"Expression\":\"PlayerSkillUsedJumpCurrent >= 3\"";
            // The altered mission is saved as the override for mission 001, so it is what the
            // later starts load.
            SettingsManager.SetString("MISSION_HCM_001", Resources.Load<TextAsset>("Missions/Mission001").text.Replace(jumps,
                jumps.Replace("\"EventsRequired\":0", "\"EventsRequired\":3").Replace("PlayerSkillUsedJumpCurrent >= 3", "IsTriggerStatistic('PlayerSkillUsedJump')")));
            // Quits, so the next blocks start over from the saved settings.
            Engine.Quit();
        });
        // Two further starts must each still report three events remaining, which shows that
        // loading counts no events.
        for (int start = 0; start < 2; start++)
            OnMain(() =>
            {
                NewProcess();
                StartUntilSplashHides();
                Assert.Equal(3, Current.Tasks[1].EventsRemaining);
                Engine.Quit();
            });
        OnMain(() =>
        {
            NewProcess();
            StartUntilSplashHides();
            // One jump is one event, so the count drops from 3 to 2.
            Stats.UpdateStatistic(StatisticType.PlayerSkillUsedJump, 1);
            Assert.Equal(2, Current.Tasks[1].EventsRemaining);
        });
    }

    [Fact]
    public void MissionTasks_IsItemPurchasedCompletesOnThePurchase()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // With index 1 saved, loading the next mission gives M003.
            SettingsManager.SetInt("MISSION_CURRENT_INDEX", 1);
            MissionManager.instance.TryLoadNextMission();
            Assert.Equal("M003", Current.Id);
            Assert.False(Current.Tasks[0].IsComplete);
            PurchaseManager.instance.SetIsPurchased(ItemType.SkillHammerChopAttack);
            // The purchase is recorded and then announced through OnTryPurchase with true; the
            // task must be complete afterwards.
            PurchaseManager.OnTryPurchase(ItemType.SkillHammerChopAttack, true);
            Assert.True(Current.Tasks[0].IsComplete);
        });
    }

    [Fact]
    public void MissionRows_ShowDescriptionProgressIconAndAnimateToComplete()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            Stats.UpdateStatistic(StatisticType.GamePlayed, 1);
            MissionTask task = Current.Tasks[2];
            // Completes the kill task as skipped before the Mission page opens, so its row shows
            // the complete state and the reward is paid.
            task.TryComplete(true);
            MenuPageManager.ShowMenu("Mission");
            Engine.RunSeconds(3);
            // The rows are read by reflection from the page's private _missionTaskDisplays field.
            MissionTaskDisplay[] rows = (MissionTaskDisplay[])typeof(MenuPageScrollMission).GetField("_missionTaskDisplays", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(MenuPageManager.GetMenuPageInstance<MenuPageScrollMission>());
            Assert.Equal(new[] { "Play 2 games", "Jump 3 times in one run", "Kill 5 zombies in one run" }, rows.Select(r => r._description.text));
            MissionTask games = Current.Tasks[0];
            // Depending on whether the games task is complete after the counted game, the row
            // shows either Complete! or the remaining text, and the test accepts both.
            Assert.Equal(games.IsComplete ? "Complete!" : games.DescriptionRemainder, rows[0]._descriptionRemainder.text);
            // The incomplete bar shows the remaining share with a floor of 0.08: at 0.5 complete
            // the slider is 0.5, and at 0.95 complete it is 0.08 rather than 0.05.
            if (!games.IsComplete) Assert.Equal(Mathf.Clamp(1f - games.PercentComplete, 0.08f, 1f), rows[0]._backgroundIncompleteProgressBar.sliderValue);
            Assert.Equal(games.IsComplete ? "" : "IconZombieHead", rows[0]._iconIncomplete.spriteName);
            Assert.True(task.HasPlayerBeenRewarded);
            // The reward is saved under the mission id, the task index and Rewarded.
            Assert.Equal(1, SettingsManager.GetInt("M001_2_Rewarded", 0));
            Assert.True(rows[2]._iconComplete.gameObject.activeSelf);
            NoExceptions();
        });
    }

    // Mission001's "Kill 5 zombies in one run", killed by the runner's attacks in a game from the main menu, unlocks Zombie Hunter:
    // its 500 coins and its toast. The runner has a tester's 30 hit points, so that zombies that get through do not end the run first.
    [Fact]
    public void ZombieHunter_FiveKillsInAMission001RunUnlockItWith500CoinsAndAToast()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            TutorialController.instance.IsEnabled = false;
            Program.Run("set PlayerController._vitality._hitPointsMax 30");
            Program.Run("click UI/Camera/Main/ButtonBackground");
            // Takes the balance before any kills, and again after each restart, so that the
            // difference is only Zombie Hunter's 500.
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            // Attacks every 0.35 s for at most 300 rounds, until the kill task completes.
            for (int i = 0; i < 300 && !Current.Tasks[2].IsComplete; i++)
            {
                if (!GameStatus.instance.IsGamePlaying) // a fall into the water pit ends the run whatever the hit points
                {
                    PlayAgain();
                    coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
                }
                Program.Run("tap 1000 360");
                Program.Run("wait 0.35");
            }
            Assert.True(AchievementManager.instance.IsAchievementUnlocked(AchievementType.ZombieHunter));
            Assert.Equal(coins + 500, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            // Transform.Find reaches the message label even while the toast is inactive.
            UILabel message = GameObject.Find("UI/Camera").transform.Find("Notification/message").GetComponent<UILabel>();
            // The toast shows on the real clock, so the test waits until it is active with the
            // achievement's name.
            RunUntil(() => message.gameObject.activeInHierarchy && message.text == "Zombie Hunter");
            Assert.Equal("Zombie Hunter", message.text);
            NoExceptions();
        });
    }

    // Mission003's first task (buy the Hammer Chop) is a visit-store task: after a death in it the game-over page points at its
    // Store button and, the item being affordable, Home does nothing. The install has reached Mission003 (its index in the prefs,
    // as from an older install).
    [Fact]
    public void VisitStoreTask_TheGameOverPagePointsAtTheStoreAndDisablesHomeWhileMission003WantsTheHammerChop()
    {
        OnMain(() =>
        {
            // The prefs are written before the start, so the game loads at Mission003 with no run
            // played.
            PlayerPrefs.SetInt("MISSION_CURRENT_INDEX", 2);
            PlayerPrefs.SetInt("COIN_BALANCE", 100); // with the new install's and the first day's coins, enough for the Hammer Chop (750)
            PlayerPrefs.Save();
            StartUntilSplashHides();
            Assert.Equal("M003", Current.Id);
            TutorialController.instance.IsEnabled = false;
            Program.Run("click UI/Camera/Main/ButtonBackground");
            // Waits up to 120 s for the run to end without input, then 3 s for the first results
            // page.
            for (int i = 0; i < 120 && MenuPageManager.CurrentMenuName == "HUD"; i++) Engine.RunSeconds(1f);
            Engine.RunSeconds(3f);
            // on to the game-over page by the Next buttons of the pages before it
            for (int i = 0; i < 3 && MenuPageManager.CurrentMenuName != "GameOver"; i++)
            {
                // Clicks Next on whichever page is current, at most three times, until GameOver is
                // reached.
                Program.Run("click UI/Camera/" + MenuPageManager.CurrentMenuName + "/ButtonNext");
                Engine.RunSeconds(3f);
            }
            Assert.Equal("GameOver", MenuPageManager.CurrentMenuName);
            Assert.NotNull(GameObject.Find("UI/Camera/GameOver/hintArrowPrefab(Clone)"));
            Engine.RunSeconds(10f); // the count-up of the run's results
            Program.Run("click UI/Camera/GameOver/buttonHome"); // the hint at an affordable item disables the other ways on
            Engine.RunSeconds(3f);
            // Home is ignored, so GameOver stays current.
            Assert.Equal("GameOver", MenuPageManager.CurrentMenuName);
            Program.Run("click UI/Camera/GameOver/buttonStore");
            Engine.RunSeconds(3f);
            Assert.Equal("Store", MenuPageManager.CurrentMenuName);
            NoExceptions();
        });
    }

    [Fact]
    public void Tutorials_TheTurnStepShowsReactsToTiltCompletesIsSavedAndDoesNotComeBack()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            List<TutorialController.TutorialType> done = new List<TutorialController.TutorialType>();
            TutorialController.OnTutorialComplete += t => done.Add(t);
            // Starts the game directly, with tutorials still enabled.
            GameStatus.instance.StartGame();
            // The first tutorial is the turn step.
            TutorialStepTurn turn = (TutorialStepTurn)TutorialController.instance._tutorials[0];
            // Runs up to 3000 frames, in steps of 5, until the turn step shows.
            for (int i = 0; i < 600 && !turn.IsVisible; i++) Engine.RunFrames(5);
            Assert.True(turn.IsVisible);
            Assert.Equal(TutorialController.TutorialType.Turn, TutorialController.instance.TutorialTypeCurrent);
            Engine.RunSeconds(2);
            // Three tilts to each side, at 0.6 along x, half a second each.
            for (int i = 0; i < 3; i++)
            {
                Input.SetAcceleration(new Vector3(-0.6f, 0f, 0f));
                Engine.RunSeconds(0.5f);
                Input.SetAcceleration(new Vector3(0.6f, 0f, 0f));
                Engine.RunSeconds(0.5f);
            }
            // Levels the acceleration again, so that no tilt keeps acting once the step is done.
            Input.SetAcceleration(Vector3.zero);
            Engine.RunSeconds(2);
            Assert.Equal(new[] { TutorialController.TutorialType.Turn }, done);
            Assert.False(turn.gameObject.activeSelf);
            // Completed tutorials are saved by name in one settings string.
            Assert.Contains("Turn", SettingsManager.GetString("TUTORIALS_COMPLETE", ""));
            Assert.NotEqual(TutorialController.TutorialType.Turn, TutorialController.instance.TutorialTypeCurrent);

            // Skipping the current step, the jump, also records it as complete.
            TutorialController.instance.SkipCurrentTutorial();
            Assert.Contains("Jump", SettingsManager.GetString("TUTORIALS_COMPLETE", ""));
            // Reset empties the saved string and makes tutorials remain again.
            TutorialController.instance.ResetTutorials();
            Assert.Equal("", SettingsManager.GetString("TUTORIALS_COMPLETE", ""));
            Assert.True(TutorialController.instance.HasRemainingTutorials);
            NoExceptions();
        });
    }

    [Fact]
    public void Tutorials_TheAttackStepTakesAJumpThenAttacksInTheAirWithoutFailing()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            GameStatus.instance.StartGame();
            // The third tutorial is the attack step.
            TutorialStep attack = TutorialController.instance._tutorials[2];
            // Up to three times: waits for a step to become current, skips it unless it is the
            // attack step, then lets 2 s pass.
            for (int i = 0; i < 3 && !attack.IsVisible; i++)
            {
                for (int frame = 0; frame < 600 && TutorialController.instance.TutorialTypeCurrent == TutorialController.TutorialType.None; frame++) Engine.RunFrames(5);
                if (TutorialController.instance.TutorialTypeCurrent != TutorialController.TutorialType.Attack) TutorialController.instance.SkipCurrentTutorial();
                Engine.RunSeconds(2);
            }
            Assert.True(attack.IsVisible);
            Run("wait 3", "tap 200 360", "wait 0.2", "tap 1000 360", "wait 0.2", "tap 1000 360", "wait 1"); // a jump, then two attacks in the air
            // The step must still be showing after attacks made in the air.
            Assert.True(attack.IsVisible);
            NoExceptions();
        });
    }

    [Fact]
    public void Tutorials_AStepShownOutsideTheControllerHidesWithoutIt()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            TutorialStepTurn turn = (TutorialStepTurn)TutorialController.instance._tutorials[0];
            // Clears the controller's callbacks, so Hide must work with no handlers set.
            turn.SetCallBackHandlers(null, null);
            turn.Show(0f, 0f, 0f, Color.white);
            turn.Hide(true, true);
            Assert.False(turn.gameObject.activeSelf);
        });
    }

    [Fact]
    public void Hints_AnArrowShowsAtItsPlaceBouncesAndHidesItself()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Builds an arrow prefab whose target lies 10 units up.
            HintArrow prefab = Prefab.Create("HintArrow").AddComponent<HintArrow>();
            prefab._to = new Vector3(0f, 10f, 0f);
            GameObject parent = new GameObject("Parent");
            // Show returns a new arrow parented under the given transform at the given position.
            HintArrow arrow = prefab.Show(parent.transform, new Vector3(5f, 5f, 0f));
            Assert.Same(parent.transform, arrow.transform.parent);
            Assert.True(arrow.gameObject.activeInHierarchy);
            Engine.RunSeconds(0.25f);
            // After 0.25 s the arrow must have moved up from its starting height of 5.
            Assert.True(arrow.transform.localPosition.y > 5f);
            arrow.HideAndDestroy();
            Engine.RunSeconds(0.5f);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(arrow == null);
        });
    }
}
