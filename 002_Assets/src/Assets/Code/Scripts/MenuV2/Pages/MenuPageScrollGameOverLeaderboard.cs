/*
 * Builds the game-over friends leaderboard: a short list of friends' scores around the player's
 * entry, or a "Connect" tab when the player is not signed in. Each time the Friend tab is shown,
 * the list is rebuilt from the cached friends leaderboard. The player's cached entry is replaced
 * with their latest best score, then the list is re-sorted, re-ranked and cut to a screen-sized
 * window. The connect button authenticates, refreshes that cache and then switches to the Friend
 * tab. While it waits, the page swaps the connect message for an animated loading message, and
 * swaps back if sign-in fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class MenuPageScrollGameOverLeaderboard : MenuPageScrollableTabbed
{
	public LeaderboardItemDisplay _leaderboardItemDisplayPrefab;
	public ButtonInviteFriends _buttonInviteFriends;
	public MenuPageButton _buttonLeaderboard;
	public GameObject _loadingMessage;
	public UILabel _loadingMessageLabel;
	public GameObject _connectMessage;

	private List<Score> _scores = new List<Score>();
	private bool _hasInisitalizedScoreManagerEvents;
	bool _scoresLoading;

	protected override void Initialize()
	{
		UIRoot.GetPixelSizeAdjustment(null);
		// One third of the camera's pixel height, scaled by the root's pixel size adjustment into
		// UI units.
		float y = NGUITools.FindCameraForLayer(gameObject.layer).pixelHeight / 3f * UIRoot.pixelSizeAdjustment;

		_loadingMessage.transform.SetLocalPosition(float.PositiveInfinity, y, float.PositiveInfinity);
		// The y is read back after positioning so the connect message sits exactly where the
		// loading message does, letting the two swap in place.
		y = _loadingMessage.transform.localPosition.y;
		_connectMessage.transform.SetLocalPosition(float.PositiveInfinity, y, float.PositiveInfinity);

		_scoresLoading = false;
		_draggableScrollPanel.onDragFinished += DraggableScrollPanel_OnDrag;
		// The default tab is set before base.Initialize(): the Friend tab when the player is
		// signed in, otherwise Connect.
		_defaultTab =  ScoreManager.instance.IsPlayerAuthenticated? "Friend": "Connect";
		base.Initialize();
	}

	void DraggableScrollPanel_OnDrag()
	{
		LoadAvatarsForTabScores(CurrentTab, false);
	}

	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		_loadingMessage.SetActive(false);
	}

	protected override void OnAfterShow(MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);
	}

	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		_scores.Clear();
		_scoresLoading = false;
		// Only the Friend tab holds generated rows, so it is emptied on hide and rebuilt from the
		// cache on the next show.
		GetTabConfiguration("Friend").DestroyAllElements();
	}

	protected override void OnBeforeTabShow(TabConfiguration tab)
	{
		base.OnBeforeTabShow(tab);

		if (tab._name == "Friend")
		{
			_buttonInviteFriends.gameObject.SetActive(true);
			_buttonLeaderboard.gameObject.SetActive(true);
			_loadingMessage.SetActive(false);
			// The window is rebuilt from the cache on every Friend tab show, so a score from the
			// round just played appears even if the cache is older.
			_scores = GetUpdatedCachedFriendsLeaderboard();
			DisplayScoresForTab(tab, ScoreRankType.Friend, _scores);
			LoadAvatarsForTabScores(tab, true);
		}
		else
		{
			_buttonInviteFriends.gameObject.SetActive(false);
			_buttonLeaderboard.gameObject.SetActive(false);
		}
	}

	protected override void OnAfterTabShow(TabConfiguration tab)
	{
		base.OnAfterTabShow(tab);

		// Dragging is switched off once a tab is shown, since the list holds at most
		// GetMaxScores() rows.
		_draggableScrollPanel.enabled = false;
	}

	private void DisplayScoresForTab(TabConfiguration tab, ScoreRankType scoreRankType, List<Score> scores)
	{
		// Rows alternate colours starting with the odd colour: odd, even, odd, and so on.
		bool oddColor = true;
		foreach(Score score in scores)
		{
			AddScoreItemToTab(tab, score, scoreRankType, oddColor);
			oddColor = !oddColor;
		}

		tab.RecalculateHeight(this);
		RepositionTabElements(tab);
		SetupCollidersToDragContents();
	}

	private void ButtonLeaderboard_Click()
	{
		MenuPageScrollLeaderboard.TryShowLeaderboard(ScoreType.Points);
	}

	private void ButtonNext_Click()
	{
		MenuPageManager.ShowMenu("GameOver", false, null);
	}

	private void ButtonConnectFacebook_Click()
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			MessageBox.Show("PROMPT_LEADERBOARD_ERROR_MESSAGE_NO_INTERNET", "PROMPT_LEADERBOARD_ERROR_TITLE");
		}
		else
		{
			ShowLoadingMessage();

			// Sign-in and cache refresh are chained; a failed sign-in becomes a faulted task
			// carrying its exception, so Unwrap yields one task that is handled once on the main
			// thread.
			ScoreManager.instance.AuthenticatePlayerAsync().ContinueWith(t =>
			{
				if(t.IsSuccessful())
				{
					_loadingMessageLabel.LocalizeText("PROMPT_GETTING_SCORES");
					return ZombitsuScoreManager.instance.FriendsLeaderboardCache.RefreshAsync();
				}
				else
					return TaskExtensions.FromException<List<Score>>(t.Exception);
			}, TaskContinuationOptions.ExecuteSynchronously).Unwrap().ContinueWithInForeground(t =>
			{
				// The page may have been hidden while the network calls ran; in that case the
				// result is dropped.
				if(!IsShowing)
					return;

				if(t.IsSuccessful())
				{
					ChangeTab("Friend");
				}
				else if(ScoreManager.instance.IsPlayerAuthenticated)
				{
					var errorMessage = t.GetErrorMessage();
					MessageBox.Show(errorMessage, "PROMPT_LEADERBOARD_ERROR_TITLE", 
					                MessageBoxButtonStyle.Ok, result => ButtonNext_Click());
				}
				else
				{
					var errorMessage = t.GetErrorMessage();
					MessageBox.Show(errorMessage, "PROMPT_LEADERBOARD_ERROR_TITLE", 
						MessageBoxButtonStyle.Ok, result => HideLoadingMessage());
				}
			});
		}
	}

	private void ShowLoadingMessage()
	{
		// The loading message starts at zero scale. Over 0.6 s, the connect message shrinks for
		// 0.3 s, the two swap active states, then the loading message grows for 0.3 s.
		_loadingMessage.transform.localScale = Vector3.zero;
		_loadingMessageLabel.LocalizeText("PROMPT_CONNECTING");

		var fadeOut = new GoTweenChain();
		var tweenOut = _connectMessage.transform.LocalScaleTo(0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
		tweenOut.setOnCompleteHandler(a =>
		{
			_loadingMessage.SetActive(true);
			_connectMessage.SetActive(false);
		});
		fadeOut.append(tweenOut);
		fadeOut.append(_loadingMessage.transform.LocalScaleTo(0.3f, Vector3.one, false, false, GoEaseType.BackOut));
		fadeOut.play();
	}

	private void HideLoadingMessage()
	{
		_connectMessage.transform.localScale = Vector3.zero;
		var fadeOut = new GoTweenChain();
		var tweenOut = _loadingMessage.transform.LocalScaleTo(0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
		tweenOut.setOnCompleteHandler(a =>
		{
			_connectMessage.SetActive(true);
			_loadingMessage.SetActive(false);
		});
		fadeOut.append(tweenOut);
		fadeOut.append(_connectMessage.transform.LocalScaleTo(0.3f, Vector3.one, false, false, GoEaseType.BackOut));
		fadeOut.play();
	}

	private LeaderboardItemDisplay AddScoreItemToTab(TabConfiguration tab, Score score, ScoreRankType scoreRankType, bool oddColor)
	{
		var item = AddElementToTab<LeaderboardItemDisplay>(tab, _leaderboardItemDisplayPrefab);
		item.Initialize(_scrollContentPanel, score, scoreRankType, oddColor);

		return item;
	}

	private void LoadAvatarsForTabScores(TabConfiguration tab, bool loadIfInvisible)
	{
		tab.Elements.Where(i => i is LeaderboardItemDisplay).ForEach(i =>
	    {
			(i as LeaderboardItemDisplay).LoadAvatar(true);
	    });
	}

	private MenuPageScrollableTabbed.TabConfiguration GetTabForScoreRankType(ScoreRankType scoreRankType)
	{
		string scoreRankName = scoreRankType.ToString();
		foreach(MenuPageScrollableTabbed.TabConfiguration tab in _tabs)
		{
			// Tab names are matched case-insensitively to the enum name, falling back to the
			// default tab, then to null.
			if(string.Compare(tab._name, scoreRankName, StringComparison.OrdinalIgnoreCase) == 0)
				return tab;
		}

		foreach(MenuPageScrollableTabbed.TabConfiguration tab in _tabs)
		{
			if(tab._name == _defaultTab)
				return tab;
		}

		return null;
	}

	private int GetMaxScores()
	{
		Vector2 aspectRatio = DisplayMetrics.GetAspectRatio(DisplayMetrics.DisplayMetricsType.Hard, true);

		// Row count depends on exact aspect ratio: 16:10 and 4:3 give 9 rows; 16:9, 3:2 and any
		// other ratio give 7.
		if(aspectRatio == new Vector2(16, 9))
			return 7;
		else if(aspectRatio == new Vector2(16, 10))
			return 9;
		else if(aspectRatio == new Vector2(3, 2))
			return 7;
		else if(aspectRatio == new Vector2(4, 3))
			return 9;
		else
			return 7;
	}

	private List<Score> GetUpdatedCachedFriendsLeaderboard()
	{
		ScoreType context = ScoreType.Points;

		// Get the cached score list
		var scores = ZombitsuScoreManager.instance.FriendsLeaderboardCache.GetLeaderboard();

		// With no cached leaderboard, the Friend tab shows no rows.
		if(null == scores)
		{
			Log.Warning(this, "No cached scores were found...");
			return new List<Score>();
		}

		// Remove the player's score
		Score playerScore = scores.FirstOrDefault(s => s.PlayerId == ScoreManager.instance.PlayerId);
		// If the player has no cached entry, playerScore is null and Remove leaves the list
		// unchanged.
		scores.Remove(playerScore);

		// Get the most recent high score
		CurrentScore currentScore = ScoreManager.instance.GetScore(ScoreType.Points);

		// Creat a new score and add it
		Score newPlayerScore = new Score(context, Math.Max(currentScore.Value, currentScore.HighScore), ScoreManager.instance.PlayerId, ScoreManager.instance.PlayerName);
		scores.Add(newPlayerScore);

		// Sort the scores
		scores.Sort(new PropertyComparer<Score, long>(s => s.Value, PropertyComparer<Score, long>.SortMethod.Descending));

		// Set the ranks
		int rank = 1;
		// Ranks are given from 1 in the sorted, highest-first order, so the player's rank is their
		// 1-based position.
		scores.ForEach(s => s.SetRank(ScoreRankType.Friend, new ScoreRank(rank++)));

		// Determine the score range to be displayed
		int maxScores = GetMaxScores();
		bool displayScoresCenteredAroundPlayerScore = true;

		if(displayScoresCenteredAroundPlayerScore)
		{
			int playerRank = newPlayerScore.GetRank(ScoreRankType.Friend).Value;
			// The window starts maxScores places before the player's rank, or at 0 if the rank is
			// below maxScores. Example with maxScores 7 and 12 scores: rank 10 gives start 3, so
			// ranks 4–10 show with the player last; rank 7 gives start 0, so ranks 1–7 show.
			playerRank = playerRank > maxScores - 1 ? playerRank - maxScores : 0;
			// The window is clipped at the end of the list: with 4 scores and start 0, only 4 rows
			// are taken.
			int scoresToDisplay = playerRank + maxScores > scores.Count ? scores.Count - playerRank : maxScores;

			scores = scores.GetRange(playerRank, scoresToDisplay);
		}
		else
		{
			scores = scores.Take(maxScores).ToList();

			bool playerScoreVisible = newPlayerScore.GetRank(ScoreRankType.Friend).Value <= maxScores;

			if(!playerScoreVisible)
				scores[maxScores - 1] = newPlayerScore;
		}
		
		return scores;
	}
}
