/*
 * Shows the full leaderboard page, with one tab per score rank type named after the enum value.
 * Each tab's scores are requested from ScoreManager only when the tab is first shown, and the
 * results arrive through static events. The page subscribes to those events on show and
 * unsubscribes on hide. Loaded lists are kept per rank type until the page hides, and
 * _scoresLoadingForTab stops a second request while one is in flight. Results that arrive during a
 * tab change are held back and displayed once the change ends. The static TryShowLeaderboard opens
 * the page, signing the player in first if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuPageScrollLeaderboard : MenuPageScrollableTabbed
{
	public LeaderboardItemDisplay _leaderboardItemDisplayPrefab;
	public ButtonInviteFriends _buttonInviteFriendsPrefab;
	public GameObject _loadingMessage;

	/// <summary>
	/// Loaded score lists keyed by rank type; a key is present only once that rank type's scores
	/// have arrived.
	/// </summary>
	private Dictionary<ScoreRankType, List<Score>> _scores = new Dictionary<ScoreRankType, List<Score>>();
	private Dictionary<ScoreRankType, bool> _scoresLoadingForTab = new Dictionary<ScoreRankType, bool>();
	/// <summary>
	/// Set when scores arrive mid tab change; cleared when the tab is next shown after the change
	/// or the page finishes showing.
	/// </summary>
	private bool _tabScoresLoadedMidTabChange;
	private bool _hasInisitalizedScoreManagerEvents;

	protected override void Initialize()
	{
		// The title key comes from the score type, for example ScoreType.Points gives
		// "LEADERBOARD_TITLE_POINTS".
		_titleLabel.LocalizeText("LEADERBOARD_TITLE_" + ((ScoreType)Context).ToString().ToUpper());

		UIRoot.GetPixelSizeAdjustment(null);

		float y = NGUITools.FindCameraForLayer(gameObject.layer).pixelHeight / 3f * UIRoot.pixelSizeAdjustment;

		_loadingMessage.transform.SetLocalPosition(float.PositiveInfinity, y, float.PositiveInfinity);

		// Initialize the score dictionary value
		foreach(ScoreRankType scoreRankType in Enum.GetValues(typeof(ScoreRankType)))
			_scoresLoadingForTab[scoreRankType] = false;

		_draggableScrollPanel.onDragFinished += DraggableScrollPanel_OnDrag;
		base.Initialize();
	}


	void DraggableScrollPanel_OnDrag()
	{
		LoadAvatarsForVisibleScores(CurrentTab);
	}
	
	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		InitializeScoreManagerEvents();

		// On first show, the current tab is populated or its scores are requested.
		if(IsFirstShow)
			ShowTabImmediate(CurrentTab, true);
	}

	protected override void OnAfterShow(MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);

		if(_tabScoresLoadedMidTabChange)
		{
			_tabScoresLoadedMidTabChange = false;
			ShowTabImmediate(CurrentTab, true);
			
		}
	}
	
	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);

		ScoreManager.OnLoadLeaderboardScoresSuccess -= ScoreManager_OnLeaderboardScoresLoaded;
		ScoreManager.OnLoadLeaderboardScoresFailed -= ScoreManager_OnLeaderboardScoresNotLoaded;
		// The flag is reset so the next show subscribes again.
		_hasInisitalizedScoreManagerEvents = false;

		_scores.Clear();

		foreach(ScoreRankType scoreRankType in Enum.GetValues(typeof(ScoreRankType)))
			_scoresLoadingForTab[scoreRankType] = false;
		
		foreach(TabConfiguration tab in _tabs)
		{
			tab.DestroyAllElements();
		}
	}
	
	protected override void OnAfterTabShow(TabConfiguration tab)
	{
		base.OnAfterTabShow(tab);
		
		if(_tabScoresLoadedMidTabChange)
		{
			_tabScoresLoadedMidTabChange = false;
			ShowTabImmediate(tab, true);
		}
	}

	protected override void ShowTabImmediate(TabConfiguration tab, bool recalculateScrollContents)
	{
		var scoreRankType = GetScoreRankTypeForTab(tab);
		// Three cases. Scores loaded but no rows yet: build the rows. Scores neither loaded nor
		// requested: request them. Otherwise: the request is in flight or the tab is already
		// filled, so nothing is done.
		bool haveLoadedScores = _scores.ContainsKey(scoreRankType);
		bool hasBeenPopulated = haveLoadedScores && tab.Elements.Count > 0;

		if(haveLoadedScores && !hasBeenPopulated)
		{
			DisplayScoresForTab(tab, scoreRankType, _scores[scoreRankType]);

			// The scroll to the player's row is skipped during a tab change.
			if(!IsChangingTabs)
				ScrollScoresIntoView(_scores[scoreRankType]);

			hasBeenPopulated = true;
		}
		else if(!haveLoadedScores && !_scoresLoadingForTab[scoreRankType])
		{
			_scoresLoadingForTab[scoreRankType] = true;
			InitializeScoreManagerEvents();
			ScoreManager.instance.LoadLeaderboardScores(ScoreType.Points, scoreRankType, ScoreTimeScope.AllTime);
		}

		base.ShowTabImmediate(tab, recalculateScrollContents);

		// The loading message stays visible until the tab has rows.
		_loadingMessage.SetActive(!hasBeenPopulated);
	}

	private void InitializeScoreManagerEvents()
	{
		if(!_hasInisitalizedScoreManagerEvents)
		{
			_hasInisitalizedScoreManagerEvents = true;
			
			ScoreManager.OnLoadLeaderboardScoresSuccess += ScoreManager_OnLeaderboardScoresLoaded;
			ScoreManager.OnLoadLeaderboardScoresFailed += ScoreManager_OnLeaderboardScoresNotLoaded;
		}
	}
	
	private void ScoreManager_OnLeaderboardScoresLoaded(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, List<Score> scores)
	{
		// The in-flight flag is cleared even when the page is hidden; the scores themselves are
		// then discarded.
		_scoresLoadingForTab[scoreRankType] = false;

		if(!IsShowing)
			return;

		_scores[scoreRankType] = scores;

		if(IsChangingTabs)
		{
			//  Delay displaying the scores till the tab has stopped changing
			_tabScoresLoadedMidTabChange = true;
		}
		else
		{
			// A tab matching the rank type, or the default tab, is refreshed if it is current, or
			// else switched to.
			var tab = GetTabForScoreRankType(scoreRankType);
			bool isCurrent = CurrentTab == tab;

			if(isCurrent)
			{
				ShowTabImmediate(tab, true);
			}
			else if(tab != null)
			{
				ChangeTab(tab._name);
			}
			else
			{
				Log.Warning(this, "Leaderboard score data loaded for score rank type {0} without a matching tab to show the data", scoreRankType);
			}
		}
	}

	private void ScoreManager_OnLeaderboardScoresNotLoaded(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, string message)
	{
		_scoresLoadingForTab[scoreRankType] = false;
		// A failed load shows the error, and dismissing it closes this menu.
		MessageBox.Show(message, "PROMPT_LEADERBOARD_ERROR_TITLE", MessageBoxButtonStyle.Ok, (result) => MenuPageManager.HideCurrentMenu(true));
	}

	private void DisplayScoresForTab(TabConfiguration tab, ScoreRankType scoreRankType, List<Score> scores)
	{
		bool oddColor = true;
		foreach(Score score in scores)
		{
			AddScoreItemToTab(tab, score, scoreRankType, oddColor);
			oddColor = !oddColor;
		}
		
		// Facebook users get a 60-unit gap and an invite button below the rows.
		if(FacebookSylatroManager.IsUserLoggedIn)
		{
			AddSpacerToTab(tab, 60f);
			AddElementToTab(tab, _buttonInviteFriendsPrefab);
		}
		
		tab.RecalculateHeight(this);
		RepositionTabElements(tab);
		SetupCollidersToDragContents();
	}

	private void ScrollScoresIntoView(List<Score> scores)
	{
		RecalculateDisplayOffsets();
		// The offset starts from the loading message's height position minus one row, then grows
		// by one row plus padding for each score above the player's.
		float offsetToPlayer = -(_loadingMessage.transform.localPosition.y - _leaderboardItemDisplayPrefab.Height);
		bool didFindPlayer = false;
		string playerId = ScoreManager.instance.PlayerId;

		foreach(Score score in scores)
		{
			if(score.PlayerId == playerId)
			{
				didFindPlayer = true;
				break;
			}
			else
			{
				offsetToPlayer += _leaderboardItemDisplayPrefab.Height + _itemPaddingItem;
			}
		}

		if(didFindPlayer)
		{
			float originalBottomY = Mathf.Abs(SCROLL_FOOTER_VISIBLE_OFFSET.y);
			float originalBottomYInPx = Mathf.Abs(SCROLL_FOOTER_VISIBLE_OFFSET.y * UIRoot.activeHeight);
			// The footer offset's y is moved up by the player's pixel offset, and kept between 1
			// and its original magnitude in screen-height units. The adjusted value is written
			// back into SCROLL_FOOTER_VISIBLE_OFFSET, so it is the starting point for later calls.
			float newBottomYInPx = originalBottomYInPx - offsetToPlayer;
			SCROLL_FOOTER_VISIBLE_OFFSET.y = -Mathf.Clamp(newBottomYInPx / UIRoot.activeHeight, 1, originalBottomY);
		}

		// The scroll body animates over half the tab-change duration; avatars load once it
		// settles.
		AbstractGoTween tween = GetShowHideScrollBodyTween(_changeTabDuration * 0.5f, SCROLL_FOOTER_VISIBLE_OFFSET);

		tween.setOnCompleteHandler(meh =>
		{
			LoadAvatarsForVisibleScores(CurrentTab);
		});

		Go.addTween(tween);
	}

	private LeaderboardItemDisplay AddScoreItemToTab(TabConfiguration tab, Score score, ScoreRankType scoreRankType, bool oddColor)
	{
		var item = AddElementToTab<LeaderboardItemDisplay>(tab, _leaderboardItemDisplayPrefab);
		item.Initialize(_scrollContentPanel, score, scoreRankType, oddColor);

		return item;
	}

	private ScoreRankType GetScoreRankTypeForTab(TabConfiguration tab)
	{
		ScoreRankType scoreRankType;

		// A tab name that is not a rank type name is treated as Friend.
		if(!EnumUtil.TryParse(tab._name, out scoreRankType))
			scoreRankType = ScoreRankType.Friend;

		return scoreRankType;
	}
	
	private TabConfiguration GetTabForScoreRankType(ScoreRankType scoreRankType)
	{
		string scoreRankName = scoreRankType.ToString();
		foreach(TabConfiguration tab in _tabs)
		{
			if(string.Compare(tab._name, scoreRankName, StringComparison.OrdinalIgnoreCase) == 0)
				return tab;
		}

		foreach(TabConfiguration tab in _tabs)
		{
			if(tab._name == _defaultTab)
				return tab;
		}

		return null;
	}

	private void LoadAvatarsForVisibleScores(TabConfiguration tab)
	{
		// Every leaderboard row in the tab is asked to load its avatar, passing false; non-row
		// elements such as the invite button are skipped.
		var localScores = tab.Elements.Where(item => item is LeaderboardItemDisplay).Cast<LeaderboardItemDisplay>();

		foreach(LeaderboardItemDisplay leaderboardItem in localScores)
		{
			leaderboardItem.LoadAvatar(false);
		}
	}

	public static void TryShowLeaderboard(ScoreType scoreType)
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			MessageBox.Show("PROMPT_LEADERBOARD_ERROR_MESSAGE_NO_INTERNET", "PROMPT_LEADERBOARD_ERROR_TITLE");
		}
		else
		{
			if(ScoreManager.instance.IsPlayerAuthenticated)
			{
				MenuPageManager.ShowMenu("Leaderboard", true, scoreType);
			}
			else
			{
				// One handler serves both the success and failure events. It removes itself from
				// both, so it runs once per sign-in attempt, and opens the page only if sign-in
				// succeeded.
				ScoreManager.OnPlayerAuthenticated += ScoreManager_OnPlayerAuthenticatedOrNotAuthenticated;
				ScoreManager.OnPlayerNotAuthenticated += ScoreManager_OnPlayerAuthenticatedOrNotAuthenticated;
				_tryShowLeaderboardScoreType = scoreType;
				ScoreManager.instance.AuthenticatePlayer();
			}
		}
	}

	/// <summary>
	/// Holds the requested score type between the sign-in request and its callback.
	/// </summary>
	private static ScoreType _tryShowLeaderboardScoreType;

	private static void ScoreManager_OnPlayerAuthenticatedOrNotAuthenticated()
	{
		ScoreManager.OnPlayerAuthenticated -= ScoreManager_OnPlayerAuthenticatedOrNotAuthenticated;
		ScoreManager.OnPlayerNotAuthenticated -= ScoreManager_OnPlayerAuthenticatedOrNotAuthenticated;
		
		if(ScoreManager.instance.IsPlayerAuthenticated)
			MenuPageManager.ShowMenu("Leaderboard", true, _tryShowLeaderboardScoreType);
	}
}
