/*
 * Top-bar toolbar page that displays the player's coin and gem balances and animates changes to
 * them. Balances are read from PurchaseManager when the page shows, and while it is enabled it
 * listens for balance-change events and counts the labels to the new value with a tween. The page
 * swings its anchor in on show and slides it off on hide instead of using the base animator.
 * Static members reach the single instance through an instance reference, letting other code
 * refresh the labels, toggle the button or get a tween callback that credits currency and animates
 * the count.
 */
using System;
using UnityEngine;

#pragma warning disable 618

public class MenuPageCurrencyBalance : MenuPageToolbar
{
	private static InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageCurrencyBalance> _instanceReference = new InactiveSingletonMonoBehaviorManager.InstanceReference<MenuPageCurrencyBalance>();

	/// <summary>
	/// Relative offset the anchor moves to when hiding.
	/// </summary>
	private static readonly Vector2 BUTTON_OFFSET_OFFSCREEN = new Vector2(0f, 0.2f);
	/// <summary>
	/// The anchor is tilted 90 degrees on x before showing and rotated back to zero by the show
	/// tween.
	/// </summary>
	private static readonly Vector3 ANCHOR_EULER_ANGLES_OFFSCREEN = new Vector3(90f, 0f, 0f);

	public MenuPageButton _buttonCurrencyBalance;
	public UILabel _labelCoinBalance;
	public UILabel _labelGemBalance;
	public UIAlign _anchor;
	public Vector2 _textSizeSD;
	public Vector2 _textSizeHD;
	public Vector2 _textPositionSD;
	public Vector2 _textPositionHD;
	
	/// <summary>
	/// Displayed values, which can lag behind PurchaseManager while a count tween runs.
	/// </summary>
	private int _coinBalance;
	private int _gemBalance;
	private AbstractGoTween _currencyBalanceCounterTween;

	protected override void Awake()
	{
		base.Awake();

		if (AtlasReferenceMap.IsHD)
		{
			_labelCoinBalance.transform.SetLocalScale(_textSizeHD.x, _textSizeHD.y);
			_labelGemBalance.transform.SetLocalScale(_textSizeHD.x, _textSizeHD.y);
			// Coin label is nudged 2 units up and gem label 2 units right; e.g. an HD position of
			// (10, 20) puts coins at (10, 22) and gems at (12, 20).
			_labelCoinBalance.transform.SetLocalPosition(_textPositionHD.x, _textPositionHD.y + 2f);
			_labelGemBalance.transform.SetLocalPosition(_textPositionHD.x + 2f, _textPositionHD.y);
		}
		else
		{
			_labelCoinBalance.transform.SetLocalScale(_textSizeSD.x, _textSizeSD.y);
			_labelGemBalance.transform.SetLocalScale(_textSizeSD.x, _textSizeSD.y);
			_labelCoinBalance.transform.SetLocalPosition(_textPositionSD.x, _textPositionSD.y + 2f);
			_labelGemBalance.transform.SetLocalPosition(_textPositionSD.x + 2f, _textPositionSD.y);
		}
	}

