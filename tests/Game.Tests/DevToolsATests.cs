// Developer components A: the Debugging components and CryptoPrefsTest, each dropped in, given its inspector values and
// triggered with the Player's own lines (`add TYPE [PATH] [FIELD=VALUE...]`, `set`, `frames`), in a development build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each fact drops a developer component in with the Player's own command lines and asserts on its
/// log lines or on the objects it changes. Dispose undoes the environment that the constructor
/// sets.
/// </summary>
public class DevToolsATests : GameTest, IDisposable
{
    /// <summary>
    /// Log's level is chosen once, in its static constructor, so a run that already touched Log
    /// would keep the plain level. Writing the private field directly gives every fact here the
    /// development level, whichever test ran first.
    /// </summary>
    public DevToolsATests()
    {
        Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", "1");
        // Log's static constructor picks the development level in a development build
        OnMain(() => typeof(Log).GetField("_currentLogLevel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, SylatroConfiguration.LOG_LEVEL_DEVELOPMENT));
    }

    /// <summary>
    /// Both variables are cleared so that later test classes boot neither as a development build
    /// nor with the host mapping that the compression fact installs.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GAME_DEVELOPMENT_BUILD", null);
        Environment.SetEnvironmentVariable("GAME_HOSTS", null);
    }

    // The game started to its main menu, or on into a game (runner on the level, HUD shown).
    static void Boot(bool game = false)
    {
        StartUntilSplashHides();
        // With game set, the main menu's background button is clicked and 3 s are waited so the
        // run is under way.
        if (game) Run("click UI/Camera/Main/ButtonBackground", "wait 3");
    }

    /// <summary>
    /// Returns null when no active object of type T exists, because FindObjectOfType skips inactive
    /// objects and the cast passes null through.
    /// </summary>
    static T Live<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

    // Steps frames in real time until the condition holds (work on other threads: HTTP, background parsing).
    static void StepUntil(Func<bool> done)
    {
        // At most 500 steps of about 10 ms each, roughly five seconds, then it returns whether or
        // not done holds; each caller asserts afterwards.
        for (int i = 0; i < 500 && !done(); i++) { Engine.Step(); Thread.Sleep(10); }
    }

    [Fact]
    public void AOTSortTest_LogsItsVectorsSortedByX()
    {
        // The inspector string separates vectors with ';' and their x and y with ','. The input
        // (3,1), (1,2), (2,0) must log ordered by x as 1, 2, 3.
        OnMain(() => Assert.Contains("AOTSortTest: [(1.0, 2.0), (2.0, 0.0), (3.0, 1.0)]", Run("add AOTSortTest _stuff=3,1;1,2;2,0")));
    }

    [Fact]
    public void AffordableItemTrackerTest_ShowsTheNewlyAffordableItemsInAMessageBox()
    {
        OnMain(() =>
        {
            Boot();
            // _includeAllItemsOnFirstCheck lets the first check report items that were already
            // affordable. With 700 coins and the 10 starting gems, the message lists the uppercut
            // and the double jump but not WeaponAxe, in the order shown rather than the order
            // given.
            Run("add AffordableItemTrackerTest _itemTypes=SkillDoubleJump;Skill360UppercutAttack;WeaponAxe _includeAllItemsOnFirstCheck=true",
                "set AffordableItemTrackerTest._testCurrent true", "frames 2");
            Assert.Equal("Skill360UppercutAttack - L1 - 10ZBG\nSkillDoubleJump - L1 - 500ZBC\n", Live<MenuPageMessageBox>()._labelMessage.text); // 700 coins after the first day's reward
        });
    }

    [Fact]
    public void BatTriggerTest_PlaysItsCountOfManaParticlesOnTheHud()
    {
        OnMain(() =>
        {
            Boot(true);
            // The component is added under the HUD, so the mana effect it plays is parented there
            // and flies toward the HUD's mana destination.
            Run("add BatTriggerTest UI/Camera/HUD _batCount=7 _trigger=true");
            ParticleEffectMana mana = Live<ParticleEffectMana>();
            Assert.Same(Live<MenuPageHUD>().transform, mana.transform.parent);
            // _batCount=7 becomes an emission rate of 7.
            Assert.Equal(7f, mana.particleSystem.emissionRate);
            Assert.Same(Live<MenuPageHUD>()._manaParticleDestination, mana._emitTo);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void CapsuleCastTest_FindsTheGroundBelowTheRunner_NotWithinHalfAMetreAtTheTopOfAJump()
    {
        OnMain(() =>
        {
            Boot(true);
            // The first cast runs with the default distance of 5 while the runner stands on the
            // ground.
            Assert.Contains("CharacterController: IsColliderBelowWithinDistance(5): True", Run("add CapsuleCastTest Player _isColliderBelowWithinDistance=true"));
            // The tap makes the runner jump. Twenty frames later it is high enough that nothing
            // lies within the 0.5 m distance, so the same cast reports False.
            Assert.Contains("CharacterController: IsColliderBelowWithinDistance(0.5): False", Run("tap 200 360", "frames 20", "set CapsuleCastTest._distance 0.5",
                "set CapsuleCastTest._isColliderBelowWithinDistance true", "frames 1"));
        });
    }

    [Fact]
    public void CapsuleGroundedTest_RaysFromTheCapsuleBaseFindTheGround_NotAtTheTopOfAJump()
    {
        OnMain(() =>
        {
            Boot(true);
            // The capsule collider is added to Shoulders first, so the grounded test added after
            // it has a capsule to cast from.
            string log = Run("add UnityEngine.CapsuleCollider Player/Shoulders", "add CapsuleGroundedTest Player/Shoulders _groundBufferDistance=1 _test=true");
            Assert.Contains("IsGrounded: True, IsColliderBelow(distance:=5): True", log);
            // After the jump, the buffer distance is narrowed and the test rerun. The expected
            // line reports 0.5 as the distance it checked.
            log = Run("tap 200 360", "frames 20", "set CapsuleGroundedTest._levelBlockBelowDistance 0.1", "set CapsuleGroundedTest._test true", "frames 1");
            Assert.Contains("IsGrounded: False, IsColliderBelow(distance:=0.5): False", log);
        });
    }

    [Fact]
    public void ColliderCenterTest_PutsASphereAtTheTargetsWorldCentre()
    {
        OnMain(() =>
        {
            Boot();
            Run("add UnityEngine.CapsuleCollider Player/Shoulders", "add ColliderCenterTest _target=Player/Shoulders _execute=true");
            // The sphere is expected at (0, 1.6, 0), the world centre that the test reports for
            // the capsule on Shoulders.
            Assert.Equal(new Vector3(0f, 1.6f, 0f), GameObject.Find("Sphere").transform.position);
        });
    }

    [Fact]
    public void ChangeGameViewResolutionTest_LogsAnEmptyLineEachFrameWhileExecuteIsSet()
    {
        OnMain(() =>
        {
            // While _execute is set, each frame logs one empty line, giving three line breaks over
            // the add and two frames. Carriage returns are stripped so the comparison holds
            // whichever newline style the log uses.
            Assert.Equal("\n\n\n", Run("add ChangeGameViewResolutionTest _execute=true", "frames 2").Replace("\r", ""));
            Assert.Equal("", Run("set ChangeGameViewResolutionTest._execute false", "frames 2"));
        });
    }

    [Fact]
    public void CharacterAnimationControllerTest_ATapJumpsTheAnimatorAndLandsItTwoSecondsLater()
    {
        OnMain(() =>
        {
            Boot();
            // A tap on the left side (x 200) makes the animator jump.
            Assert.Contains("CharacterAnimationControllerTest: Jump", Run("add CharacterAnimationControllerTest", "tap 200 360"));
            Animator animator = Live<CharacterAnimationControllerTest>().animator;
            Assert.True(animator.GetBool("IsJumping"));
            // 2.5 s covers the two-second landing with half a second of margin.
            Engine.RunSeconds(2.5f);
            Assert.False(animator.GetBool("IsJumping"));
            Assert.True(animator.GetBool("IsGrounded"));
        });
    }

    [Fact]
    public void CharacterAnimationTestRig_SlowsTimeAndListsTheRigsClips()
    {
        OnMain(() =>
        {
            // The rig starts inactive so that its Animation and both clips are in place before
            // CharacterAnimationTestRig wakes. Activating it then runs Awake with them present.
            GameObject rig = new GameObject("Rig");
            rig.SetActive(false);
            Animation animation = rig.AddComponent<Animation>();
            animation.clip = new AnimationClip { name = "Idle", length = 1f };
            animation.AddClip(animation.clip, "Idle");
            animation.AddClip(new AnimationClip { name = "Run", length = 1f }, "Run");
            rig.AddComponent<CharacterAnimationTestRig>();
            rig.SetActive(true);
            Engine.RunFrames(2);
            // Without a _timeScale value, the rig slows time to 0.2.
            Assert.Equal(0.2f, Time.timeScale);
            // The name list begins with an empty entry, then holds the clip names in the order
            // they were added.
            Assert.Equal(new[] { "", "Idle", "Run" }, typeof(CharacterAnimationTestRig).GetField("_animationNames", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rig.GetComponent<CharacterAnimationTestRig>()));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void CharacterAnimationTestRig_OnTheRunnersModel_TakesItsTimeScaleBeforeAwake_ItsOnGuiButtonsStopAndPlay()
    {
        OnMain(() =>
        {
            Boot(true);
            // the model's Animation gets the run clip as its default clip, played again after a jump
            Run("set CharacterEventAnimator._target.clip CharacterEventAnimator._loopingAnimationClip", "tap 200 360", "wait 1.5", "add CharacterAnimationTestRig Player/Model _timeScale=0.5");
            // The 0.5 given on the add line is what the rig applies, so add sets inspector values
            // before the component's Awake.
            Assert.Equal(0.5f, Time.timeScale);
            Animation animation = Live<CharacterAnimationTestRig>().animation;
            // "screen" returns the OnGUI calls of the frame, so the rig's buttons can be found by
            // their labels.
            Assert.Contains("OnGUI: button \"Play: HiroRun\"", Run("screen"));
            // "gui" presses the OnGUI button with that label.
            Run("gui Stop ALL");
            Assert.False(animation.isPlaying);
            Run("gui Play: HiroRun");
            Assert.True(animation.IsPlaying("HiroRun"));
        });
    }

    [Fact]
    public void CharacterControllerSlideTest_FallsWithGravity_LoggingEachFrame()
    {
        OnMain(() =>
        {
            // a slide: a box tagged ObstacleSlide, tilted 20 degrees so that its upper face looks toward -x
            string log = Run("add UnityEngine.BoxCollider size=6,1,6", "add ObstacleFixed UnityEngine.BoxCollider", "set ObstacleFixed.gameObject.tag ObstacleSlide",
                "set ObstacleFixed.transform.eulerAngles 0,0,20", "set ObstacleFixed.transform.position 0,-3,0", "add CharacterControllerSlideTest", "frames 30");
            // The log must show both frame kinds: frames before the runner reaches the slide, and
            // frames on it.
            Assert.Contains("CharacterControllerSlideTest: Not Slide Frame", log);
            Assert.Contains("CharacterControllerSlideTest: Slide Frame", log);
            Vector3 position = Live<CharacterControllerSlideTest>().transform.position;
            Assert.True(position.y < 0f && position.x < -0.5f, position.ToString()); // fell onto the slide and slid down its tilt
        });
    }

    [Fact]
    public void ComboInputTest_ShowsTheTappedButtonsAndTheEnteredSkill()
    {
        OnMain(() =>
        {
            Boot(true);
            // One tap on the right (x 1000), then one on the left (x 200). The display shows them
            // in tap order as X then A, and the history ends with the two skills they entered.
            Run("add ComboInputTest _inputDisplay=UI/Camera/HUD/labelCombo _comboHistory=UI/Camera/HUD/labelScore", "tap 1000 360", "tap 200 360", "wait 0.2");
            ComboInputTest test = Live<ComboInputTest>();
            Assert.Equal("[0000FF]X[-][00FF00]A[-]", test._inputDisplay.text);
            Assert.Equal("0\n" + ItemType.SkillSwordSwingAttack.GetName() + "\n" + ItemType.SkillJump.GetName(), test._comboHistory.text);
        });
    }

    [Fact]
    public void CompressionTest_DownloadsAndInflatesTheTestFile()
    {
        // A fresh folder under the temp path for each run, so repeated or parallel runs never
        // serve each other's files.
        string site = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(site, "compressiontest"));
        // The file the component downloads, at compressiontest/test.php, holds zlib-compressed
        // text.
        File.WriteAllBytes(Path.Combine(site, "compressiontest", "test.php"), CompressionUtils.ZlibCompress("Hello, compressed"));
        Server.StandInServer server = new Server.StandInServer();
        // Start returns the server's port; GAME_HOSTS maps localhost to it, so the game's requests
        // reach this server.
        Environment.SetEnvironmentVariable("GAME_HOSTS", "localhost=127.0.0.1:" + server.Start(site));
        try
        {
            OnMain(() =>
            {
                // Console output is captured only for this fact and restored in the finally block,
                // even if stepping throws.
                StringWriter log = new StringWriter();
                TextWriter original = Console.Out;
                Console.SetOut(log);
                // The download and inflation finish off the main thread, so frames are stepped
                // until the "Decompressed" line appears.
                try { Program.Run("add CompressionTest _download=true"); StepUntil(() => log.ToString().Contains("Decompressed")); }
                finally { Console.SetOut(original); }
                Assert.Contains("CompressionTest: Decompressed data: Hello, compressed", log.ToString());
            });
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void CoroutineManagerKickStarter_StartsTheCoroutineManager()
    {
        OnMain(() =>
        {
            // Checking first that no CoroutineManager exists shows that the kick starter is what
            // creates it.
            Assert.Null(GameObject.Find("CoroutineManager"));
            Run("add CoroutineManagerKickStarter");
            Assert.NotNull(GameObject.Find("CoroutineManager"));
        });
    }

    [Fact]
    public void DeactivateOnAwake_DeactivatesItsObject()
    {
        OnMain(() =>
        {
            Run("add DeactivateOnAwake");
            // The component deactivates its own object on Awake, and Live cannot find components
            // on inactive objects, so it returns null.
            Assert.Null(Live<DeactivateOnAwake>());
        });
    }

    // (saving and reading back the settings store is BootTests.SettingsStore_'s path, through a restart)
    [Fact]
    public void CryptoPrefsTest_RoundTripsAesAndReadsPlayerPrefsThroughTheSettingsStore()
    {
        OnMain(() =>
        {
            Boot();
            // _test runs the encryption round trip, and _pullData reads the three PlayerPrefs
            // values back through the settings store.
            string log = Run("add CryptoPrefsTest _test=true _pullData=true");
            Assert.Contains("CryptoPrefsTest: Encrypted text length: 16", log);
            Assert.Contains("CryptoPrefsTest: Decrypted text: Hello World", log);
            Assert.Contains("CryptoPrefsTest: PPINT via CryptoPrefs is 42", log);
            Assert.Contains("CryptoPrefsTest: PPFLOAT via CryptoPrefs is 42.4", log);
            Assert.Contains("CryptoPrefsTest: PPSTRING via CryptoPrefs is BOOOOOYAH", log);
        });
    }

    [Fact]
    public void DoorActivator_OpensTheDoorsItsRunnerMeets_AndResetsThemAfterTheirOpenTime()
    {
        OnMain(() =>
        {
            Boot();
            // DoorActivator goes on the runner, and the DoorController is created on a new object
            // that the runner meets.
            Run("add DoorActivator Player", "add DoorController _durationOpen=1");
            List<DoorController.DoorState> states = new List<DoorController.DoorState>();
            Live<DoorController>().OnDoorStateChanged += states.Add;
            // The trigger tag and isTrigger make the runner's contact fire the activator on the
            // next frame.
            Run("set DoorController.gameObject.tag TriggerDoorSmash", "set DoorController.collider.isTrigger true", "frames 1");
            Assert.Equal(new[] { DoorController.DoorState.Opening }, states);
            // 1.25 s goes past the door's 1 s open time and its close, so the whole cycle and the
            // reopening are recorded.
            Engine.RunSeconds(1.25f);
            // closed after 1.2 s; the runner still stands in the trigger, so it opens them again
            Assert.Equal(new[] { DoorController.DoorState.Opening, DoorController.DoorState.Opened, DoorController.DoorState.Closed, DoorController.DoorState.Opening }, states);
        });
    }

    [Fact]
    public void ExpressionEvaluatorTest_Runs10kEvaluationsInItsFirstUpdate()
    {
        // With x=2, y=3 and z=4, x*y+z evaluates to 2*3+4 = 10.
        OnMain(() => Assert.Contains("ExpressionEvaluatorTest: x*y+z = 10, 10k evaluations took", Run("add ExpressionEvaluatorTest _expression=x*y+z _x=2 _y=3 _z=4")));
    }

    [Fact]
    public void GoAnimatorPlayerTest_PlaysTheNamedAnimationAndItsReverse()
    {
        OnMain(() =>
        {
            Boot(true);
            // The first powerup button's panel starts hidden, at alpha 0.
            UIPanel panel = Live<PowerupButtonController>()._buttonPowerup1._uiPanel;
            Assert.Equal(0f, panel.alpha);
            // The ShowAll animation runs for the second waited and brings the panel to alpha 1.
            Run("add GoAnimatorPlayerTest UI/Camera/HUD/PowerupButtonController _name=ShowAll _animate=true", "wait 1");
            Assert.Equal(1f, panel.alpha);
            // reversed, it animates back to the values it had when the component woke
            Run("set GoAnimatorPlayerTest._reverse true", "set GoAnimatorPlayerTest._animate true", "wait 1");
            Assert.Equal(0f, panel.alpha);
        });
    }

    [Fact]
    public void HintDisplayTest_ShowsAHintFromThePrefabAndHidesIt()
    {
        OnMain(() =>
        {
            Boot(true);
            Run("add HintDisplayTest _parent=UI/Camera/HUD _message=Hint _localPosition=10,20");
            // The prefab reference cannot be set on the add line, so the one held by the HUD's
            // PowerupButtonController is assigned directly.
            Live<HintDisplayTest>()._hintDisplayPrefab = Live<PowerupButtonController>()._hintDisplayPrefab;
            Run("set HintDisplayTest._show true", "frames 1");
            HintDisplay hint = Live<HintDisplay>();
            Assert.Equal("Hint", hint._label.text);
            Assert.Equal("HUD", hint.transform.parent.name);
            // Two frames are stepped because a destroyed object is only gone after the frame in
            // which Destroy was called.
            Run("set HintDisplayTest._hide true", "frames 2");
            Assert.Null(Live<HintDisplay>());
        });
    }

    [Fact]
    public void HurtFlasherTriggerTest_FlashesItsWidgetInAndOut()
    {
        OnMain(() =>
        {
            Assert.Contains("HurtFlasher: Flash()", Run("add HurtFlasherTriggerTest", "set HurtFlasherTriggerTest._trigger true", "wait 1"));
            UIWidget widget = Live<HurtFlasherTriggerTest>().GetComponent<UIWidget>();
            Assert.True(widget.alpha > 0.5f);
            Engine.RunSeconds(0.5f);
            Assert.InRange(widget.alpha, 0.05f, 0.5f); // fading out
            Engine.RunSeconds(2f);
            // After a further 2 s the flash has faded all the way out to 0.
            Assert.Equal(0f, widget.alpha);
        });
    }

    [Fact]
    public void ItemTypeExport_ImportRebuildsTheItemCatalogueFromItsTextAsset()
    {
        OnMain(() =>
        {
            Boot();
            // The catalogue is loaded at boot, so the double jump has data before the import.
            Assert.NotNull(ItemTypeDataStore.GetItemTypeData(ItemType.SkillDoubleJump));
            // a text asset that holds no item list leaves the catalogue empty (the store is rebuilt in the background)
            Run("add ItemTypeExport _importTextAsset=SpawnRateConfiguration _import=true");
            // The rebuild runs in the background, so frames are stepped until the entry
            // disappears.
            StepUntil(() => ItemTypeDataStore.GetItemTypeData(ItemType.SkillDoubleJump) == null);
            Assert.Null(ItemTypeDataStore.GetItemTypeData(ItemType.SkillDoubleJump));
            // Importing the ItemTypeData asset restores the catalogue. IsLoaded marks the end of
            // the rebuild, and level 0 of the double jump costs 500 again.
            Run("set ItemTypeExport._importTextAsset ItemTypeData", "set ItemTypeExport._import true", "frames 1");
            StepUntil(() => ItemTypeDataStore.IsLoaded);
            Assert.Equal(500, ItemType.SkillDoubleJump.GetCost(0));
        });
    }

    [Fact]
    public void JoystiqMenuTest_DrawsAButtonForEachInputWithItsState()
    {
        OnMain(() =>
        {
            Boot();
            Run("add JoystiqMenuTest");
            // Fire1 is held only for the frame and the screen dump, and released before the
            // asserts so later facts do not see it pressed.
            Input.SimulateButton("Fire1", true);
            string screen = Run("frames 1", "screen");
            Input.SimulateButton("Fire1", false);
            Assert.Contains("OnGUI: button \"Fire1: True\"", screen);
            Assert.Contains("OnGUI: button \"Jump: False\"", screen);
        });
    }

    [Fact]
    public void LevelGeneratorTest_ListsTheAreasTilesUpToItsDifficulty()
    {
        OnMain(() =>
        {
            Boot();
            // the level's tiles all start at difficulty 0: two are given more, as a designer sets them
            CompoundLevelTile[] castle = Live<LevelGenerator>()._levelAreaCompoundLevelTiles[0]._compoundLevelTiles;
            castle.First(t => t._name == "castle-door")._difficulty = 0.8f;
            castle.First(t => t._name == "castle-rope")._difficulty = 0.5f;
            // Tiles with a difficulty above 0.5 are left out. castle-door at 0.8 is excluded,
            // castle-rope at exactly 0.5 is kept, and seven tiles remain.
            string log = Run("add LevelGeneratorTest _target=LevelGenerator _difficulty=0.5 _levelTileAreas=Castle", "set LevelGeneratorTest._countTiles true", "frames 1");
            Assert.Contains("Castle: castle-street == Difficulty 0.00, Probability 1.00", log);
            Assert.Contains("Castle: castle-rope == Difficulty 0.50, Probability 1.00", log);
            Assert.DoesNotContain("castle-door", log);
            Assert.Contains("Found 7 available tiles", log);
        });
    }

    [Fact]
    public void MenuPageManagerTest_ShowsAMenuAndGoesBack()
    {
        OnMain(() =>
        {
            Boot();
            // _showMenuCanGoBack puts Credits on the back stack, so hiding it later returns to
            // Main.
            Run("add MenuPageManagerTest _showMenuName=Credits _showMenuCanGoBack=true _hideCurrentMenuGoBack=true", "set MenuPageManagerTest._showMenu true", "wait 1");
            Assert.Equal("Credits", MenuPageManager.CurrentMenuName);
            // Two seconds cover the hide and the return transition.
            Run("set MenuPageManagerTest._hideCurrentMenu true", "wait 2");
            Assert.Equal("Main", MenuPageManager.CurrentMenuName);
        });
    }

    [Fact]
    public void MenuPageTest_ShowsItsPageAfterTheDelay_AndHidesIt()
    {
        OnMain(() =>
        {
            Boot();
            // One second into the 2 s delay the page is still inactive; at 2.5 s it is shown.
            Run("add MenuPageTest _target=UI/Camera/PanelGameMode _showDelay=2 _show=true", "wait 1");
            GameObject page = Live<MenuPageTest>()._target.gameObject;
            Assert.False(page.activeSelf);
            Run("wait 1.5");
            Assert.True(page.activeSelf);
            Run("set MenuPageTest._hide true", "wait 1");
            Assert.False(page.activeSelf);
        });
    }

    [Fact]
    public void MessageBoxTest_ShowsAYesNoBoxWhoseNoButtonAnswersTheCallback()
    {
        OnMain(() =>
        {
            Boot();
            Run("add MessageBoxTest _title=Test _message=Hello _buttonStyle=YesNo", "set MessageBoxTest._show true", "frames 2");
            MenuPageMessageBox box = Live<MenuPageMessageBox>();
            Assert.Equal("Hello", box._labelMessage.text);
            Assert.Equal("Yes", box._labelButtonPositive.text);
            Assert.Equal("No", box._labelButtonNegative.text);
            // The negative button answers the callback with false.
            Assert.Contains("MessageBoxTest: MessageBox_OnResultCallback(result: False)", Run("click UI/Camera/MessageBox/containerButtons/buttonNegative", "wait 1"));
        });
    }
}
