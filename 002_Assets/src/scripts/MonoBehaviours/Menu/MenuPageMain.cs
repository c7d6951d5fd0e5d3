/*
 * Runs the main menu page. It owns a side menu panel that slides up off-screen and back down, an
 * open/close button whose X rotation follows that panel, a flashing start hint, and the buttons
 * that lead into a match, the store and other menus. Show, hide and hint animations are Go tweens
 * that set the public SideMenuPanelPositionY and OpenCloseButtonRotation properties by name.
 * _showHideTween holds one such tween at a time, and StopCurrentTween removes it before the next
 * one is built. Tapping the background closes the panel, starts the very first game, or opens the
 * match setup dialog, whose callback then starts the game or opens the store. The unlocks panel's
 * show and hide events move the side menu in Z and switch the hint off and on.
 */
using System;
using UnityEngine;
using ZensaLor;

public class MenuPageMain : MenuPage
{
    #region Exposed Fields (ordered by name)
    /// <summary>
    /// Fade-out time in seconds passed to AudioController.StopMusic when a game starts.
    /// </summary>
    public float _musicFadeOutTime = 2f;

    /// <summary>
    /// Read in OnAfterShow to open the page either hidden (HideContainerImmediate) or shown
    /// (ShowContainerImmediate).
    /// </summary>
    public bool _startHidden = true;
    /// <summary>
    /// Seconds StartMenuHint waits before each wobble of the open/close button. The chain repeats,
    /// so this is also the pause between wobbles.
    /// </summary>
    public float _buttonOpenCloseHintDelay = 5f;

    [SerializeField]
    public AlphaFlasher _startHint;
    [SerializeField]
    public UILabel _startHintLabel;

    [SerializeField]
    public UIAlign _sideMenuAnchor;
    [SerializeField]
    public UIPanel _sideMenuPanel;
    [SerializeField]
    public PanelUnlocks _unlocksPanel;

    [SerializeField]
    public UIAlign _backgroundAnchor;

    /// <summary>
    /// Duration and ease pair read each time a Go tween is built below.
    /// </summary>
    [Serializable]
    public class TweenConfigParameters
    {
        public float duration;
        public GoEaseType easeType;
    }

    [SerializeField]
    public TweenConfigParameters _panelCloseTween;

    [SerializeField]
    public GameObject _buttonOpenClose;
    [SerializeField]
    public TweenConfigParameters _buttonOpenCloseAppearTopTween;
    [SerializeField]
    public TweenConfigParameters _buttonOpenCloseAppearBottomTween;
    [SerializeField]
    public TweenConfigParameters _buttonOpenCloseHintStartTween;
    [SerializeField]
    public TweenConfigParameters _buttonOpenCloseHintEndTween;

    [SerializeField]
    public MenuPageButtonSoundMusicToggle _musicToggleButton;

    [SerializeField]
    public UISprite _notifierNumberSprite;
    #endregion

    #region Public Fields (ordered by name)
    #endregion

    #region Private Fields (ordered by name)
    /// <summary>
    /// Latest count from MenuPageScrollStore, refreshed on every OnBeforeShow and shown on the
    /// notifier sprite.
    /// </summary>
    private int _notifierNumber;

    /// <summary>
    /// Keeps StartGame from running more than once per showing of the page; OnBeforeShow resets it.
    /// </summary>
    private bool _hasCalledStartGame = false;

    /// <summary>
    /// Backing value for SideMenuPanelPositionY. Tweens move it between 0 (panel in place) and
    /// UIRoot.activeHeight (panel pushed up out of view).
    /// </summary>
    private float _sideMenuPanelPositionY;
    /// <summary>
    /// Captured once in Initialize so Z can be restored after the unlocks panel or the setup dialog
    /// has moved the side menu to Z 0.
    /// </summary>
    private float _sideMenuPanelDefaultPositionZ;
    /// <summary>
    /// Backing value for OpenCloseButtonRotation: 180 while the panel is shown, 0 while hidden, and
    /// -45 at the peak of a hint wobble.
    /// </summary>
    private float _openCloseButtonRotation = 180f;

