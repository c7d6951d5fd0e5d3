/*
 * Drives one game-over slot that shows either a monetizing button (page like, friend invite, coin
 * doubler purchase, rewarded video) or a hint label. Refresh asks ChooseNextMode for a mode,
 * either by rotating a settings-driven cycle or by a fixed priority. It then moves between button
 * and hint with GoTween chains that scale or fade, calling a Set...Display method at the midpoint
 * to fill in the contents. Clicks dispatch on _currentMode, which Refresh sets last. Like,
 * purchase and video-finished events trigger a non-cycling animated Refresh while the object is
 * active, so an option that is no longer available gets replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;
using UnityEngine;

public class ButtonMonetizeGameOver : MonoBehaviour {
    public Transform _buttonContainer;
    public UISprite _icon;
    public UILabel _label;
    public Transform _labelHintContainer;
    public UILabel _labelHint;
    /// <summary>
    /// Upper bound passed to ChangeSprite when swapping icons.
    /// </summary>
    public Vector2 _iconMaxSize = new Vector2(42f, 42f);
    /// <summary>
    /// Gap kept between the icon and the label by AlignIconAndLabel.
    /// </summary>
    public float _padding;
    /// <summary>
    /// Earn modes use this as the pressed colour; the coin doubler uses it as its resting
    /// background.
    /// </summary>
    public Color _buttonBorderColorSpend = Color.red;
    public Color _buttonBorderColorEarn = Color.green;
    public MenuPageButtonColored _button;

    /// <summary>
    /// Running show/hide chain, kept so StopTween can destroy it before a new transition starts;
    /// otherwise two chains would fight over the same scales.
    /// </summary>
    AbstractGoTween _tween;
    /// <summary>
    /// Starts as None, which differs from every real mode, so the first Refresh always runs a
    /// transition.
    /// </summary>
    Mode _currentMode;
    Queue<Mode> _modeCycleQueue;
    /// <summary>
    /// Comma-separated Mode names; repeating WatchVideo puts a video offer in every other slot of
    /// the rotation.
    /// </summary>
    string CYCLE_DEFAULT = "FacebookLike,WatchVideo,InviteFriends,WatchVideo,CoinDoubler,WatchVideo,Hint";

    enum Mode {
        None,
        CoinDoubler,
        WatchVideo,
        Hint,
        InviteFriends,
        FacebookLike
    }
        
    void Awake() {
        // These handlers only refresh while the object is active in the hierarchy, and each
        // refresh uses the non-cycling priority.
        PurchaseManager.OnTryPurchase += PurchaseManager_OnTryPurchase;
        AdvertisingManager.OnVideoFinished += AdvertisingManager_OnVideoFinished;
        FacebookSylatroManager.OnApplicationPageLikeSuccess += FacebookSylatroManager_OnApplicationPageLikeSuccess;
    }

    void BuildModeCycleQueue() {
        // The settings value may replace the whole cycle; a null result means none of its entries
        // named a known mode.
        _modeCycleQueue = BuildModeCycleQueue(SettingsManager.GetString("GAME_OVER_MONETIZE_BUTTON_CYCLES", CYCLE_DEFAULT));

        if (_modeCycleQueue == null) {
            // settings value failed to work, fallback to our default
            _modeCycleQueue = BuildModeCycleQueue(CYCLE_DEFAULT);
        }
    }

    /// <summary>
    /// Splits on commas and keeps known names in order, logging and skipping the rest. For example,
    /// "Hint,Foo,WatchVideo" yields Hint then WatchVideo. Returns null rather than an empty queue
    /// so callers can detect an unusable string.
    /// </summary>
    Queue<Mode> BuildModeCycleQueue(string modes) {
        var queue = new Queue<Mode>();
        var comboTypes = modes.SplitByComma();
        foreach (var comboType in comboTypes) {
            if (EnumUtil.IsDefinedCaseInsensitive(typeof(Mode), comboType)) {
                queue.Enqueue((Mode) Enum.Parse(typeof(Mode), comboType));
            }

            else {
                Log.Warning(this, "Unknown display mode: {0}", comboType);
                continue;
            }
        }


        // An empty queue would make ChooseNextMode's Dequeue throw, so it is reported as null.
        if (queue.Count == 0) {
            queue = null;
        }

        return queue;
    }
    public void Refresh(bool isMenuRefresh, bool animate) {
        // Only a menu refresh with the setting equal to 1 advances the rotation; event-driven
        // refreshes use the priority order instead.
        bool cycle = isMenuRefresh && SettingsManager.GetInt("GAME_OVER_CYCLE_MONETIZE_BUTTON", 0) == 1;
        Mode mode = ChooseNextMode(cycle);
        Action setContentsAction = null;
        switch (mode) {
        case Mode.InviteFriends:
            setContentsAction = SetInviteFriendsDisplay;
            break;
        case Mode.FacebookLike:
            setContentsAction = SetFacebookLikeDisplay;
            break;
        case Mode.CoinDoubler:
            setContentsAction = SetCoinDoublerDisplay;
            break;
        case Mode.WatchVideo:
            setContentsAction = SetVideoDisplay;
            break;
        case Mode.Hint:
            setContentsAction = SetHintDisplay;
            break;
        }
        // Same mode: only the contents are refreshed, with no transition, for example a reward
        // amount that has changed.
        if (_currentMode == mode) {
            setContentsAction.TryCall();
        }

        else if (_currentMode != Mode.Hint && mode != Mode.Hint) {
            // went from button to button
            ChangeButtonContents(animate, setContentsAction);
        }

        else if (_currentMode == Mode.Hint && mode != Mode.Hint) {
            // went from hint to button
            ShowButton(animate, setContentsAction);
        }

        else if (_currentMode != Mode.Hint) {
            // went from button to hint
            ShowHint(animate, setContentsAction);
        }
        // Set after the transition starts, so clicks act on the newly chosen mode.
        _currentMode = mode;
    }

    void AlignIconAndLabel() {
        // With text 100 wide, icon 40 and padding 10, the label moves to +25 and the icon to -55.
        // If both are centred, that leaves exactly 10 between the icon's right edge and the
        // label's left edge.
        float textWidth = _label.MeasureText().x;
        float spriteWidth = _icon.transform.localScale.x;

        // (width of icon and label + padding) / 2 = offset to align edges
        float desiredLabelShift = (spriteWidth + _padding) / 2f;
        float desiredIconShift = (textWidth + _padding) / 2f;

        _label.transform.SetLocalPosition(desiredLabelShift);
        _icon.transform.SetLocalPosition(-desiredIconShift);
    }
    /// <summary>
    /// FacebookLike stays available only until the page is liked, and CoinDoubler only until it is
    /// purchased. WatchVideo follows the video advertising flag, and InviteFriends and Hint are
    /// always on. None reaches the default and is unavailable.
    /// </summary>
    bool IsModeAvailable(Mode mode) {
        switch (mode) {
        case Mode.FacebookLike:
            return FacebookSylatroManager.HasLikedApplicationPage == false;
        
        case Mode.InviteFriends:
            return true;
        
        case Mode.CoinDoubler:
            return SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler) == false;

        case Mode.WatchVideo:
            return AdvertisingManager.IsVideoAdvertisingEnabled;

        case Mode.Hint:
            return true;

        }
        return false;
    }
    Mode ChooseNextMode(bool cycle) {

        if (_modeCycleQueue == null) {
            BuildModeCycleQueue();
        }

        if (cycle) {
            if (_modeCycleQueue == null) {
                // settings value failed.  default too?
                return Mode.Hint;
            }

            // Starting at None, which is never available, forces at least one Dequeue. Each pick
            // is re-enqueued, so the queue rotates and the next call resumes after it.
            Mode nextMode = Mode.None;
            int maxRecursion = 10;
            var currentRecurse = 0;
            while (IsModeAvailable(nextMode) == false) {
                // The counter is bumped before each pick, so at most 9 entries are tried. This
                // stops an endless loop when every mode in the cycle is unavailable; Hint is then
                // used.
                if ( (++currentRecurse) == maxRecursion) {
                    nextMode = Mode.Hint;
                    break;
                }
                nextMode = _modeCycleQueue.Dequeue();
                _modeCycleQueue.Enqueue(nextMode);
            }
            return nextMode;
        }

        // Without cycling the priority is fixed: coin doubler until bought, then video if enabled,
        // otherwise the hint.
        if (SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler) == false) {
            return Mode.CoinDoubler;
        }

        if (AdvertisingManager.IsVideoAdvertisingEnabled) {
            return Mode.WatchVideo;
        }

        return Mode.Hint;
    }

    void ButtonMonetize_Click() {
        // Hint and None have no action, so a click while the hint is shown does nothing.
        switch (_currentMode) {
        case Mode.FacebookLike:
            FacebookLike_Click();
            break;

        case Mode.InviteFriends:
            InviteFriends_Click();
            break;

        case Mode.CoinDoubler:
            CoinDoubler_Click();
            break;

        case Mode.WatchVideo:
            Video_Click();
            break;
        }
    }
    void ShowButton(bool animate, Action setContentsAction) {
        // Destroying any running chain first means the snap or animation below starts from
        // consistent scales.
        StopTween();
        if (animate) {
            // Forces the start state so the chain always shrinks the hint from full size, even
            // after an interrupted transition.
            ButtonScale = 0f;
            HintScale = 1f;

            var chain = new GoTweenChain(new GoTweenCollectionConfig().onComplete(tween => StopTween()));

            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("HintScale", 0f).setEaseType(GoEaseType.BackIn).onComplete(tween => {
                // Contents are swapped while both pieces are at zero scale, so the old text never
                // appears on the growing button.
                setContentsAction.TryCall();
                _labelHintContainer.gameObject.SetActive(false);
            })));

            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("ButtonScale", 1f).setEaseType(GoEaseType.BackOut).onStart(tween => _buttonContainer.gameObject.SetActive(true))));

            chain.play();
            _tween = chain;
        }

        else {
            HintScale = 0f;
            _labelHintContainer.gameObject.SetActive(false);

            ButtonScale = 1f;
            _buttonContainer.gameObject.SetActive(true);

            setContentsAction.TryCall();
        }
    }
    void ChangeButtonContents(bool animate, Action setContentsAction) {
        StopTween();
        // Snaps to button-visible, hint-hidden before fading. The null action is passed so
        // contents are only set at the fade midpoint.
        ShowButton(false, null);

        if (animate) {
            ButtonContentsAlpha = 1f;
            var chain = new GoTweenChain(new GoTweenCollectionConfig().onComplete(tween => StopTween()));
            // Fades the label and icon to transparent, swaps contents while invisible, then fades
            // back in over another 0.3 seconds.
            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("ButtonContentsAlpha", 0f).onComplete(tween => {
                setContentsAction.TryCall();
            })));

            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("ButtonContentsAlpha", 1f)));
            chain.play();
        }

        else {
            setContentsAction.TryCall();
        }


    }

    /// <summary>
    /// Mirror of ShowButton: the button shrinks with BackIn, contents are set and the button is
    /// hidden, then the hint grows with BackOut.
    /// </summary>
    void ShowHint(bool animate, Action setContentsAction) {
        StopTween();
        if (animate) {
            HintScale = 0f;
            ButtonScale = 1f;

            var chain = new GoTweenChain(new GoTweenCollectionConfig().onComplete(tween => StopTween()));

            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("ButtonScale", 0f).setEaseType(GoEaseType.BackIn).onComplete(tween => {
                setContentsAction.TryCall();
                _buttonContainer.gameObject.SetActive(false);
            })));

            chain.append(new GoTween(this, 0.3f, new GoTweenConfig().floatProp("HintScale", 1f).setEaseType(GoEaseType.BackOut).onStart(tween => _labelHintContainer.gameObject.SetActive(true))));

            chain.play();
            _tween = chain;
        }

        else {
            ButtonScale = 0f;
            _buttonContainer.gameObject.SetActive(false);

            HintScale = 1f;
            _labelHintContainer.gameObject.SetActive(true);

            setContentsAction.TryCall();
        }
    }

    void AuthenticateScoreManagerPlayerAndCall(Action action) {
        if (SingletonMonoBehaviour<ScoreManager>.instance.IsPlayerAuthenticated == false) {

            // Declared before assignment so the lambda can refer to itself and unsubscribe.
            Action postAuthenticateAction = null;
            // A one-shot handler for both outcomes. It removes itself from both events on the
            // first call, so later authentications do not repeat the action, and it runs the
            // action only if authentication succeeded.
            postAuthenticateAction = () => {
                ScoreManager.OnPlayerAuthenticated -= postAuthenticateAction;
                ScoreManager.OnPlayerNotAuthenticated -= postAuthenticateAction;
                if (SingletonMonoBehaviour<ScoreManager>.instance.IsPlayerAuthenticated) {
                    action.TryCall();
                }
            };

            ScoreManager.OnPlayerAuthenticated += postAuthenticateAction;
            ScoreManager.OnPlayerNotAuthenticated += postAuthenticateAction;

            // AuthenticatePlayer is called after subscribing, so an outcome reported during the
            // call is still caught.
            SingletonMonoBehaviour<ScoreManager>.instance.AuthenticatePlayer();
        }

        else {
            action.TryCall();
        }
    }

    void StopTween() {
        if (_tween != null) {
            _tween.destroy();
            
        }

        _tween = null;
    }

    /// <summary>
    /// The GoTween configs above refer to this property by the string "ButtonScale". Renaming it
    /// breaks those tweens, and the same holds for HintScale and ButtonContentsAlpha.
    /// </summary>
    public float ButtonScale {
        get { 
            // Scale is set uniformly, so reading x alone gives the whole value.
            return _buttonContainer.localScale.x; 
        }
        set { 
            _buttonContainer.localScale = Vector3.one*value; 
        }
    }

    public float ButtonContentsAlpha {
        get {
            // The getter reads only the label, because the setter keeps the label and icon equal.
            return _label.alpha;
        }
        set {
            _label.alpha = value;
            _icon.alpha = value;
        }
    }


    public float HintScale {
        get { 
            return _labelHintContainer.localScale.x;
        }
        set { 
            _labelHintContainer.localScale = Vector3.one*value;
        }
    }

    void SetFacebookLikeDisplay() {

        var rewardItem = FacebookSylatroManager.GetLikeRewardItem();
        // The localization key carries the reward's currency in upper case. A currency named Gold,
        // for example, gives "BUTTON_FACEBOOK_LIKE_GOLD"; the quantity is passed to the text as a
        // parameter.
        var label = "BUTTON_FACEBOOK_LIKE_" + rewardItem.CurrencyType.ToString().ToUpper();

        _label.LocalizeText(label, true, false, rewardItem.Quantity);
        _icon.ChangeSprite(IconType.FacebookColored, _iconMaxSize);
        // Earn modes rest on the earn colour and show the spend colour when pressed;
        // SetCoinDoublerDisplay reverses the pair.
        _button._buttonBackground.color = _buttonBorderColorEarn;
        _button._buttonBackgroundColorDown = _buttonBorderColorSpend;

        // Runs after the text and sprite change, because the offsets depend on the new text width
        // and icon scale.
        AlignIconAndLabel();
    }

    void FacebookLike_Click() {
        AuthenticateScoreManagerPlayerAndCall(() => {
            FacebookSylatroManager.LikeApplicationPage();
        });
    }

    void FacebookSylatroManager_OnApplicationPageLikeSuccess() {
        // Inactive instances ignore the event, so a hidden game-over screen is not animated.
        if (gameObject.activeInHierarchy == false)
            return;

        Refresh(false, true);
    }

    void SetInviteFriendsDisplay() {
        _label.LocalizeText("BUTTON_INVITE_FRIENDS", true);
        _icon.ChangeSprite(IconType.FacebookColored, _iconMaxSize);

        _button._buttonBackground.color = _buttonBorderColorEarn;
        _button._buttonBackgroundColorDown = _buttonBorderColorSpend;
        AlignIconAndLabel();
    }

    void InviteFriends_Click() {
        AuthenticateScoreManagerPlayerAndCall(() => {
            FacebookSylatroManager.InviteFriends();
        });
    }

    void SetCoinDoublerDisplay() {
        _label.LocalizeText("MENU_GAME_OVER_BUY_COIN_DOUBLER_LABEL", true);
        _icon.ChangeSprite(IconType.CoinDoubler, _iconMaxSize);

        _button._buttonBackground.color = _buttonBorderColorSpend;
        _button._buttonBackgroundColorDown = _buttonBorderColorEarn;
        AlignIconAndLabel();
    }

    void CoinDoubler_Click() {
        // Set the display before the MessageBox script notifies the ribbon
        // to disable everything except what's on the MessageBox.
        Refresh(false, true);

        MessageBox.Show(
            message: "MENU_GAME_OVER_BUY_COIN_DOUBLER_DESC",
            title: "zombitsuCoinDoubler_NAME",
            messageBoxButtonStyle: MessageBoxButtonStyle.YesNo,
            OnClose: result => {
                if (result) {
                    TryPurchaseCoinDoubler();        
                }
            },
            icon: IconType.CoinDoubler
        );
    }

    void TryPurchaseCoinDoubler() {
        // Products are loaded first, and the purchase is attempted from the callback with the
        // first store product of the coin doubler type.
        SingletonMonoBehaviour<PurchaseManager>.instance.LoadProducts(
            (StoreProduct[] storeProducts) => {
                var coinDoubler = storeProducts.Where(item => item.StoreProductType == StoreProductType.CoinDoubler).FirstOrDefault();
                if (coinDoubler != null) {
                    SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchase(coinDoubler);
                } else {
                    Log.Error(this, "Unable to find coin doubler store product type in available store products");
                }
            }
        );
    }

    void PurchaseManager_OnTryPurchase(object item, bool success) {
        if (gameObject.activeInHierarchy == false)
            return;

        var storeProduct = item as StoreProduct;
        // Refreshes after any coin doubler attempt, successful or not. After a purchase
        // IsModeAvailable turns it off, so the priority moves on to video or the hint.
        if (storeProduct != null && storeProduct.StoreProductType == StoreProductType.CoinDoubler)
            Refresh(false, true);   
    }

    void SetVideoDisplay() {

        RewardItem rewardItem = AdvertisingManager.GetRewardAmountForShowingVideo();
        // Key is built the same way as in SetFacebookLikeDisplay, from the currency type of the
        // video reward.
        string label = "MENU_GAME_OVER_WATCH_VIDEO_" + rewardItem.CurrencyType.ToString().ToUpper();

        _label.LocalizeText(label, true, false, rewardItem.Quantity);

        _icon.ChangeSprite(IconType.TV, _iconMaxSize);
        _button._buttonBackground.color = _buttonBorderColorEarn;
        _button._buttonBackgroundColorDown = _buttonBorderColorSpend;
        AlignIconAndLabel();
    }

    void Video_Click() {
        AdvertisingManager.ShowVideo();
    }

    void AdvertisingManager_OnVideoFinished(RewardItem rewardItem) {
        if (gameObject.activeInHierarchy == false)
            return;

        // Refreshing after a video lets the priority pick again, for example if video advertising
        // has been turned off.
        Refresh(false, true);
    }

    void SetHintDisplay() {
        // Falls back to an empty label when no hint quips exist, so stale text is not left behind.
        if (RandomQuips.Contains(RandomQuipType.Hint)) {
            _labelHint.text = RandomQuips.Get(RandomQuipType.Hint);

        }
        else {
            _labelHint.text = String.Empty;
        }
    }

}