	public override void AlignChildren()
	{
		// Aligns only the anchor, replacing the base stretch and align pass over children.
		_anchor.Align();
	}

	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);

		// Reloads balances on every show, covering changes missed while disabled and unsubscribed.
		CoinBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
		GemBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems);

		// Resets the offset left by the hide tween and sets the tilt that the show tween rotates
		// out of.
		_anchor.RelativeOffset = Vector2.zero;
		_anchor.transform.eulerAngles = ANCHOR_EULER_ANGLES_OFFSCREEN;
	}

	protected void ButtonCurrency_OnClick()
	{
		MenuPageScrollStore.TryShowAtStoreProductsTab();
	}

	protected override void OnBeforeHide(MenuPageStackDirection direction)
	{
		base.OnBeforeHide(direction);
		Log.Debug(this, "OnBeforeHide()");
	}

	private void PurchaseManager_OnCurrencyBalanceChanged(CurrencyType currencyType, int newBalance, int changeAmount, CurrencyBalanceChangeReason reason)
	{
		// Changes are ignored while hidden or while a count tween runs; that tween's completion
		// re-reads both balances anyway.
		if (IsShowing && _currencyBalanceCounterTween == null)
		{
			if (currencyType == CurrencyType.Coins || currencyType == CurrencyType.Gems)
			{
				UpdateDisplay(currencyType, newBalance);
			}
		}
	}

	private void UpdateDisplay(CurrencyType currencyType, int currencyBalance, float countDuration = 1f, bool playSoundEffect = true, bool punchOnComplete = true)
	{
		StopCurrencyBalanceCounterTween();
		// These names are passed to the tween's intProp and must match the int properties below.
		string propertyName = currencyType == CurrencyType.Coins ? "CoinBalance" : "GemBalance";
		int currentBalane = PurchaseManager.instance.GetCurrencyBalance(currencyType);
		// No count is played when PurchaseManager's balance already equals the displayed value.
		if (currencyType == CurrencyType.Coins && currentBalane == CoinBalance)
			return;

		if (currencyType == CurrencyType.Gems && currentBalane == GemBalance)
			return;

		// Counts the displayed property from its current value to the target with an exponential
		// ease-out.
		_currencyBalanceCounterTween = Go.to(this, countDuration, new GoTweenConfig().intProp(propertyName, currencyBalance).setEaseType(GoEaseType.ExpoOut));
		_currencyBalanceCounterTween.setOnCompleteHandler(tween =>
		{
			StopCurrencyBalanceCounterTween();

			// Both labels snap to PurchaseManager's values at the end, so the final display
			// matches the stored balance even if the target differed.
			CoinBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
			GemBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems);
			
			if (playSoundEffect == true)
				AudioController.Play("MenuCashRegister");

			if (punchOnComplete == true)
				_buttonCurrencyBalance.transform.PunchLocalScale(0.3f, 1.2f);
		});
	}

	private void StopCurrencyBalanceCounterTween()
	{
		if (_currencyBalanceCounterTween != null)
			_currencyBalanceCounterTween.destroy();

		_currencyBalanceCounterTween = null;
	}

	public void OnEnable()
	{
		PurchaseManager.OnCurrencyBalanceChanged += PurchaseManager_OnCurrencyBalanceChanged;
	}

	public void OnDisable()
	{
		PurchaseManager.OnCurrencyBalanceChanged -= PurchaseManager_OnCurrencyBalanceChanged;
	}
	
	public static bool ButtonEnabled
	{
		get
		{
			// False when no instance exists; the button's enabled state is its collider's enabled
			// flag.
			return _instanceReference.HasInstance && _instanceReference.Instance._buttonCurrencyBalance.collider.enabled;
		}
		set
		{
			if (_instanceReference.HasInstance)
				_instanceReference.Instance._buttonCurrencyBalance.collider.enabled = value;
		}
	}

	public int CoinBalance
	{
		get { return _coinBalance; }
		set
		{
			_coinBalance = value;
			// Formats with group separators ("N0") and appends a fixed suffix.
			_labelCoinBalance.text = _coinBalance.ToString("N0") + "ZBC";
		}
	}

	public int GemBalance
	{
		get { return _gemBalance; }
		set
		{
			_gemBalance = value;
			_labelGemBalance.text = _gemBalance.ToString("N0") + "ZBG";
		}
	}

	protected override AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
	{
		return _anchor.transform.EulerAnglesTo(1.5f, Vector3.zero, false, true, GoEaseType.ElasticOut);
	}

	protected override AbstractGoTween GetMenuHideTween(MenuPageStackDirection direction)
	{
		return _anchor.RelativeOffsetTo(0.3f, BUTTON_OFFSET_OFFSCREEN, false, true, GoEaseType.BackIn);
	}

	public override float GetAnimationDuration(bool show, MenuPageStackDirection direction)
	{
		// These match the show and hide tween lengths above and must change with them.
		return show ? 1.5f : 0.3f;
	}

	public static Action<AbstractGoTween> GetUpdateCurrencyBalanceTweenHandler(CurrencyType currencyType, int currencyBalanceDelta, float duration, bool playSoundEffect = true, bool punchOnComplete = false)
	{
		if (_instanceReference.HasInstance == false)
		{
			Log.Error(string.Empty, "No instance of MenuPageCurrencyBalance found");
			return null;
		}

		// Returns null, not a no-op handler, when there is nothing to credit or no page to update.
		if (currencyBalanceDelta == 0)
			return null;

		return tween =>
		{
			// The target is computed from the balance before the increment; e.g. a balance of 100
			// and a delta of 25 give 125, then the increment is applied, which raises the change
			// event.
			int newBalance = PurchaseManager.instance.GetCurrencyBalance(currencyType) + currencyBalanceDelta;
			// Always passes false for the punch, whatever punchOnComplete says.
			_instanceReference.Instance.UpdateDisplay(currencyType, newBalance ,duration, playSoundEffect, false);
			PurchaseManager.instance.IncrementCurrencyBalance(currencyType, currencyBalanceDelta, CurrencyBalanceChangeReason.CurrencyEarned);
		};
	}

	public static void Refresh()
	{
		if (_instanceReference.HasInstance == false)
		{
			Log.Error(string.Empty, "No instance of MenuPageCurrencyBalance found");
			return;
		}

		// Sets both labels directly with no count tween.
		_instanceReference.Instance.GemBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Gems);
		_instanceReference.Instance.CoinBalance = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
	}
}