    /// <summary>
    /// OpenClose_OnPress and ButtonBackground_OnClick branch on this flag. It is also true while a
    /// show animation runs, until ShowContainerImmediate clears it.
    /// </summary>
    private bool _isContainerHidden;
    /// <summary>
    /// True only during ShowContainer's animation; ButtonBackground_OnClick ignores taps while it
    /// is set.
    /// </summary>
    private bool _isContainerAnimatingIn;
    /// <summary>
    /// The tween currently driving the panel or the button. Each show, hide or hint replaces it,
    /// after StopCurrentTween has removed the previous one.
    /// </summary>
    private AbstractGoTweenCollection _showHideTween;
    #endregion

    #region Properties (ordered by name)
    public static bool IsVisible { get; private set; }
    #endregion

    #region Unity Methods
    protected override void Start()
    {
        base.Start();
    }
    #endregion
    #region Abstract Methods
    protected override void Initialize()
    {
        base.Initialize();

        // Read before any handler can move the panel in Z, so it holds the scene's own depth.
        _sideMenuPanelDefaultPositionZ = _sideMenuPanel.transform.localPosition.z;

        _unlocksPanel.Initialize();
        // Subscribed here so the side menu's depth and the start hint follow the unlocks panel.
        _unlocksPanel.OnShow += PanelUnlocks_OnShow;
        _unlocksPanel.OnHide += PanelUnlocks_OnHide;
    }
    #endregion


    #region Public Methods
    #endregion

    #region Private Methods
    /// <summary>
    /// Slides the panel from UIRoot.activeHeight down to 0 and turns the button from 0 to 180
    /// degrees. Both tweens are inserted at time 0, so they run together. On completion,
    /// ShowContainerImmediate snaps everything to the final shown state.
    /// </summary>
    private void ShowContainer()
    {
        // _isContainerHidden stays true until the completion handler clears it, and
        // _isContainerAnimatingIn makes background taps wait for that.
        _isContainerHidden = true;
        _isContainerAnimatingIn = true;

        StopCurrentTween();

        _startHint.StopFlashing(true);

        // disable open/close button until get back visible
        _buttonOpenClose.collider.enabled = false;

        _showHideTween = new GoTweenFlow();

        // Writing the backing field rather than the property gives the tween its start value, read
        // back through the getter, without moving the panel yet.
        _sideMenuPanelPositionY = UIRoot.activeHeight;
        ((GoTweenFlow)_showHideTween).insert(0,
            Go.to(this,
                this._panelCloseTween.duration,
                new GoTweenConfig()
                    .floatProp("SideMenuPanelPositionY", 0f)
                    .setEaseType(this._panelCloseTween.easeType)
                )
            );

        // Start value for the rotation tween, set the same way as the panel's Y above.
        _openCloseButtonRotation = 0f;
        ((GoTweenFlow)_showHideTween).insert(0,
            Go.to(this,
                this._buttonOpenCloseAppearBottomTween.duration,
                new GoTweenConfig()
                    .floatProp("OpenCloseButtonRotation", 180f)
                    .setEaseType(this._buttonOpenCloseAppearBottomTween.easeType)
                )
            );
        _showHideTween.setOnCompleteHandler(tween =>
            {
                ShowContainerImmediate();
            });

        _showHideTween.play();
    }

    /// <summary>
    /// Snaps to the shown state. Besides ending ShowContainer, OnAfterShow calls it when
    /// _startHidden is false. It also resets this page's own local position to zero.
    /// </summary>
    private void ShowContainerImmediate()
    {
        _isContainerHidden = false;
        _isContainerAnimatingIn = false;

        base.transform.localPosition = Vector3.zero;
        _openCloseButtonRotation = 180f;
        _buttonOpenClose.transform.localEulerAngles = new Vector3(180f, 0, 0);
        _buttonOpenClose.collider.enabled = true;
        _startHint.StopFlashing(true);
    }

    /// <summary>
    /// Animated by name through floatProp("SideMenuPanelPositionY"), so renaming it stops the
    /// tweens from finding it. Z is 0 while the unlocks panel shows, otherwise the saved default.
    /// </summary>
    public float SideMenuPanelPositionY
    {
        get { return _sideMenuPanelPositionY; }
        set
        {
            _sideMenuPanelPositionY = value;
            _sideMenuPanel.transform.localPosition = new Vector3(0, _sideMenuPanelPositionY, _unlocksPanel.IsShowing ? 0 : _sideMenuPanelDefaultPositionZ);
        }
    }

