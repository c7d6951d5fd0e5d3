/*
 * Runs the game-over screen. A GameOverResults value holds the run's points, kills, coins, gems
 * and revives, logs a "GameOver" analytics event as soon as it is built, and can credit currency
 * once. The static SetGameOverResults stores that value on the page instance. When the page is
 * shown, it lays out the total labels and plays one GoKit tween chain: each total counts up
 * through an int property whose setter rewrites its label, each label moves to its end position,
 * and the buttons scale in last. Per-label start and end scales and positions live in a dictionary
 * filled by Initialize and OnBeforeShow. The HasPlayerBeenRewarded flag links every stage: once it
 * is set, the page shows final values without animation, and hiding the page before it is set
 * credits the currency directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuPageScrollGameOver : MenuPageScroll
{
    /// <summary>
    /// The four slots each label can have in _animationProperties. A slot that was never set reads
    /// back as Vector3.zero.
    /// </summary>
    private enum AnimationPropertyType
    {
        ScaleStart,
        ScaleEnd,
        PositionStart,
        PositionEnd
    }

    /// <summary>
    /// A value type, so any copy (such as the one GetGameOverResults returns) carries its own
    /// HasPlayerBeenRewarded flag. Setting the flag on a copy does not change the page's stored
    /// _gameOverResults.
    /// </summary>
    public struct GameOverResults
    {
        public CurrentScore CurrentScorePoints { get; private set; }
        public CurrentScore CurrentScoreKills { get; private set; }
        public int CoinsTotal { get; private set; }
        public int CoinsCollected { get; private set; }
        public int CoinsAwarded { get; private set; }
        public int GemsCollected { get; private set; }
        public bool HasPlayerBeenRewarded { get; set; }
        public int RevivesUsed { get; private set; }
        public Dictionary<string, object> PlayerDeathAnalyticsData { get; private set; }

        /// <summary>
        /// Chains to this() so every auto-property backing field is assigned before the body runs.
        /// Building a value also logs the analytics event, so each construction sends one
        /// "GameOver" event.
        /// </summary>
        public GameOverResults(CurrentScore currentScorePoints, CurrentScore currentScoreKills, int coinsCollected, int coinsAwarded, int gemsCollected, int revivesUsed, Dictionary<string, object> playerDeathAnalyticsData)
            : this()
        {
            CurrentScorePoints = currentScorePoints;
            CurrentScoreKills = currentScoreKills;
            CoinsCollected = coinsCollected;
            CoinsAwarded = coinsAwarded;
            // The coin doubler is read once, here, and the result is fixed for this value. For
            // example, 40 collected plus 10 awarded gives 90 with the doubler and 50 without.
            // Awarded coins are never doubled.
            CoinsTotal = coinsAwarded + (SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler) ? coinsCollected * 2 : coinsCollected);
            GemsCollected = gemsCollected;
            RevivesUsed = revivesUsed;
            PlayerDeathAnalyticsData = playerDeathAnalyticsData;
            HasPlayerBeenRewarded = false;

            // Runs last because it reads the properties assigned above.
            LogGameOver(this);
        }

        /// <summary>
        /// Credits CoinsTotal coins and GemsCollected gems, then returns true. The flag stops a
        /// second credit and makes later calls return false. When called on a copy, only that copy
        /// is marked.
        /// </summary>
        public bool RewardPlayerSilent()
        {
            if (HasPlayerBeenRewarded) return false;

            SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance(CurrencyType.Coins, CoinsTotal, CurrencyBalanceChangeReason.CurrencyEarned);
            SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance(CurrencyType.Gems, GemsCollected, CurrencyBalanceChangeReason.CurrencyEarned);

            HasPlayerBeenRewarded = true;
            return true;
        }

        /// <summary>
        /// Builds the event payload. When death data is passed in, the keys are added into the
        /// caller's own dictionary. Dictionary.Add throws if any of these keys is already present,
        /// so that dictionary must not already hold them.
        /// </summary>
        private void LogGameOver(MenuPageScrollGameOver.GameOverResults gameOverResults)
        {
            int missionTasksComplete = SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.Tasks.Where(item => item.IsComplete).Count();
            bool isUsingCoinDoubler = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler);
            int coinDoublerMultiplier = isUsingCoinDoubler ? 2 : 1;

            // A null death dictionary means the run did not end in a death, so a fresh dictionary
            // is used and tagged with the "MissionComplete" reason.
            var gameOverAnalyticsData = gameOverResults.PlayerDeathAnalyticsData == null ? new Dictionary<string, object>() : gameOverResults.PlayerDeathAnalyticsData;

            if (gameOverResults.PlayerDeathAnalyticsData == null)
            {
                gameOverAnalyticsData.Add("Reason", "MissionComplete");
            }

            gameOverAnalyticsData.Add("CurrentPlayTime", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PlayTime, StatisticStoreType.Current));
            gameOverAnalyticsData.Add("CurrentPoints", gameOverResults.CurrentScorePoints.Value);
            gameOverAnalyticsData.Add("HighestPoints", gameOverResults.CurrentScorePoints.HighScore);
            gameOverAnalyticsData.Add("CurrentKills", gameOverResults.CurrentScoreKills.Value);
            gameOverAnalyticsData.Add("HighestKills", gameOverResults.CurrentScoreKills.HighScore);
            gameOverAnalyticsData.Add("CurrencyCoinsRewarded", gameOverResults.CoinsAwarded);
            // Reports collected coins after the doubler, matching the amount in CoinsTotal minus
            // the awarded coins.
            gameOverAnalyticsData.Add("CurrencyCoinsCollected", gameOverResults.CoinsCollected * coinDoublerMultiplier);
            gameOverAnalyticsData.Add("CurrencyGemsCollected", gameOverResults.GemsCollected);
            gameOverAnalyticsData.Add("UsingCoinDoubler", isUsingCoinDoubler);
            gameOverAnalyticsData.Add("Mission", SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.Id);
            gameOverAnalyticsData.Add("MissionTasksComplete", missionTasksComplete);
            // Reads the RevivesUsed property of the value running this method, not of the
            // parameter. The constructor passes itself, so both hold the same number.
            gameOverAnalyticsData.Add("RevivesUsed", RevivesUsed);
            gameOverAnalyticsData.Add("GameMode", MatchSetup.GameMode.ToString());

            AnalyticsManager.LogEvent("GameOver", gameOverAnalyticsData);
        }

        public override string ToString()
        {
            return string.Format("[GameOverResults: CurrentScorePoints={0}, CurrentScoreKills={1}, CoinsCollected={2}, CoinsAwarded={3}, GemsCollected={4}, HasPlayerBeenRewarded={5}, RevivesUsed={6}, PlayerDeathAnalyticsData={7}]", CurrentScorePoints, CurrentScoreKills, CoinsCollected, CoinsAwarded, GemsCollected, HasPlayerBeenRewarded, RevivesUsed, PlayerDeathAnalyticsData);
        }
    }

    #region Inspectable Properties
    public UILabel _labelPointsTotal;
    public UILabel _labelNewHighscore;
    public UILabel _labelNewHighscoreExplosion;
    public UILabel _labelKillsTotal;
    public UILabel _labelCoinsTotal;
    public UILabel _labelGemsTotal;
    public GameObject _containerButtons;
    public HintArrow _hintArrowPrefab;
    public MenuPageButtonColored _buttonHome;
    public MenuPageButtonColored _buttonStore;
    public MenuPageButtonColored _buttonPlay;
    public MenuPageButtonEx _buttonHomeHardware;
    public MenuPageButtonEx _buttonStoreHardware;
    public MenuPageButtonEx _buttonPlayHardware;
    public ButtonGameOverMonetize _buttonMonetize;
    public ButtonGameOverMissionNextReward _buttonMissionNextReward;
    public ButtonGameOverRecommendedItem _buttonRecommendedItem;
    public UISprite _notifierNumber;

    /// <summary>
    /// Not read by any code in this class.
    /// </summary>
    public int _debugScorePoints = 37123;
    /// <summary>
    /// Where the points label rests after its count finishes. Initialize stores it as the label's
    /// PositionEnd.
    /// </summary>
    public Vector3 _positionLabelPointsTotalEnd;
    /// <summary>
    /// Centre of the bottom row. Gems sit here, with kills to its left and coins to its right.
    /// </summary>
    public Vector3 _positionLabelGemsTotalEnd;
    /// <summary>
    /// Local offset for the hint arrow, applied under the store button's parent.
    /// </summary>
    public Vector3 _hintArrowPosition = new Vector3(14, 6, 0);
    #endregion

    /// <summary>
    /// Non-null only while the store hint is showing. TryHideStoreHint uses it to tell whether
    /// there is anything to undo.
    /// </summary>
    private HintArrow _hintArrowInstance;

    /// <summary>
    /// Localized format strings that the total setters pass to string.Format. Points, kills and
    /// gems are loaded in Initialize. Coins is built in OnBeforeShow so it can carry the doubler
    /// suffix.
    /// </summary>
    private string _labelPointsTotalFormat;
    private string _labelKillsTotalFormat;
    private string _labelCoinsTotalFormat;
    private string _labelGemsTotalFormat;

    /// <summary>
    /// Keyed by the label's GameObject name plus the slot name, so two labels with the same name
    /// would share entries.
    /// </summary>
    private Dictionary<string, Vector3> _animationProperties = new Dictionary<string, Vector3>();

    // Store these as a backing field reference for Animation Handlers
    private int _pointsTotal;
    private int _killsTotal;
    private int _coinsTotal;
    private int _gemsTotal;
    /// <summary>
    /// Holds the running reward chain, or null. CanExitYet treats null as "finished"; OnBeforeHide
    /// kills whatever is still held here.
    /// </summary>
    private AbstractGoTween _rewardTween;
    private GameOverResults _gameOverResults;
    /// <summary>
    /// Set when the first exit press speeds up the chain, so later presses do not touch timeScale
    /// again. Reset on each show.
    /// </summary>
    private bool _isFastForwardingResults;
    /// <summary>
    /// Extra width added to each side of the gems label when spacing the kills and coins labels
    /// around it.
    /// </summary>
    public float _paddingSubTotals = 20f;
    /// <summary>
    /// Offset of the new-highscore badge from the top-right corner of the points label.
    /// </summary>
    public Vector2 _paddingNewHighscore = new Vector2(12f, -20f);

    #region Setter/Getter
    /// <summary>
    /// Public int properties so GoKit can tween them by name. Each setter rewrites its label, which
    /// makes the counting visible. The matching format string must be loaded before the first set.
    /// </summary>
    public int PointsTotal
    {
        get { return _pointsTotal; }
        set { _pointsTotal = value; _labelPointsTotal.text = string.Format(_labelPointsTotalFormat, _pointsTotal); }
    }

    public int KillsTotal
    {
        get { return _killsTotal; }
        set { _killsTotal = value; _labelKillsTotal.text = string.Format(_labelKillsTotalFormat, _killsTotal); }
    }

    public int CoinsTotal
    {
        get { return _coinsTotal; }
        set { _coinsTotal = value; _labelCoinsTotal.text = string.Format(_labelCoinsTotalFormat, _coinsTotal); }
    }

    public int GemsTotal
    {
        get { return _gemsTotal; }
        set { _gemsTotal = value; _labelGemsTotal.text = string.Format(_labelGemsTotalFormat, _gemsTotal); }
    }
    #endregion

    /// <summary>
    /// Tweens the named int property of this page from its current value to endValue with an
    /// exponential ease-out. The name must match one of the total properties exactly.
    /// </summary>
    private AbstractGoTween GetIntPropToTween(float duration, string propertyName, int endValue)
    {
        var chainItemConfig = new GoTweenConfig();
        chainItemConfig.intProp(propertyName, endValue);
        chainItemConfig.setEaseType(GoEaseType.ExpoOut);

        var chainItem = new GoTween(this, duration, chainItemConfig);
        return chainItem;
    }

    /// <summary>
    /// Builds a flow that pops the "new highscore" explosion label in with a sound, then at 0.9 s
    /// plus the delay buffer shrinks it to zero while moving it to the badge spot. When that move
    /// finishes, the resting badge appears.
    /// </summary>
    private AbstractGoTween GetNewHighscoreTween(float animationDelayBuffer)
    {
        var tweenFlow = new GoTweenFlow();
        tweenFlow.autoRemoveOnComplete = true;

        tweenFlow.insert(0, _labelNewHighscoreExplosion.transform.LocalScaleTo(0.3f, GetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.ScaleEnd), false, false, GoEaseType.BackOut).PlaySoundOnStart("MenuNotificationPowerupActivated"));

        // Briefly sets the final points value only to measure the label's final size, then puts it
        // back to 0 so the count still starts from zero.
        PointsTotal = _gameOverResults.CurrentScorePoints.Value.ClampToInt();
        var sizeNewHighscore = _labelPointsTotal.CalculateScaledRelativeSize();
        PointsTotal = 0;

        // Anchored to the points label's end position plus half its final size. For example, with
        // padding (12, -20) and a size of (100, 40), the offset is (62, 0).
        var newHighscorePosition = GetAnimationProperty(_labelPointsTotal, AnimationPropertyType.PositionEnd) + new Vector3(_paddingNewHighscore.x + (sizeNewHighscore.x / 2), _paddingNewHighscore.y + (sizeNewHighscore.y / 2), 0);

        tweenFlow.insert(0.9f + animationDelayBuffer, _labelNewHighscoreExplosion.transform.LocalScaleTo(0.3f, Vector3.zero, false, false, GoEaseType.ExpoOut));
        tweenFlow.insert(0.9f + animationDelayBuffer, _labelNewHighscoreExplosion.transform.LocalPositionTo(0.3f, newHighscorePosition, false, false, GoEaseType.ExpoOut).SetOnCompleteHandler(a => ShowNewPointsHighscore(false)));

        return tweenFlow;
    }

    /// <summary>
    /// Places the badge at the points label's current position, not at its stored end, then shows
    /// it. When immediate is true it snaps to full scale; otherwise it scales up with a blood burst
    /// as it starts.
    /// </summary>
    private void ShowNewPointsHighscore(bool immediate)
    {
        _labelNewHighscore.transform.localScale = Vector3.zero;
        var sizeNewHighscore = _labelPointsTotal.CalculateScaledRelativeSize();

        var newHighscorePosition = _labelPointsTotal.transform.localPosition + new Vector3(_paddingNewHighscore.x + (sizeNewHighscore.x / 2), _paddingNewHighscore.y + (sizeNewHighscore.y / 2), 0);
        _labelNewHighscore.transform.localPosition = newHighscorePosition;

        if (immediate)
        {
            _labelNewHighscore.transform.localScale = GetAnimationProperty(_labelNewHighscore, AnimationPropertyType.ScaleEnd);
        }
        else
        {
            _labelNewHighscore.transform.LocalScaleTo(0.3f, GetAnimationProperty(_labelNewHighscore, AnimationPropertyType.ScaleEnd), false, true, GoEaseType.BackOut).setOnStartHandler(_ => ShowBloodParticleEffect(_labelNewHighscore));
        }
    }

    /// <summary>
    /// Appends one label's sequence to the chain: an optional scale punch, then a count-up with an
    /// optional pause after it, then a move to the end position. The label is reset to its start
    /// scale and position right away, when this method is called, not when its part of the chain
    /// begins.
    /// </summary>
    private void AppendAnimateTotal(GoTweenChain tweenChain, string name, int value, UILabel target, float countDuration, float moveDelay, float punchDuration, Action<AbstractGoTween> onStartHandler = null, Action onCompleteHandler = null)
    {
        Vector3 startScale = GetAnimationProperty(target, AnimationPropertyType.ScaleStart);
        Vector3 endScale = GetAnimationProperty(target, AnimationPropertyType.ScaleEnd);

        target.transform.localScale = startScale;
        target.transform.localPosition = GetAnimationProperty(target, AnimationPropertyType.PositionStart);

        // Skipped for the points label, whose start and end scales are equal. Kills, coins and
        // gems have no stored ScaleStart, so they start at zero scale and punch in.
        if (startScale != endScale)
        {
            tweenChain.append(target.transform.LocalScaleTo(punchDuration, GetAnimationProperty(target, AnimationPropertyType.ScaleEnd), false, false, GoEaseType.BackOut));
        }

        // With a zero total there is no count tween, so onStartHandler never runs and moveDelay is
        // not added. Only the move step remains.
        if (value > 0)
        {
            // Small totals count faster. With countDuration 0.5, a value of 25 takes 0.25 s, and
            // any value of 50 or more takes the full 0.5 s.
            var duration = Mathf.Min(countDuration, (value / 50f) * countDuration);
            var tween = GetIntPropToTween(duration, name, value);
            tweenChain.append(tween);

            if (onStartHandler != null)
            {
                tween.setOnStartHandler(onStartHandler);
            }

            if (moveDelay > 0)
            {
                tweenChain.appendDelay(moveDelay);
            }
        }

        AbstractGoTween punchTween = target.transform.LocalPositionTo(punchDuration, GetAnimationProperty(target, AnimationPropertyType.PositionEnd), false, false, GoEaseType.ExpoOut);

        if (onCompleteHandler != null)
        {
            punchTween.setOnCompleteHandler(a => onCompleteHandler());
        }

        tweenChain.append(punchTween);
    }

    #region Static
    /// <summary>
    /// The static accessors go through this reference. When it has no instance, they return a
    /// default value or do nothing.
    /// </summary>
    private static InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageScrollGameOver> _instanceReference = new InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageScrollGameOver>();
    #endregion

    #region Static Methods
    /// <summary>
    /// Returns a copy of the stored results. When no instance exists, it returns the all-default
    /// value, whose HasPlayerBeenRewarded is false.
    /// </summary>
    public static GameOverResults GetGameOverResults()
    {
        if (_instanceReference.HasInstance == false) return default(GameOverResults);
        var gameOverResults = _instanceReference.Instance._gameOverResults;

        return gameOverResults;
    }

    /// <summary>
    /// When no instance exists, the results are dropped, and no analytics event is logged because
    /// no value is built.
    /// </summary>
    public static void SetGameOverResults(CurrentScore currentScorePoints, CurrentScore currentScoreKills, int coinsCollected, int coinsAwarded, int gemsCollected, int revivesUsed, Dictionary<string, object> playerDeathAnalyticsData)
    {
        if (_instanceReference.HasInstance == false) return;

        _instanceReference.Instance._gameOverResults = new GameOverResults(currentScorePoints, currentScoreKills, coinsCollected, coinsAwarded, gemsCollected, revivesUsed, playerDeathAnalyticsData);
    }
    #endregion

    #region Mono and Animation
    /// <summary>
    /// Captures the inspector layout as animation endpoints before any animation moves the labels,
    /// so it must run before the first show.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        _labelPointsTotalFormat = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_POINTS_TOTAL");
        _labelKillsTotalFormat = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_KILLS_TOTAL");
        _labelGemsTotalFormat = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_GEMS_TOTAL");

        _labelNewHighscore.LocalizeText(_labelNewHighscore.text);
        _labelNewHighscoreExplosion.LocalizeText(_labelNewHighscoreExplosion.text);

        SetAnimationProperty(_labelPointsTotal, AnimationPropertyType.ScaleStart, _labelPointsTotal.transform.localScale);
        SetAnimationProperty(_labelPointsTotal, AnimationPropertyType.ScaleEnd, _labelPointsTotal.transform.localScale);
        SetAnimationProperty(_labelPointsTotal, AnimationPropertyType.PositionStart, _labelPointsTotal.transform.localPosition);
        SetAnimationProperty(_labelPointsTotal, AnimationPropertyType.PositionEnd, _positionLabelPointsTotalEnd);

        SetAnimationProperty(_labelNewHighscore, AnimationPropertyType.ScaleEnd, _labelNewHighscore.transform.localScale);

        // Kills, coins and gems all start at the points label's position. They appear to come out
        // of it and fan out to the bottom row.
        SetAnimationProperty(_labelKillsTotal, AnimationPropertyType.PositionStart, _labelPointsTotal.transform.localPosition);
        SetAnimationProperty(_labelCoinsTotal, AnimationPropertyType.PositionStart, _labelPointsTotal.transform.localPosition);
        SetAnimationProperty(_labelGemsTotal, AnimationPropertyType.PositionStart, _labelPointsTotal.transform.localPosition);

        SetAnimationProperty(_labelKillsTotal, AnimationPropertyType.ScaleEnd, _labelKillsTotal.transform.localScale);
        SetAnimationProperty(_labelCoinsTotal, AnimationPropertyType.ScaleEnd, _labelCoinsTotal.transform.localScale);
        SetAnimationProperty(_labelGemsTotal, AnimationPropertyType.ScaleEnd, _labelGemsTotal.transform.localScale);

        SetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.ScaleStart, Vector3.zero);
        SetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.ScaleEnd, _labelNewHighscoreExplosion.transform.localScale);
        SetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.PositionStart, _labelNewHighscoreExplosion.transform.localPosition);
    }

    /// <summary>
    /// Prepares the layout before the page is visible, in this order: set final totals, measure
    /// them, store end positions, then reset to the start or final state depending on the reward
    /// flag.
    /// </summary>
    protected override void OnBeforeShow(MenuPageStackDirection direction)
    {
        base.OnBeforeShow(direction);

        AdvertisingManager.ShowInterstitial(AdvertisingPoint.level_complete);
        _isFastForwardingResults = false;

        // Rebuilt only before rewarding so the coins label shows the doubler suffix. The label
        // itself counts collected coins without doubling.
        if (!_gameOverResults.HasPlayerBeenRewarded)
        {
            var isCoinDoublerPurchased = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler);
            _labelCoinsTotalFormat = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_GAME_OVER_COINS_TOTAL") + (isCoinDoublerPurchased ? " x 2" : string.Empty);
        }

        SetDefaultScale(_labelKillsTotal);
        SetDefaultScale(_labelGemsTotal);
        SetDefaultScale(_labelCoinsTotal);

        _labelNewHighscore.transform.localScale = Vector3.zero;

        // Sets the final values first so the widths measured below match what the labels will show
        // at the end of the count.
        KillsTotal = _gameOverResults.CurrentScoreKills.Value.ClampToInt();
        GemsTotal = _gameOverResults.GemsCollected;
        CoinsTotal = _gameOverResults.CoinsCollected;

        // Fix tween width to content width
        var labelKillsTotalWidth = _labelKillsTotal.CalculateScaledRelativeSize().x;
        var labelGemsTotalWidth = _labelGemsTotal.CalculateScaledRelativeSize().x + (_paddingSubTotals * 2);
        var labelCoinsTotalWidth = _labelCoinsTotal.CalculateScaledRelativeSize().x;

        // Spaces the row around the gems end position. For example, with kills width 80, gems
        // width 60 plus 40 padding, and coins width 90, kills end 90 to the left and coins end 95
        // to the right.
        SetAnimationProperty(_labelKillsTotal, AnimationPropertyType.PositionEnd, _positionLabelGemsTotalEnd + new Vector3(-1 * ((labelKillsTotalWidth + labelGemsTotalWidth) / 2), 0, 0));
        SetAnimationProperty(_labelGemsTotal, AnimationPropertyType.PositionEnd, _positionLabelGemsTotalEnd);
        SetAnimationProperty(_labelCoinsTotal, AnimationPropertyType.PositionEnd, _positionLabelGemsTotalEnd + new Vector3((labelCoinsTotalWidth + labelGemsTotalWidth) / 2, 0, 0));

        // Either zeroes the totals for the coming count or leaves them at their final values when
        // the reward has already happened.
        PresetTotals(_gameOverResults.HasPlayerBeenRewarded);

        var showStoreHint = TryShowStoreHint();

        // While the store hint is up, the badge shows 0 instead of the affordable-items count.
        _notifierNumber.ShowNotifierNumber(showStoreHint ? 0 : MenuPageScrollStore.GetCurrentlyAffordableItemsNotifierNumber());

        _labelNewHighscoreExplosion.transform.localScale = GetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.ScaleStart);
        _labelNewHighscoreExplosion.transform.localPosition = GetAnimationProperty(_labelNewHighscoreExplosion, AnimationPropertyType.PositionStart);

        _buttonMonetize.Refresh(isMenuRefresh: true, animate: false);
        _buttonMissionNextReward.Refresh(false);
        _buttonRecommendedItem.Refresh(false);
        PrePositionWidgets(_gameOverResults.HasPlayerBeenRewarded);
    }

    /// <summary>
    /// Builds the reward chain: points, an optional highscore flow, kills, gems, coins, and finally
    /// the buttons. A short delay separates each step. Returns at once if the reward is already
    /// done, since OnBeforeShow placed everything in its end state.
    /// </summary>
    protected override void OnAfterShow(MenuPageStackDirection direction)
    {
        base.OnAfterShow(direction);

        if (_gameOverResults.HasPlayerBeenRewarded) return;

        var rewardTween = new GoTweenChain();
        rewardTween.autoRemoveOnComplete = true;

        var delayBetweenComponents = 1;
        var timeToGetFromStartToEnd = 0.5f;
        var totalPunchDuration = 0.3f;
        var timeBetweenComponents = 0.3f;
        bool showingNewHighscore = false;

        showingNewHighscore = true;

        PointsTotal = 0;

        // The points count gets up to 1 s and a 0.3 s pause afterwards. For example, 30 points
        // count in 0.6 s.
        AppendAnimateTotal(rewardTween, "PointsTotal", _gameOverResults.CurrentScorePoints.Value.ClampToInt(), _labelPointsTotal, delayBetweenComponents, timeBetweenComponents, totalPunchDuration);

        if (_gameOverResults.CurrentScorePoints.IsHighScore)
        {
            rewardTween.append(GetNewHighscoreTween(timeBetweenComponents));
        }

        rewardTween.appendDelay(timeBetweenComponents);
        // Kills and coins count up as labels. The handlers attached to these steps start balance
        // tweens: the kills step uses CoinsAwarded coins, the gems step the collected gems, and
        // the coins step the collected coins doubled when the doubler is owned.
        AppendAnimateTotal(rewardTween, "KillsTotal", _gameOverResults.CurrentScoreKills.Value.ClampToInt(), _labelKillsTotal, timeToGetFromStartToEnd, 0, totalPunchDuration, MenuPageCurrencyBalance.GetUpdateCurrencyBalanceTweenHandler(CurrencyType.Coins, _gameOverResults.CoinsAwarded, timeToGetFromStartToEnd));

        rewardTween.appendDelay(timeBetweenComponents);
        AppendAnimateTotal(rewardTween, "GemsTotal", _gameOverResults.GemsCollected, _labelGemsTotal, timeToGetFromStartToEnd, 0, totalPunchDuration, MenuPageCurrencyBalance.GetUpdateCurrencyBalanceTweenHandler(CurrencyType.Gems, _gameOverResults.GemsCollected, timeToGetFromStartToEnd));

        rewardTween.appendDelay(timeBetweenComponents);
        var isCoinDoublerPurchased = SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler);
        int coinsDoublerMultiple = isCoinDoublerPurchased ? _gameOverResults.CoinsCollected * 2 : _gameOverResults.CoinsCollected;
        AppendAnimateTotal(rewardTween, "CoinsTotal", _gameOverResults.CoinsCollected, _labelCoinsTotal, timeToGetFromStartToEnd, 0, totalPunchDuration, MenuPageCurrencyBalance.GetUpdateCurrencyBalanceTweenHandler(CurrencyType.Coins, coinsDoublerMultiple, timeToGetFromStartToEnd));

        rewardTween.appendDelay(timeBetweenComponents);
        rewardTween.append(_containerButtons.transform.LocalScaleTo(0.3f, Vector3.one, false, false, GoEaseType.BackOut));

        // When the chain ends normally, the reward flag is set and the reference is cleared, so
        // CanExitYet lets the player leave and OnBeforeHide credits nothing.
        rewardTween.setOnCompleteHandler(tween =>
        {
            _gameOverResults.HasPlayerBeenRewarded = true;
            _rewardTween = null;
        });

        // With nothing to credit, the flag is set at once. Leaving mid-animation then skips the
        // balance change in OnBeforeHide.
        if (_gameOverResults.CoinsAwarded == 0 && _gameOverResults.CoinsCollected == 0 && _gameOverResults.GemsCollected == 0)
        {
            _gameOverResults.HasPlayerBeenRewarded = true;
        }

        // showingNewHighscore is set to true above, so the chain is played and kept in
        // _rewardTween for CanExitYet and OnBeforeHide.
        if (showingNewHighscore)
        {
            rewardTween.play();
            _rewardTween = rewardTween;
        }
        else
        {
            _rewardTween = null;
        }
    }

    /// <summary>
    /// Saves settings, stops any running chain so its handlers do not fire after the page is gone,
    /// then credits any reward the chain did not finish.
    /// </summary>
    protected override void OnBeforeHide(MenuPageStackDirection direction)
    {
        base.OnBeforeHide(direction);

        SettingsManager.Save(true);

        if (_rewardTween != null)
        {
            Go.removeTween(_rewardTween);
            _rewardTween.destroy();
        }
        _rewardTween = null;

        if (!_gameOverResults.HasPlayerBeenRewarded)
        {
            // Same amount as GameOverResults.CoinsTotal, but the doubler is checked again here.
            // For example, 40 collected and 10 awarded give 90 with the doubler. Coins are
            // credited even when the amount is zero; gems only when above zero.
            int coinsCollectedMultipleApplied = _gameOverResults.CoinsCollected + _gameOverResults.CoinsAwarded;

            if (SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler))
            {
                coinsCollectedMultipleApplied = (_gameOverResults.CoinsCollected * 2) + _gameOverResults.CoinsAwarded;
            }

            if (_gameOverResults.GemsCollected > 0)
            {
                SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance(CurrencyType.Gems, _gameOverResults.GemsCollected, CurrencyBalanceChangeReason.CurrencyEarned);
            }
            SingletonMonoBehaviour<PurchaseManager>.instance.IncrementCurrencyBalance(CurrencyType.Coins, coinsCollectedMultipleApplied, CurrencyBalanceChangeReason.CurrencyEarned);

            MenuPageCurrencyBalance.Refresh();

            _gameOverResults.HasPlayerBeenRewarded = true;
        }
    }

    /// <summary>
    /// Removes the store hint and restores the Home and Play buttons after the page is fully
    /// hidden.
    /// </summary>
    protected override void OnAfterHide(MenuPageStackDirection direction)
    {
        base.OnAfterHide(direction);

        TryHideStoreHint();
    }
    #endregion

    #region Events
    private void ShowBloodParticleEffect(Component target)
    {
        // One local unit below the target's origin, converted to world space for the particle
        // system.
        var bloodParticlePoint = target.transform.TransformPoint(new Vector3(0, -1, 0));
        ParticleEffectManager.Play("MissionTaskCompleteBlood", bloodParticlePoint, null);
    }

    /// <summary>
    /// Each exit button waits for the reward chain. The first press speeds it up instead of
    /// leaving.
    /// </summary>
    private void ButtonHome_Click()
    {
        if (CanExitYet())
        {
            SingletonMonoBehaviour<GameStatus>.instance.ExitGame();
        }
    }

    private void ButtonStore_Click()
    {
        if (CanExitYet() == false) return;

        // An open visit-store task makes the store open with that task's item type.
        if (SingletonMonoBehaviour<MissionManager>.instance.HasAnIncompleteVisitStoreTask)
        {
            MenuPageManager.ShowMenu("Store", true, SingletonMonoBehaviour<MissionManager>.instance.VisitStoreTaskItemType);
        }
        else
        {
            MenuPageManager.ShowMenu("Store", true, null);
        }
    }

    private void ButtonPlay_Click()
    {
        if (CanExitYet() == false) return;

        MenuPageManager.ShowMenu("MatchSetup", false, null);
    }
    #endregion

    #region Animation and Initial States
    /// <summary>
    /// A rewarded page shows labels at their end scale and position with the buttons visible.
    /// Otherwise the labels go to their start state and the buttons stay at zero scale until the
    /// chain's last step.
    /// </summary>
    private void PrePositionWidgets(bool hasPlayerBeenRewarded)
    {
        SetLocalPositionAndScale(hasPlayerBeenRewarded, _labelPointsTotal);
        SetLocalPositionAndScale(hasPlayerBeenRewarded, _labelKillsTotal);
        SetLocalPositionAndScale(hasPlayerBeenRewarded, _labelGemsTotal);
        SetLocalPositionAndScale(hasPlayerBeenRewarded, _labelCoinsTotal);

        _containerButtons.transform.localScale = hasPlayerBeenRewarded ? Vector3.one : Vector3.zero;
    }

    private void SetLocalPositionAndScale(bool hasPlayerBeenRewarded, Component target)
    {
        target.transform.localScale = GetAnimationProperty(target, hasPlayerBeenRewarded ? AnimationPropertyType.ScaleEnd : AnimationPropertyType.ScaleStart);
        target.transform.localPosition = GetAnimationProperty(target, hasPlayerBeenRewarded ? AnimationPropertyType.PositionEnd : AnimationPropertyType.PositionStart);
    }

    /// <summary>
    /// Final values when already rewarded, otherwise zero, ready for the count-up.
    /// </summary>
    private void PresetTotals(bool hasPlayerBeenRewarded)
    {
        CoinsTotal = hasPlayerBeenRewarded ? _gameOverResults.CoinsCollected : 0;
        GemsTotal = hasPlayerBeenRewarded ? _gameOverResults.GemsCollected : 0;
        KillsTotal = hasPlayerBeenRewarded ? _gameOverResults.CurrentScoreKills.Value.ClampToInt() : 0;
        PointsTotal = hasPlayerBeenRewarded ? _gameOverResults.CurrentScorePoints.Value.ClampToInt() : 0;
    }

    /// <summary>
    /// Returns true whenever a visit-store task is incomplete, even if the hint does not lock the
    /// other buttons.
    /// </summary>
    private bool TryShowStoreHint()
    {
        if (SingletonMonoBehaviour<MissionManager>.instance.HasAnIncompleteVisitStoreTask)
        {
            // Locks Home and Play only when the task names a real item and the player can afford
            // it, so the store is the only way out.
            var affordCurrentVisitStoreTask = !SingletonMonoBehaviour<MissionManager>.instance.VisitStoreTaskItemType.Equals(ItemType.None) && (SingletonMonoBehaviour<PurchaseManager>.instance.CanAffordItem(SingletonMonoBehaviour<MissionManager>.instance.VisitStoreTaskItemType));
            ShowStoreHint(affordCurrentVisitStoreTask);

            return true;
        }

        return false;
    }

    private void ShowStoreHint(bool disableOtherButtons)
    {
        _hintArrowInstance = _hintArrowPrefab.Show(_buttonStore.transform.parent.transform, _hintArrowPosition);

        if (disableOtherButtons)
        {
            SetButtonEnabled(_buttonHome, false);
            SetButtonEnabled(_buttonPlay, false);
            _buttonHomeHardware.enabled = false;
            _buttonPlayHardware.enabled = false;
        }
    }

    private void TryHideStoreHint()
    {
        if (_hintArrowInstance != null)
        {
            Destroy(_hintArrowInstance.gameObject);
            _hintArrowInstance = null;

            SetButtonEnabled(_buttonHome, true);
            SetButtonEnabled(_buttonPlay, true);
            _buttonHomeHardware.enabled = true;
            _buttonPlayHardware.enabled = true;
        }
    }

    /// <summary>
    /// Turns off the collider and dims the button. Only sprites with alpha above zero are changed,
    /// so hidden sprites stay hidden. Re-enabling sets those visible sprites to full alpha.
    /// </summary>
    private void SetButtonEnabled(MenuPageButtonColored button, bool enabled)
    {
        button.collider.enabled = enabled;
        var sprites = button.GetComponentsInChildren<UISprite>(true);

        foreach (var sprite in sprites)
        {
            if (sprite.alpha > 0)
            {
                sprite.alpha = enabled ? 1 : 0.5f;
            }
        }

        // The label's alpha comes from the pressed colour's alpha, halved when disabled.
        button._buttonLabel.alpha = enabled ? button._buttonLabelColorDown.a : button._buttonLabelColorDown.a / 2;
    }

    /// <summary>
    /// Returns true only once no reward chain is held. The first call during the chain runs it at
    /// 100 times speed, and the chain's completion handler then clears the reference.
    /// </summary>
    private bool CanExitYet()
    {
        if (_rewardTween == null) return true;

        if (!_isFastForwardingResults && _rewardTween != null)
        {
            _rewardTween.timeScale = 100;
            _isFastForwardingResults = true;
        }

        return false;
    }
    #endregion

    #region Notifications
    /// <summary>
    /// Returns false when the mission turns the tracker off or when there are no newly affordable
    /// items. Otherwise it offers the first new item in a yes/no box, and answering yes opens the
    /// store on that item.
    /// </summary>
    private bool CheckForAndDisplayNewlyAffordableItem()
    {
        if (SingletonMonoBehaviour<MissionManager>.instance.MissionTags.Contains(MissionTag.AffordableItemTrackerOff)) return false;
        if ((SingletonMonoBehaviour<GameStatus>.instance == null) || !SingletonMonoBehaviour<GameStatus>.instance.AffordableItemTracker.CheckForNewlyAffordableItems()) return false;

        var itemType = SingletonMonoBehaviour<GameStatus>.instance.AffordableItemTracker.NewlyAffordableItems[0];
        var itemTypeData = itemType.GetData();
        
        var title = default(string);
        var body = "MENU_GAME_OVER_NEWLY_AFFORDABLE_ITEM_MESSAGE";
        var level = 0;

        if (itemTypeData.IsUpgradable)
        {
            // For upgradable items, the title shows the next level, and the icon comes from the
            // current level. For example, purchased level 2 gives a title with 3 and the icon from
            // Levels[2]. Standard items use level 0.
            level = SingletonMonoBehaviour<PurchaseManager>.instance.GetPurchasedUpgradeLevel(itemType);
            var localizedTitle = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("MENU_GAME_OVER_NEWLY_AFFORDABLE_ITEM_TITLE_UPGRADABLE", true, itemTypeData.Levels[0].Name, level + 1);
            title = localizedTitle.text;
        }
        else
        {
            var localizedTitle = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx("MENU_GAME_OVER_NEWLY_AFFORDABLE_ITEM_TITLE_STANDARD", true, itemTypeData.Levels[0].Name);
            title = localizedTitle.text;
        }

        var icon = itemTypeData.Levels[level].Icon;
        MessageBox.Show(body, title, MessageBoxButtonStyle.YesNo, result =>
        {
            if (result)
            {
                MenuPageManager.ShowMenu("Store", true, itemType);
            }
        }, context: icon);

        return true;
    }
    #endregion
    #region Animation Properties
    /// <summary>
    /// Returns Vector3.zero for any slot that was never stored, which is how unset start scales
    /// come out as zero.
    /// </summary>
    private Vector3 GetAnimationProperty(Component target, AnimationPropertyType type)
    {
        var key = target.name.ToString() + type.ToString();
        var value = Vector3.zero;

        if (_animationProperties.TryGetValue(key, out value))
        {
            return value;
        }

        return Vector3.zero;
    }

    private void SetAnimationProperty(Component target, AnimationPropertyType type, Vector3 value)
    {
        var key = target.name.ToString() + type.ToString();
        _animationProperties[key] = value;
    }

    /// <summary>
    /// Snaps the label to its stored end scale, or to zero scale if none was stored.
    /// </summary>
    private void SetDefaultScale(Component target)
    {
        target.transform.localScale = GetAnimationProperty(target, AnimationPropertyType.ScaleEnd);
    }
    #endregion
}
