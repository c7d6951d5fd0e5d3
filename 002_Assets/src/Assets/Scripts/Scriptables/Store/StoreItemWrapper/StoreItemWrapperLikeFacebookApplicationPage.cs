/*
 * A store entry that grants a reward for liking the application page. Cost and currency come from
 * the like reward item, and the purchased state is read live from
 * FacebookSylatroManager.HasLikedApplicationPage. The constructor subscribes to the like-success
 * event so the entry refreshes its display. TryPurchase makes sure the ScoreManager player is
 * signed in before asking for the like.
 */
using System;

public class StoreItemWrapperLikeFacebookApplicationPage : StoreItemWrapper {
    private IconType _icon;
    private string _name;
    private string _description;
    private RewardItem _rewardItem;

    public StoreItemWrapperLikeFacebookApplicationPage() {
        _name = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_FACEBOOK_LIKE_NAME");
        _description = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_FACEBOOK_LIKE_DESC");
        _icon = IconType.FacebookColored;
        _rewardItem = FacebookSylatroManager.GetLikeRewardItem();

        FacebookSylatroManager.OnApplicationPageLikeSuccess += OnRefreshItemDisplay;
    }

    public override string Name {
        get {
            return _name;
        }
    }

    public override string Description {
        get {
            return _description;
        }
    }

    public override int Cost {
        get {
            return _rewardItem.Quantity;
        }
    }

    public override CurrencyType CurrencyType {
        get {
            return _rewardItem.CurrencyType;
        }
    }

    /// <summary>
    /// An earned reward rather than a purchase, so Cost is the amount received.
    /// </summary>
    public override bool IsEarnItem {
        get {
            return true;
        }
    }

    public override bool IsPurchased {
        get {
            return FacebookSylatroManager.HasLikedApplicationPage;
        }
    }

    public override IconType Icon {
        get {
            return _icon;
        }
    }

    public override void TryPurchase() {
        // authenticate first so the reward is associated with the player
        AuthenticateScoreManagerPlayerAndCall(FacebookSylatroManager.LikeApplicationPage);
    }

    /// <summary>
    /// When the player is not signed in, a one-shot handler waits for either sign-in outcome,
    /// removes itself from both events, and runs the action only if sign-in worked. The handler is
    /// declared null first so the lambda can refer to itself.
    /// </summary>
    private void AuthenticateScoreManagerPlayerAndCall(Action action) {
        if (!ScoreManager.instance.IsPlayerAuthenticated) {
            Action postAuthenticateAction = null;
            postAuthenticateAction = () => {
                ScoreManager.OnPlayerAuthenticated -= postAuthenticateAction;
                ScoreManager.OnPlayerNotAuthenticated -= postAuthenticateAction;
                if (ScoreManager.instance.IsPlayerAuthenticated) {
                    ZensaLor.ActionUtils.TryCall(action);
                }   
            };
            ScoreManager.OnPlayerAuthenticated += postAuthenticateAction;
            ScoreManager.OnPlayerNotAuthenticated += postAuthenticateAction;
            ScoreManager.instance.AuthenticatePlayer();
        } else {
            ZensaLor.ActionUtils.TryCall(action);
        }
    }
}
