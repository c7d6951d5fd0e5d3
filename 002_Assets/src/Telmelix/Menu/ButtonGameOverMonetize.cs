/*
 * A game-over button that switches between monetization offers: buying the coin doubler, watching
 * a rewarded video, liking the Facebook page, or inviting friends. Refresh chooses a mode, then
 * the matching display method recolors the button and fills the base layout. Button_Click acts on
 * the mode stored by the last Refresh. When cycling, modes come from a comma-separated setting, or
 * CYCLE_DEFAULT, and are rotated through a queue until an available one turns up. Otherwise a
 * fixed priority order is used. Purchase, like and video-result callbacks refresh the button only
 * while its object is active in the hierarchy.
 */
using ZensaLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class ButtonGameOverMonetize : ButtonGameOverBase
{
	/// <summary>
	/// IsModeAvailable returns false for None, Hint and InviteFriends, so cycling never settles on
	/// them.
	/// </summary>
	private enum Mode
	{
		None,
		CoinDoubler,
		WatchVideo,
		[Obsolete]
		Hint,
		[Obsolete]
		InviteFriends,
		FacebookLike
	}

	/// <summary>
	/// Earn offers rest in the earn color and show the spend color when pressed. The coin doubler
	/// swaps the two.
	/// </summary>
	public Color _buttonBorderColorSpend = Color.red;

	public Color _buttonBorderColorEarn = Color.green;

	private AdvertisingPoint _videoAdvertisingPoint = AdvertisingPoint.level_complete;

	private ButtonGameOverMonetize.Mode _currentMode;

	private Queue<ButtonGameOverMonetize.Mode> _modeCycleQueue;

	private AbstractGoTween _tween;

	/// <summary>
	/// WatchVideo is listed twice, so it comes up twice per full rotation of the default cycle.
	/// </summary>
	private string CYCLE_DEFAULT = "FacebookLike,WatchVideo,CoinDoubler,WatchVideo";

	private void OnEnable()
	{
		PurchaseManager.OnTryPurchase += new Action<object, bool>(this.PurchaseManager_OnTryPurchase);
		FacebookSylatroManager.OnApplicationPageLikeSuccess += new Action(this.FacebookSylatroManager_OnApplicationPageLikeSuccess);
	}

	private void OnDisable()
	{
		PurchaseManager.OnTryPurchase -= new Action<object, bool>(this.PurchaseManager_OnTryPurchase);
		FacebookSylatroManager.OnApplicationPageLikeSuccess -= new Action(this.FacebookSylatroManager_OnApplicationPageLikeSuccess);
	}

	private void BuildModeCycleQueue()
	{
		// If the setting has no recognizable mode names, the built-in default list is used.
		this._modeCycleQueue = this.BuildModeCycleQueue(SettingsManager.GetString("GAME_OVER_MONETIZE_BUTTON_CYCLES", this.CYCLE_DEFAULT));
		if (this._modeCycleQueue == null)
		{
			this._modeCycleQueue = this.BuildModeCycleQueue(this.CYCLE_DEFAULT);
		}
	}

	private Queue<ButtonGameOverMonetize.Mode> BuildModeCycleQueue(string modes)
	{
		Queue<ButtonGameOverMonetize.Mode> queue = new Queue<ButtonGameOverMonetize.Mode>();
		// Each token is matched case-insensitively. For example, "watchvideo,Foo" yields a queue
		// of just WatchVideo and logs a warning for Foo.
		string[] array = modes.SplitByComma(',');
		for (int i = 0; i < array.Length; i++)
		{
			string text = array[i];
			if (EnumUtil.IsDefinedCaseInsensitive(typeof(ButtonGameOverMonetize.Mode), text))
			{
				queue.Enqueue((ButtonGameOverMonetize.Mode)Enum.Parse(typeof(ButtonGameOverMonetize.Mode), text, true));
				continue;
			}
			Log.Warning(this, "Unknown display mode: {0}", new object[]
			{
				text
			});
		}
		// Returns null rather than an empty queue, so the caller can fall back and ChooseNextMode
		// can detect that nothing was configured.
		if (queue.Count == 0)
		{
			queue = null;
		}
		return queue;
	}

	public void Refresh(bool isMenuRefresh, bool animate)
	{
		// Cycling happens only for menu refreshes and only while the setting is 1, which is the
		// default. Every other refresh uses the fixed priority.
		bool cycle = isMenuRefresh && SettingsManager.GetInt("GAME_OVER_CYCLE_MONETIZE_BUTTON", 1) == 1;
		ButtonGameOverMonetize.Mode mode = this.ChooseNextMode(cycle);
		Action<bool> action = null;
		switch (mode)
		{
		case ButtonGameOverMonetize.Mode.CoinDoubler:
			action = delegate(bool a)
			{
				this.SetCoinDoublerDisplay(a);
			};
			break;
		case ButtonGameOverMonetize.Mode.WatchVideo:
			action = delegate(bool a)
			{
				this.SetVideoDisplay(a);
			};
			break;
		case ButtonGameOverMonetize.Mode.Hint:
			break;
		case ButtonGameOverMonetize.Mode.InviteFriends:
			action = delegate(bool a)
			{
				this.SetInviteFriendsDisplay(a);
			};
			break;
		case ButtonGameOverMonetize.Mode.FacebookLike:
			action = delegate(bool a)
			{
				this.SetFacebookLikeDisplay(a);
			};
			break;
		}
		// The change animates only when the mode actually changed. Hint leaves the action null, so
		// no display is built for it.
		ActionUtils.TryCall<bool>(action, animate && this._currentMode != mode);
		this._currentMode = mode;
	}

	private bool IsModeAvailable(ButtonGameOverMonetize.Mode mode)
	{
		switch (mode)
		{
		case ButtonGameOverMonetize.Mode.None:
			break;
		case ButtonGameOverMonetize.Mode.CoinDoubler:
			return !SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler);
		case ButtonGameOverMonetize.Mode.WatchVideo:
			return AdvertisingManager.IsVideoAvailable(this._videoAdvertisingPoint);
		case ButtonGameOverMonetize.Mode.Hint:
		case ButtonGameOverMonetize.Mode.InviteFriends:
			break;
		case ButtonGameOverMonetize.Mode.FacebookLike:
			return !FacebookSylatroManager.HasLikedApplicationPage;
		default:
			return false;
		}
		return false;
	}

	private ButtonGameOverMonetize.Mode ChooseNextMode(bool cycle)
	{
		if (this._modeCycleQueue == null)
		{
			this.BuildModeCycleQueue();
		}
		if (cycle)
		{
			if (this._modeCycleQueue == null)
			{
				// With no usable cycle, Hint is returned, and Refresh builds no display for it.
				return ButtonGameOverMonetize.Mode.Hint;
			}
			ButtonGameOverMonetize.Mode mode = ButtonGameOverMonetize.Mode.None;
			int maxTries = 10;
			int tries = 0;
			// The loop starts at None, which is never available, so at least one mode is dequeued.
			// Each dequeued mode goes back to the end, so the next refresh continues the rotation.
			// If nothing is available, the 10th check stops after 9 dequeues and returns Hint. For
			// example, with the doubler owned, the page liked and no video, this happens.
			while (!this.IsModeAvailable(mode))
			{
				if (++tries == maxTries)
				{
					mode = ButtonGameOverMonetize.Mode.Hint;
					break;
				}
				mode = this._modeCycleQueue.Dequeue();
				this._modeCycleQueue.Enqueue(mode);
			}
			return mode;
		}
		else
		{
			// Fixed priority order: the coin doubler until it is bought, then a video if one is
			// available, otherwise InviteFriends without any availability check.
			if (!SingletonMonoBehaviour<PurchaseManager>.instance.GetIsPurchased(ItemType.CoinDoubler))
			{
				return ButtonGameOverMonetize.Mode.CoinDoubler;
			}
			if (AdvertisingManager.IsVideoAvailable(this._videoAdvertisingPoint))
			{
				return ButtonGameOverMonetize.Mode.WatchVideo;
			}
			return ButtonGameOverMonetize.Mode.InviteFriends;
		}
	}

	private void Button_Click()
	{
		Log.Error(this, "Button_Click({0})", new object[]
		{
			this._currentMode
		});
		// None and Hint do nothing when clicked.
		switch (this._currentMode)
		{
		case ButtonGameOverMonetize.Mode.CoinDoubler:
			this.CoinDoubler_Click();
			break;
		case ButtonGameOverMonetize.Mode.WatchVideo:
			this.Video_Click();
			break;
		case ButtonGameOverMonetize.Mode.InviteFriends:
			this.InviteFriends_Click();
			break;
		case ButtonGameOverMonetize.Mode.FacebookLike:
			this.FacebookLike_Click();
			break;
		}
	}

	/// <summary>
	/// Runs the action at once if the player is authenticated. Otherwise it authenticates first and
	/// runs the action on the foreground thread only if that succeeded; on failure the action is
	/// dropped.
	/// </summary>
	private void AuthenticateScoreManagerPlayerAndCall(Action action)
	{
		if (SingletonMonoBehaviour<ScoreManager>.instance.IsPlayerAuthenticated)
		{
			ActionUtils.TryCall(action);
			return;
		}
		SingletonMonoBehaviour<ScoreManager>.instance.AuthenticatePlayerAsync().ContinueWithInForeground(delegate(Task<bool> t)
		{
			if (t.IsSuccessful<bool>())
			{
				ActionUtils.TryCall(action);
			}
		});
	}

	private void SetFacebookLikeDisplay(bool animate)
	{
		RewardItem likeRewardItem = FacebookSylatroManager.GetLikeRewardItem();
		// The caption is the earn label followed by the localized reward amount, such as a
		// quantity in the reward's currency.
		string text = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_BUTTON_EARN") + " " + this.GetLocalizedCost(likeRewardItem.Quantity, likeRewardItem.CurrencyType);
		this._button._buttonBackground.color = this._buttonBorderColorEarn;
		this._button._buttonBackgroundColorDown = this._buttonBorderColorSpend;
		this.Refresh(null, null, "BUTTON_FACEBOOK_LIKE", null, text, IconType.FacebookColored, animate);
	}

	private void FacebookLike_Click()
	{
		this.AuthenticateScoreManagerPlayerAndCall(new Action(FacebookSylatroManager.LikeApplicationPage));
	}

	private void FacebookSylatroManager_OnApplicationPageLikeSuccess()
	{
		// The like callback can arrive while the panel is hidden, and only an active button
		// refreshes.
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// A non-menu refresh, so the fixed priority picks the next mode instead of the cycle.
		this.Refresh(false, true);
	}

	private void SetInviteFriendsDisplay(bool animate)
	{
		this._button._buttonBackground.color = this._buttonBorderColorEarn;
		this._button._buttonBackgroundColorDown = this._buttonBorderColorSpend;
		this.Refresh(null, null, null, null, "BUTTON_INVITE_FRIENDS", IconType.FacebookColored, animate);
	}

	private void InviteFriends_Click()
	{
		this.AuthenticateScoreManagerPlayerAndCall(new Action(FacebookSylatroManager.InviteFriends));
	}

	private void SetCoinDoublerDisplay(bool animate)
	{
		this._button._buttonBackground.color = this._buttonBorderColorSpend;
		this._button._buttonBackgroundColorDown = this._buttonBorderColorEarn;
		this.Refresh(null, null, "zombitsuCoinDoubler_NAME", null, "MENU_STORE_BUTTON_PURCHASE", IconType.CoinDoubler, animate);
	}

	private void CoinDoubler_Click()
	{
		// The mode is re-chosen by fixed priority before the confirmation dialog opens.
		this.Refresh(false, true);
		MessageBox.Show("MENU_GAME_OVER_BUY_COIN_DOUBLER_DESC", "zombitsuCoinDoubler_NAME", MessageBoxButtonStyle.YesNo, delegate(bool result)
		{
			if (result)
			{
				this.TryPurchaseCoinDoubler();
			}
		}, null, null, IconType.CoinDoubler);
	}

	private void TryPurchaseCoinDoubler()
	{
		// The coin doubler is bought through its store product. If none is found, an error is
		// logged and no purchase is attempted.
		SingletonMonoBehaviour<PurchaseManager>.instance.LoadProducts(delegate(StoreProduct[] storeProducts)
		{
			StoreProduct storeProduct = (from item in storeProducts
			where item.StoreProductType == StoreProductType.CoinDoubler
			select item).FirstOrDefault<StoreProduct>();
			if (storeProduct != null)
			{
				SingletonMonoBehaviour<PurchaseManager>.instance.TryPurchase(storeProduct, null);
				return;
			}
			Log.Error(this, "Unable to find coin doubler store product type in available store products", new object[0]);
		}, null);
	}

	private void PurchaseManager_OnTryPurchase(object item, bool success)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		StoreProduct storeProduct = item as StoreProduct;
		// Any attempt on the coin doubler product triggers a refresh, whether or not it succeeded.
		if (storeProduct != null && storeProduct.StoreProductType == StoreProductType.CoinDoubler)
		{
			this.Refresh(false, true);
		}
	}

	private void SetVideoDisplay(bool animate)
	{
		RewardItem videoRewardItem = AdvertisingManager.GetVideoRewardItem(this._videoAdvertisingPoint);
		string text = SingletonMonoBehaviour<LocalizationManager>.instance.Get("MENU_STORE_BUTTON_EARN") + " " + this.GetLocalizedCost(videoRewardItem.Quantity, videoRewardItem.CurrencyType);
		this._button._buttonBackground.color = this._buttonBorderColorEarn;
		this._button._buttonBackgroundColorDown = this._buttonBorderColorSpend;
		this.Refresh(null, null, "MENU_STORE_WATCH_VIDEO_NAME", null, text, IconType.TV, animate);
	}

	private void Video_Click()
	{
		AdvertisingManager.ShowVideo(this._videoAdvertisingPoint, new Action<ShowVideoResult, RewardItem>(this.AdvertisingManager_OnVideoResult));
	}

	private void AdvertisingManager_OnVideoResult(ShowVideoResult videoResult, RewardItem rewardItem)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// A menu refresh, so any video result moves the button on to the next available mode in
		// the cycle.
		this.Refresh(true, true);
	}
}