    /// <summary>
    /// Slides the panel up by UIRoot.activeHeight and turns the button back to 0. On completion,
    /// HideContainerImmediate takes over and starts the hint loop.
    /// </summary>
    private void HideContainer()
    {
        _isContainerHidden = true;
        _isContainerAnimatingIn = false;

        StopCurrentTween();

        // enable open/close button for re-appearing and menu hints
        _buttonOpenClose.collider.enabled = true;

        // The hint only appears if the unlocks panel is closed and the page has focus (see
        // ShowHint).
        ShowHint(true);

        GoTweenFlow container = new GoTweenFlow();

        // The Y tween below is relative (third argument true), so starting from 0 it ends at
        // exactly UIRoot.activeHeight.
        _sideMenuPanelPositionY = 0;
        container.insert(0,
            Go.to(this,
                this._panelCloseTween.duration,
                new GoTweenConfig()
                    .floatProp("SideMenuPanelPositionY", UIRoot.activeHeight, true)
                    .setEaseType(this._panelCloseTween.easeType)
                )
            );

        _openCloseButtonRotation = 180f;
        // The button starts turning at 80% of the panel's duration. For example, with a 0.5 s
        // close it begins at 0.4 s and overlaps the end of the slide.
        container.insert(_panelCloseTween.duration * 0.8f,
            Go.to(
                this,
                this._buttonOpenCloseAppearTopTween.duration,
                new GoTweenConfig()
                    .floatProp("OpenCloseButtonRotation", 0f)
                    .setEaseType(this._buttonOpenCloseAppearTopTween.easeType)
                )
            );

        container.setOnCompleteHandler(tween =>
            {
                HideContainerImmediate();
            });
        container.autoRemoveOnComplete = true;

        _showHideTween = container;
        _showHideTween.play();
    }

    /// <summary>
    /// Snaps to the hidden state and then starts the repeating button hint. Both HideContainer's
    /// completion and OnAfterShow end up here.
    /// </summary>
    private void HideContainerImmediate()
    {
        _isContainerHidden = true;
        _isContainerAnimatingIn = false;

        _sideMenuPanel.transform.localPosition = new Vector3(0, UIRoot.activeHeight, _unlocksPanel.IsShowing ? 0 : _sideMenuPanelDefaultPositionZ);
        _openCloseButtonRotation = 0f;
        _buttonOpenClose.transform.localEulerAngles = Vector3.zero;
        _buttonOpenClose.collider.enabled = true;

        ShowHint(true);

        StartMenuHint();
    }

    /// <summary>
    /// Builds a chain: wait _buttonOpenCloseHintDelay, turn the button 0 → -45, turn it back to 0,
    /// then call itself again on completion. With the default 5 s delay, a wobble happens every 5 s
    /// plus the two tween durations.
    /// </summary>
    private void StartMenuHint()
    {
        // This check ends the loop: once the panel is shown, the next completion does nothing.
        if (!_isContainerHidden)
            return;

        StopCurrentTween();

        GoTweenChain container = new GoTweenChain();
        container.appendDelay(_buttonOpenCloseHintDelay);

        _openCloseButtonRotation = 0f;
        container.append(
            Go.to(
                this,
                this._buttonOpenCloseHintStartTween.duration,
                new GoTweenConfig()
                    .floatProp("OpenCloseButtonRotation", -45f)
                    .setEaseType(this._buttonOpenCloseHintStartTween.easeType)
                )
            );

        container.append(
            Go.to(
                this,
                this._buttonOpenCloseHintEndTween.duration,
                new GoTweenConfig()
                    .floatProp("OpenCloseButtonRotation", 0f)
                    .setEaseType(this._buttonOpenCloseHintEndTween.easeType)
                )
            );

        container.setOnCompleteHandler(tween =>StartMenuHint());
        container.autoRemoveOnComplete = true;

        _showHideTween = container;
        _showHideTween.play();
    }

    /// <summary>
    /// Animated by name through floatProp("OpenCloseButtonRotation"). Each set writes the value
    /// straight into the button's X Euler angle.
    /// </summary>
    public float OpenCloseButtonRotation
    {
        get { return _openCloseButtonRotation; }
        set
        {
            _openCloseButtonRotation = value;
            _buttonOpenClose.transform.localEulerAngles = new Vector3(_openCloseButtonRotation, 0f, 0f);
        }
    }

