// Developer components B: the test components of Unit_Test.cs, AngleCheck, MissionUITest, MenuPageMainTester and FPS,
// each dropped in at the main menu, given its inspector values and triggered with the Player's own lines, in a development build.
// No test of their own: NotificationTest (ScoreTests.Achievements_... shows a notification with an icon through the same call),
// SettingsUpdateManagerTest (SettingsUpdateTests.News_... calls CheckForUpdates(true)), SpawnRateConfigurationTest (it selects each area
// of a calculator and shows nothing; a run's rates are LevelTests' ObstaclePlacement_ and SpawnRateConfiguration_), PoissonTest (empty).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The constructor boots every fact to the main menu in a development build. Check then fails any
/// fact during which the engine recorded an exception.
/// </summary>
public class DevToolsBTests : GameTest, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so every fact gets its own boot and development
    /// log level.
    /// </summary>
    public DevToolsBTests()
    {
        Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", "1");
        OnMain(() =>
        {
            // Log's static constructor picks the development level in a development build
            typeof(Log).GetField("_currentLogLevel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, SylatroConfiguration.LOG_LEVEL_DEVELOPMENT);
            StartUntilSplashHides();
        });
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", null);
        // A fact can leave the main thread's culture changed, as MiniJsonTests is given de-DE, so
        // it is put back to invariant for the facts that follow.
        OnMain(() => Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture);
    }

    static T Live<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

    /// <summary>
    /// The body runs on the main thread. Any engine exception logged meanwhile fails the fact, with
    /// every exception joined into the message.
    /// </summary>
    static void Check(Action test)
    {
        OnMain(() => { test(); Assert.True(Engine.Exceptions.Count == 0, string.Join("\n", Engine.Exceptions)); });
    }

    [Fact]
    public void MiniJsonTests_ParsesTheNumberAndEvaluatesUnderTheLocale()
    {
        Check(() =>
        {
            // Under de-DE the decimal separator is a comma, so the parsed number logs as 1,99.
            string log = Run("add MiniJsonTests _locale=de-DE", "set MiniJsonTests._check true", "frames 2");
            Assert.Contains("MiniJsonTests: Value: 1,99", log);
            Assert.Contains("MiniJsonTests: Expression result: 1", log);
        });
    }

    [Fact]
    public void MissionTagTest_LogsTheParsedFlagsAndTheCurrentMission()
    {
        Check(() =>
        {
            string log = Run("add MissionTagTest", "set MissionTagTest._execute true", "frames 2");
            Assert.Contains("EnumFlags: Spikes, Door, Tightrope", log);
            Assert.Contains("CurrentMission: [Mission: IsValid=True, Id=M001", log);
        });
    }

    [Fact]
    public void MusicTest_PlaysTheNextTrackThenStops()
    {
        Check(() =>
        {
            Run("add MusicTest", "set MusicTest._change true", "frames 2");
            // The first change switches to the next track, the splash music; the second stops the
            // music, leaving none current.
            Assert.Equal("MusicSplash", AudioController.Instance.CurrentMusic);
            Run("set MusicTest._change true", "frames 2");
            Assert.Null(AudioController.Instance.CurrentMusic);
        });
    }

    [Fact]
    public void ObjectEnabler_StartsTheRunner()
    {
        Check(() =>
        {
            Run("add ObjectEnabler");
            // The runner's private running flag is read by reflection, so the test needs no public
            // accessor.
            Assert.True((bool)typeof(PlayerController).GetField("_isRunning", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerController.instance));
        });
    }

    [Fact]
    public void ObjectMoverTest_MovesByItsVelocityAndSwings()
    {
        Check(() =>
        {
            // A velocity of 1 along z for 1 s must put z within 0.05 of 1. A positive x angle
            // shows that the swing ran as well.
            Run("add ObjectMoverTest _velocity=0,0,1", "wait 1");
            Transform mover = Live<ObjectMoverTest>().transform;
            Assert.InRange(mover.position.z, 0.95f, 1.05f);
            Assert.True(mover.eulerAngles.x > 0f);
        });
    }

    // A coin 3 m ahead, as a developer places one in the scene.
    static void Coin()
    {
        // The tag, layer 10 and position 0,1,3 place the coin where the runner's casts and pickups
        // can find it.
        Run("add UnityEngine.SphereCollider", "add ObstaclePickupCoin UnityEngine.SphereCollider", "set ObstaclePickupCoin.gameObject.tag ObstaclePickup",
            "set ObstaclePickupCoin.gameObject.layer 10", "set ObstaclePickupCoin.transform.position 0,1,3");
    }

    [Fact]
    public void ObstaclePickupCapsuleColliderTester_CollectsTheCoinAheadByCapsuleCast()
    {
        Check(() =>
        {
            Coin();
            ObstaclePickupCoin coin = Live<ObstaclePickupCoin>();
            // A 10 m cast reaches the coin 3 m ahead, which is collected and plays the coin pickup
            // sound.
            Run("add ObstaclePickupCapsuleColliderTester _castDistance=10", "set ObstaclePickupCapsuleColliderTester._cast true", "wait 1");
            Assert.True(coin.IsDead);
            Assert.Contains("PickupCoin", AudioController.Instance.PlayedAudioIDs);
        });
    }

    [Fact]
    public void ParseTest_LogsTheRealTimeEachOfItsFourLoopsTook()
    {
        Check(() =>
        {
            string log = Run("add ParseTest", "set ParseTest._execute true", "frames 2");
            // Each loop's reported time must lie between 1e-7 and 5 seconds, so it was measured
            // and did not stall.
            foreach (string loop in new[] { "No culture info parse", "Invariant culture info parse", "No culture info conversion", "Invariant culture info conversion" })
                Assert.InRange(Seconds(log, loop + " took: "), 1e-7, 5.0);
        });
    }

    // The time a timing line reports after the given text.
    static double Seconds(string log, string before)
    {
        // The prefix is escaped and the capture takes digits, dots, minus signs and E. A line
        // ending "took: 1.2E-05" therefore yields 1.2E-05.
        System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(log, System.Text.RegularExpressions.Regex.Escape(before) + @"([-\d.E]+)");
        Assert.True(m.Success, "no line: " + before);
        // The invariant culture is used so the dot parses as a decimal point even after a fact
        // changed the thread's culture.
        return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void PhysicsCastTest_LogsTheRealTimeBothRaycastsToTheTargetTook()
    {
        Check(() =>
        {
            Coin();
            // A mask of -1 covers every layer, and the cast starts from the component's own
            // object.
            string log = Run("add PhysicsCastTest _target=ObstaclePickupCoin _distance=10 _layerMask=-1", "set PhysicsCastTest._origin PhysicsCastTest",
                "set PhysicsCastTest._raycastRecursive true", "set PhysicsCastTest._raycastAll true", "frames 2");
            Assert.InRange(Seconds(log, "500 iterations of recursive raycasting took "), 1e-7, 5.0);
            Assert.InRange(Seconds(log, "500 iterations of RaycastAll took "), 1e-7, 5.0);
        });
    }

    [Fact]
    public void PoolableObjectTest_UnpoolsAParentWithTwoChildrenAndPoolsItAgain()
    {
        Check(() =>
        {
            Run("add PoolableObject", "add PoolableObjectTest _poolableObjectPrefab1=PoolableObject _poolableObjectPrefab2=PoolableObject",
                "set PoolableObjectTest._unpoolEm true", "frames 2");
            // The first unpooled instance is read from a private field; both prefabs are added
            // under it as its two children.
            GameObject parent = ((PoolableObject)typeof(PoolableObjectTest).GetField("_poolableObjectInstance1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Live<PoolableObjectTest>())).gameObject;
            Assert.Equal(2, parent.transform.childCount);
            Run("set PoolableObjectTest._poolEm true", "frames 2");
            // Pooling deactivates the parent instead of destroying it.
            Assert.False(parent.activeSelf);
        });
    }

    [Fact]
    public void PowerupActivationTest_FillsTheManaThenPicksUpThePowerup()
    {
        Check(() =>
        {
            // Two seconds let the mana fill to full and the powerup land in a slot.
            Run("add PowerupActivationTest _powerupType=PowerupFireball", "set PowerupActivationTest._activate true", "wait 2");
            Assert.Equal(1f, PlayerController.instance.ManaPercent);
            Assert.Contains(ItemType.PowerupFireball, ((PowerupManager)typeof(PlayerController).GetField("_powerupManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PlayerController.instance)).Slots);
        });
    }

    [Fact]
    public void RotateAroundTest_TweensItsRotationByTheGivenAngles()
    {
        Check(() =>
        {
            // 90 degrees about y over 1 s, checked after 2 s, must end within 0.1 degree of 90.
            Run("add RotateAroundTest _rotateBy=0,90,0 _rotationDuration=1", "wait 2");
            Assert.InRange(Live<RotateAroundTest>().transform.eulerAngles.y, 89.9f, 90.1f);
        });
    }

    [Fact]
    public void RotationTest_LogsThePositionRotatedByItsRotation()
    {
        // Rotating (1,0,0) by 90 degrees about y gives (0,0,-1).
        Check(() => Assert.Contains("RotationTest: Rotated position: (0.0, 0.0, -1.0)", Run("add RotationTest",
            "set RotationTest.transform.position 1,0,0", "set RotationTest.transform.eulerAngles 0,90,0", "set RotationTest._execute true", "frames 2")));
    }

    [Fact]
    public void ScoreManagerTest_SavesLoadsLogsInAndOut()
    {
        Check(() =>
        {
            // the player's account on the server (Parse, the primary handler) holds an earlier best of 500
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "ParseServer.json"),
                "[{\"Username\":\"" + Prime31.FacebookCombo.LocalPlayerId + "\",\"name\":\"Me\",\"Scores\":{\"Points\":500}}]");
            // The score of 900 is only held by the component until _saveHighScore is set.
            Run("add ScoreManagerTest _score=900", "set ScoreManagerTest._loginToPrimaryHandler true");
            // Logging in loads the account's earlier best of 500 as the high score.
            RunUntil(() => ScoreManager.instance.GetScore(ScoreType.Points).HighScore == 500);
            Assert.True(ScoreManager.instance.IsPlayerAuthenticated);

            Run("set ScoreManagerTest._saveHighScore true", "frames 2");
            // Reading the board after the save shows the 900 reached the server for the local
            // player.
            System.Threading.Tasks.Task<System.Collections.Generic.List<Score>> board = ScoreManager.instance.LoadLeaderboardScoresAsync(ScoreType.Points, ScoreRankType.Global, ScoreTimeScope.AllTime);
            RunUntil(() => board.IsCompleted);
            Assert.Equal(900, board.Result.Single(s => s.PlayerId == Prime31.FacebookCombo.LocalPlayerId).Value);
            Assert.Contains("Value=900", Run("set ScoreManagerTest._loadHighScore true", "frames 2"));

            // Logging out of the primary handler also clears the authenticated state.
            Assert.Contains("FacebookSylatroManager: Logout()", Run("set ScoreManagerTest._logoutFromPrimaryHandler true", "frames 2"));
            Assert.False(ScoreManager.instance.IsPlayerAuthenticated);
        });
    }

    [Fact]
    public void SkillTest_UnlocksEverySkill()
    {
        Check(() =>
        {
            Assert.Contains("Unlocking skill: Skill360UppercutAttack", Run("add SkillTest", "set SkillTest._unlockAllSkills true", "frames 2"));
            Assert.True(PurchaseManager.instance.GetIsPurchased(ItemType.Skill360UppercutAttack));
        });
    }

    [Fact]
    public void SwooshMoveTest_SwingsTowardsItsEndPosition()
    {
        Check(() =>
        {
            Run("add SwooshMoveTest", "wait 1");
            Assert.InRange(Live<SwooshMoveTest>().transform.position.x, 1f, 5f);
        });
    }

    [Fact]
    public void TightRopeSplineTest_BuildsTheSplineThroughTheRopePoints()
    {
        Check(() =>
        {
            // PoissonTest and RotationTest serve only as plain objects whose transforms give the
            // two rope points, the origin and 0,2,12.
            Run("add PoissonTest", "add RotationTest", "set RotationTest.transform.position 0,2,12", "add ObstacleFixedTightRope _splineTransforms=PoissonTest;RotationTest",
                "add TightRopeSplineTest _target=ObstacleFixedTightRope", "set TightRopeSplineTest._execute true", "frames 2");
            GoSpline spline = (GoSpline)typeof(TightRopeSplineTest).GetField("_spline", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Live<TightRopeSplineTest>());
            // The spline's nodes must be exactly those two points, in order.
            Assert.Equal(new[] { Vector3.zero, new Vector3(0f, 2f, 12f) }, spline.nodes.ToArray());
        });
    }

    [Fact]
    public void TutorialStepGenericSkillTest_ShowsTheStepForTheChosenSkill()
    {
        Check(() =>
        {
            Run("add TutorialStepGenericSkillTest _tutorialStepGenericSkill=UI/Camera/Tutorials/TutorialStepJump _skill=SkillDoubleJump",
                "set TutorialStepGenericSkillTest._executeGeneric true", "wait 1");
            Assert.Equal("Double Jump", Live<TutorialStepGenericSkill>()._title.text);
        });
    }

    [Fact]
    public void TweenPathTest_SendsACopyAlongThePathAndDestroysIt()
    {
        Check(() =>
        {
            // The three nodes run from the origin to 0,0,5 and on to 5,0,5. One second into the 2
            // s tween, the copy must have passed z = 1.
            Run("add PoissonTest", "add TweenPathTest _tweenSplineNodes=0,0,0;0,0,5;5,0,5 _tweenTarget=PoissonTest _tweenDuration=2", "set TweenPathTest._go true", "wait 1");
            Transform copy = GameObject.Find("PoissonTest(Clone)").transform;
            Assert.True(copy.position.z > 1f);
            Run("wait 2");
            // After two more seconds the tween has finished, and Unity's equality reports the
            // destroyed copy as null.
            Assert.True(copy == null);
        });
    }

    [Fact]
    public void UpgradableItemLocalizationKeys_LogsTheNamesAndDescriptionsOfUpgradableItems()
    {
        // Carriage returns are stripped so the name and description lines compare on either
        // newline style.
        Check(() => Assert.Contains("Double Jump = \nUnlock Double Jump. = ", Run("add UpgradableItemLocalizationKeys", "set UpgradableItemLocalizationKeys._execute true", "frames 2").Replace("\r", "")));
    }

    [Fact]
    public void WidgetPivotTest_ChangesThePivotAndKeepsTheWidgetInPlace()
    {
        Check(() =>
        {
            Run("add WidgetPivotTest UI/Camera/Main/startHint/startHintLabel _newPivot=TopLeft", "set WidgetPivotTest._execute true", "frames 2");
            UILabel label = GameObject.Find("UI/Camera/Main/startHint/startHintLabel").GetComponent<UILabel>();
            Assert.Equal(UIWidget.Pivot.TopLeft, label.pivot);
            // Moving the pivot to TopLeft shifts the local position left, so the label keeps its
            // place on screen.
            Assert.True(label.transform.localPosition.x < 0f);
        });
    }

    [Fact]
    public void AngleCheck_LogsTheHorizontalAngleToThePlayerEachFrame()
    {
        Check(() => Assert.Contains("AngleCheck: Angle 45", Run("add AngleCheck", "set AngleCheck.transform.position 3,0,3", "frames 2")));
    }

    [Fact]
    public void MissionUITest_CreditsBuysCompletesListsAndResets()
    {
        Check(() =>
        {
            // The balance is read first so the credit can be checked relative to it.
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            Run("add MissionUITest _currencyType=Coins _currencyAmount=100 _itemType=PowerupBomb", "set MissionUITest._incrementCurrency true", "frames 2");
            Assert.Equal(coins + 100, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
            // These three flags are set before a single pair of frames, and all three results are
            // read from the same log.
            string log = Run("set MissionUITest._purchaseItemType true", "set MissionUITest._completeAllTasksNow true", "set MissionUITest._listPurchases true", "frames 2");
            Assert.Contains("Standard item PowerupBomb is purchased", log);
            Assert.Contains("Mission Complete: M001", log);
            Assert.True(SettingsManager.HasKey("COIN_BALANCE"));
            Run("set MissionUITest._resetAllSettingsNow true", "frames 2");
            // The reset removes the coin balance key from the settings store altogether.
            Assert.False(SettingsManager.HasKey("COIN_BALANCE"));
        });
    }

    [Fact]
    public void FPS_ShowsTheFrameRateInItsLabel()
    {
        Check(() =>
        {
            Run("add FPS");
            // The label starts empty, so up to 200 steps of 10 ms are waited for its first text.
            for (int i = 0; i < 200 && Live<FPS>()._uiLabel.text == ""; i++) { Thread.Sleep(10); Engine.Step(); }
            // The text must start with a frame rate with two decimals, then /60fps, then a time
            // scale of 1.00x.
            Assert.Matches(@"^\d+\.\d\d/60fps - 1\.00x - ", Live<FPS>()._uiLabel.text);
        });
    }

    [Fact]
    public void MenuPageMainTester_ShowsTheMatchSetupAndReopensItASecondAfterItHides()
    {
        Check(() =>
        {
            // MenuPageTest targets the tester itself, so showing that page shows the match setup
            // dialog.
            Run("add MenuPageMainTester _panelSetup=UI/Camera/MatchSetupDialog", "add MenuPageTest _target=MenuPageMainTester", "set MenuPageTest._show true", "wait 2");
            MenuPageMainSetup setup = Live<MenuPageMainSetup>();
            Run("click UI/Camera/MatchSetupDialog/ButtonHide", "wait 0.5");
            Assert.False(setup.IsShowing);
            Run("wait 2");
            // The dialog is showing again within 2 s of the hide, with the tester reopening it a
            // second after it hid.
            Assert.True(setup.IsShowing);
        });
    }
}