    /// <summary>
    /// Removes the tween from Go so it stops updating. The field is cleared so a later call has
    /// nothing left to remove.
    /// </summary>
    private void StopCurrentTween()
    {
        if (_showHideTween != null)
        {
            Go.removeTween(_showHideTween);
        }

        _showHideTween = null;
    }

    /// <summary>
    /// Resets the start guard and puts the panel back at Y 0 and default Z. It restores the hint
    /// text, which StartGame may have replaced with the loading prompt, refreshes the notifier and
    /// shows an interstitial ad.
    /// </summary>
    protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        base.OnBeforeShow(direction);

        _hasCalledStartGame = false;

        _sideMenuPanel.transform.localPosition = new Vector3(0, 0, _sideMenuPanelDefaultPositionZ);
        _startHintLabel.LocalizeText("MENU_SPLASH_HINT");

        TryShowCurrentlyAffordableItemNotifierNumbers();

        AdvertisingManager.ShowInterstitial(AdvertisingPoint.main_menu);
    }

    protected override void OnAfterShow(MenuPageStackDirection direction)
    {
        base.OnAfterShow(direction);

        // Both branches end in a snapped state, so no show or hide animation plays when the page
        // first appears.
        if (_startHidden)
            HideContainerImmediate();
        else
            ShowContainerImmediate();

        MenuPageMain.IsVisible = true;

        ShowHint(true);
    }

    /// <summary>
    /// Hides the hint and moves the side menu to Z 0, then opens MatchSetupDialog with an
    /// Action&lt;object&gt; as its context. MenuPageMainSetup calls that action when it hides.
    /// </summary>
    private void ShowMatchSetupDialog()
    {
        ShowHint(false);

        _sideMenuPanel.transform.SetLocalPosition(y: float.PositiveInfinity, z: 0f);

        Action<object> goBackCallback = result =>
        {
            float z = this._sideMenuPanelDefaultPositionZ;

            _sideMenuPanel.transform.SetLocalPosition(y: float.PositiveInfinity, z: z);

            ShowHint(true);

            // A boxed true means Play was charged, so the game starts. An ItemType opens the store
            // with that item as context. Anything else (false or null) only restores the menu.
            if (result is bool && (bool)result)
            {
                StartGame();
            }
            else if (result is ItemType)
            {
                MenuPageManager.ShowMenu("Store", true, result);
            }
        }; // end of goBackCallback

        object context = goBackCallback;

        MenuPageManager.ShowMenu("MatchSetupDialog", false, context);
    }

    /// <summary>
    /// A requested show is overridden to hidden while the unlocks panel is open or the page lacks
    /// focus. For example, ShowHint(true) with the unlocks panel showing still hides the label.
    /// </summary>
    private void ShowHint(bool show)
    {
        show = show && !_unlocksPanel.IsShowing && this.HasFocus;

        _startHintLabel.gameObject.SetActive(show);

        if (show)
        {
            _startHint.StartFlashing();
        }
        else
        {
            _startHint.StopFlashing(false);
        }
    }

    /// <summary>
    /// Shows the loading prompt at full alpha, plays the hide sound and fades the music out. It
    /// then calls GameStatus.StartGame after the next fixed update.
    /// </summary>
    private void StartGame()
    {
        if (_hasCalledStartGame)
            return;
        _hasCalledStartGame = true;

        _startHintLabel.gameObject.SetActive(true);
        _startHintLabel.text = LocalizationManager.instance.Get("PROMPT_LOADING").ToUpper();
        _startHint.Alpha = 1;

        AudioController.Play("MenuHideSplash");
        AudioController.StopMusic(_musicFadeOutTime);

        ActionUtils.CallAfterFixedUpdate(this, GameStatus.instance.StartGame);
    }

    /// <summary>
    /// Pulls the store's affordable-item count and pushes it to the notifier sprite.
    /// </summary>
    protected void TryShowCurrentlyAffordableItemNotifierNumbers()
    {
        _notifierNumber = MenuPageScrollStore.GetCurrentlyAffordableItemsNotifierNumber();

        _notifierNumberSprite.ShowNotifierNumber(_notifierNumber);
    }

    #region Base Implementations
    /// <summary>
    /// Hides the setup dialog along with this page, so it is not left open behind it.
    /// </summary>
    protected override void OnBeforeHide(MenuPageStackDirection direction)
    {
        base.OnBeforeHide(direction);

        MenuPageMainSetup matchSetupPage = MenuPageManager.GetMenuPageInstance<MenuPageMainSetup>();
        matchSetupPage.Hide(MenuPageStackDirection.Forward);
    }
    #endregion

    #region Other Events
    /// <summary>
    /// Pushes the side menu to Z 0 and hides the hint while the unlocks panel is open.
    /// </summary>
    private void PanelUnlocks_OnShow()
    {
        ShowHint(false);

        _sideMenuPanel.transform.SetLocalPosition(y: float.PositiveInfinity, z: 0);
    }

    /// <summary>
    /// Reverses PanelUnlocks_OnShow: the hint comes back and the side menu returns to its default
    /// Z.
    /// </summary>
    private void PanelUnlocks_OnHide()
    {
        ShowHint(true);

        float z = this._sideMenuPanelDefaultPositionZ;
        _sideMenuPanel.transform.SetLocalPosition(y: float.PositiveInfinity, z: z);
    }
    #endregion

    #region UI Events
    private void PanelUnlocksButtonHide_Click()
    {
        _unlocksPanel.Hide();
    }

    /// <summary>
    /// Toggles the panel. A press during a show animation takes the ShowContainer branch again,
    /// because _isContainerHidden is still true then.
    /// </summary>
    private void OpenClose_OnPress()
    {
        Log.Debug(this, "OpenClose_OnPress(_isContainerHidden: {0})", _isContainerHidden);

        if (_isContainerHidden)
        {
            ShowContainer();
        }
        else
        {
            HideContainer();
        }
    }

    /// <summary>
    /// Checks in order: close the unlocks panel; otherwise close an open side panel; otherwise
    /// ignore taps during a show animation; otherwise start a match.
    /// </summary>
    public void ButtonBackground_OnClick()
    {
        // hide unlocks panel when backgrond is tapped, if it is visible
        if (_unlocksPanel.IsShowing)
        {
            _unlocksPanel.Hide();
            return;
        }

        if (!_isContainerHidden)
        {
            HideContainer();
            return;
        }

        // if it's animating, skip the command
        if (_isContainerAnimatingIn)
            return;

        // A total GamePlayed statistic of 0 means no game has been played yet.
        if (SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total) == 0)
            StartGame(); // don't show match setup page if this is the first game played
        else
            ShowMatchSetupDialog();
    }

    private void ButtonStore_Click()
    {
        MenuPageManager.ShowMenu("Store", true, null);
    }

    /// <summary>
    /// The URL comes from settings, with a built-in fallback. The editor opens it with
    /// Application.OpenURL; other builds open it in an in-app web view.
    /// </summary>
    private void ButtonNews_Click()
    {
        string newsUrl = SettingsManager.GetString("NEWS_URL", "http://www.zensalor.example/blog/tag/zombitsu/");

        if (Application.isEditor)
        {
            Application.OpenURL(newsUrl);
        }
        else
        {
            EtceteraAndroid.showWebView(newsUrl);
        }
    }

    private void ButtonRate_Click()
    {
        SettingsManager.ShowRateGameDialog();
    }

    private void ButtonMoreGames_Click()
    {
        // In debug builds, an ad mediation test suite opens before the more-games screen.
        if (Debug.isDebugBuild)
            HeyzapAds.showMediationTestSuite();

        AdvertisingManager.ShowMoreGames();
    }

    /// <summary>
    /// While the unlocks panel is open, the first press only closes it; quitting needs a second
    /// press.
    /// </summary>
    private void ButtonExit_Click()
    {
        if (_unlocksPanel.IsShowing)
        {
            _unlocksPanel.Hide();
        }
        else
        {
            Application.Quit();
        }
    }

    private void ButtonHelp_Click()
    {
        MenuPageManager.ShowMenu("Credits", true, null);
    }

    private void ButtonResetProgress_Click()
    {
        MessageBox.Show("Are you sure you want to reset ALL game progress?", "DEV MODE", MessageBoxButtonStyle.YesNo, result =>
        {
            if (result)
                ResetGameWithoutExit();
        });
    }

	/// <summary>
	/// Wipes all settings, writes the achievements cache key back as empty and saves. Statistics,
	/// upgradable items, tutorials and missions are then refreshed or reset in turn.
	/// </summary>
	private void ResetGameWithoutExit()
	{
        SettingsManager.DeleteAll();
        SettingsManager.SetString("UNLOCKED_ACHIEVEMENTS_CACHE", string.Empty);
        SettingsManager.Save(false);
        SingletonMonoBehaviour<StatisticsManager>.instance.FlushStatisticsCache();
        UpgradableItem.RefreshAll();

        SingletonMonoBehaviour<TutorialController>.instance.ResetTutorials();

        SingletonMonoBehaviour<MissionManager>.instance.Reset();

        MessageBox.Show("All your zombies are belong to us!", "Reset Complete", MessageBoxButtonStyle.Ok, null);
	}

    private void ButtonToggleMusic_Click()
    {
        _musicToggleButton.SendMessage("OnPressUp"); //NOTE: This sends another ButtonMusic_Click event wihich causes the music to stop, so we need to explicitly check and play 
        ButtonMusic_Click();
    }

    /// <summary>
    /// Plays the current menu track only if it has a name, music is enabled and that track is not
    /// already playing, so repeated calls never restart it.
    /// </summary>
    private void ButtonMusic_Click()
    {
        string trackName = MenuPageManager.CurrentMenuMusicTrackName;

        if (!String.IsNullOrEmpty(trackName) && AudioController.IsMusicEnabled() && !AudioController.IsPlaying(trackName))
        {
            AudioController.PlayMusic(trackName);
        }
    }

    private void ButtonLeaderboard_Click()
    {
        MenuPageScrollLeaderboard.TryShowLeaderboard(ScoreType.Points);
    }

    /// <summary>
    /// Resets every tutorial before starting, so the match begins with the tutorials again.
    /// </summary>
    private void ButtonTutorial_OnClick()
    {
        SingletonMonoBehaviour<TutorialController>.instance.ResetTutorials();
        StartGame();
    }
    #endregion

    #region Master Debug Events
    private void ButtonTestRewardItems_Click()
    {
        MessageBox.Show("Are you sure you want to test some reward items?", "DEV MODE", MessageBoxButtonStyle.YesNo, result =>
        {
            if (result)
                TestRewardItems();
        });
    }

    /// <summary>
    /// Runs a fixed list of reward keys through TestRewardItem, including an empty key.
    /// </summary>
    private void TestRewardItems()
    {
        TestRewardItem("Coins200");
        TestRewardItem("Coins2k");
        TestRewardItem("Coins");
        TestRewardItem("Coins2k5");
        TestRewardItem("PowerupFireball");
        TestRewardItem("PowerupFireball2");
        TestRewardItem("PowerupFireball5k");
        TestRewardItem("PowerupFireball2k5");
        TestRewardItem("Blah");
        TestRewardItem("");
        TestRewardItem("Coinsk");
    }

    /// <summary>
    /// Logs at error level throughout. A valid item is consumed, which applies it to the player,
    /// and its parsed fields are then logged.
    /// </summary>
    private void TestRewardItem(string rewardItemKey)
    {
        Log.Error(this, "Started testing RewardItem:({0});", rewardItemKey);

        RewardItem item = new RewardItem(rewardItemKey);
        if (item == null)
        {
            Log.Error(this, "RewardItem is null:({0});", rewardItemKey);
            return;
        }

        if (item.IsValid)
        {
            Log.Error(this, "RewardItem is valid:({0}); YAY", rewardItemKey);

            item.Consume();
            Log.Error(this, "Finished consuming reward item. Key:({0}); Name:({1}); CurrencyType:({2}); Quantity:({3}); ItemType:({4}); ItemLevel:({5});",
                rewardItemKey, item.Name, item.CurrencyType, item.Quantity, item.ItemType, item.ItemLevel);
        }
        else
        {
            Log.Error(this, "RewardItem is invalid:({0});", rewardItemKey);
        }

        Log.Error(this, "Finished testing RewardItem:({0});", rewardItemKey);
    }

    #endregion
    #endregion
}
