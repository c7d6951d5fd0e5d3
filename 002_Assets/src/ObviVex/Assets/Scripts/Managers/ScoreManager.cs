/*
 * Keeps a per-ScoreType cache of current and high scores in step with an ordered list of score
 * handlers. The handler at index 0 serves as primary for authentication, player identity and
 * leaderboard loads. On Awake it loads high scores from every available handler and merges each
 * result into the cache. Once the last pending handler has answered, it pushes any higher cached
 * high score back to handlers that hold a lower one. Game code changes the cached score through
 * the Set, Increment and Decrement methods and calls TrySaveHighScore to send a new high score to
 * all handlers, reloading each one that accepts it. Results go out through static Action events,
 * and a coroutine downloads avatars into a per-player cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;
using UnityEngine;

public class ScoreManager : SingletonMonoBehaviour<ScoreManager>, ISylatroManager
{
	public ScoreManager()
	{
	}
	/// <summary>
	/// The identity properties read only the primary handler; with no handlers they give false or
	/// an empty string.
	/// </summary>
	public bool IsPlayerAuthenticated
	{
		get
		{
			return _iScoreHandlers.Length > 0 ? _iScoreHandlers[0].IsPlayerAuthenticated : false;
		}
	}
	public string PlayerId
	{
		get
		{
			return _iScoreHandlers.Length > 0 ? _iScoreHandlers[0].PlayerId : string.Empty;
		}
	}
	public string PlayerName
	{
		get
		{
			return _iScoreHandlers.Length > 0 ? _iScoreHandlers[0].PlayerName : string.Empty;
		}
	}
	public void SetupPreInstantiation()
	{
	}
	public bool CanBeInstantiated
	{
		get
		{
			return true;
		}
	}
	protected override void Awake()
	{
		base.Awake();
		ResetCacheScoresToZero();
		_iScoreHandlers = SylatroConfigurationAndroid.GetScoreHandlers();
		// Every ScoreType except None is requested from handlers, and this array also drives the
		// zero-filling of types a handler did not return.
		_highScoreTypes = ((ScoreType[])Enum.GetValues(typeof(ScoreType))).Where((item) =>
		{
			return item != ScoreType.None;
		}).ToArray();
		// The per-handler dictionaries are created before any handler is set up or loaded, because
		// the load callback indexes _scoreHandlerHighScores by handler and would throw for a
		// missing key.
		foreach (var iScoreHandler in _iScoreHandlers)
		{
			Log.Debug(this, "Loaded score handler of type {0} for system {1}", iScoreHandler.GetType().Name, iScoreHandler.ScoringSystem);
			_scoreHandlerHighScores.Add(iScoreHandler, new Dictionary<ScoreType, Score>(_highScoreTypes.Length));
		}
		foreach (var iScoreHandler in _iScoreHandlers)
		{
			iScoreHandler.Setup();
		}
		LoadHighScoresFromHandlers(autoAuthenticate: true);
	}
	/// <summary>
	/// With autoAuthenticate true, unauthenticated handlers are signed in before loading; with
	/// false they are skipped and not waited for.
	/// </summary>
	private void LoadHighScoresFromHandlers(bool autoAuthenticate)
	{
		if (_iScoreHandlers.Length == 0)
		{
			Log.Warning(this, "Unable to load high scores from handlers, none loaded");
		}
		else
		{
			Log.Debug(this, "Loading high scores from all {0} loaded score handlers", _iScoreHandlers.Length);
		}
		// The pending list is filled in its own pass before any load starts, so a handler that
		// answers synchronously cannot empty the list and trigger the sync while others are still
		// unqueued.
		_scoreHandlersYetToReturnHighScores.Clear();
		foreach (var iScoreHandler in _iScoreHandlers)
		{
			if (iScoreHandler.IsAvailable)
			{
				if (autoAuthenticate || iScoreHandler.IsPlayerAuthenticated)
				{
					_scoreHandlersYetToReturnHighScores.Add(iScoreHandler);
				}
			}
		}
		foreach (var iScoreHandler in _iScoreHandlers)
		{
			if (!iScoreHandler.IsAvailable)
			{
				Log.Warning(this, "Unable to load high scores from handler {0} for system {1}, it is not available", iScoreHandler.GetType().Name, iScoreHandler.ScoringSystem);
				continue;
			}
			if (iScoreHandler.IsPlayerAuthenticated)
			{
				LoadHighScoresFromHandler(iScoreHandler, null);
			}
			else if (autoAuthenticate)
			{
				AuthenticateUserAndLoadHighScoresFromHandler(iScoreHandler);
			}
			else
			{
				Log.Debug(this, "Not loading high scores from handler {0} for system {1}, user is not authenticated and we are not auto authenticating", iScoreHandler.GetType().Name, iScoreHandler.ScoringSystem);
			}
		}
	}
	/// <summary>
	/// Requests every high score type, merges the answers into the cache and records them as this
	/// handler's last known values. The callback also runs the back-sync when no handler is still
	/// pending.
	/// </summary>
	private void LoadHighScoresFromHandler(IScoreHandler scoreHandler, Action onCompleteCallback)
	{
		Log.Debug(this, "Loading high scores from handler {0} for system {1}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
		scoreHandler.LoadHighScores(_highScoreTypes, (loadedHighScores, failedHighScores) =>
		{
			Log.Debug(this, "Loaded high scores from handler {0} for system {1}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
			if (failedHighScores != null && failedHighScores.Count > 0)
			{
				foreach (var failedHighScore in failedHighScores)
				{
					Log.Warning(this, "Failed to load high scores for {0}: {1}", failedHighScore.Key, failedHighScore.Value);
					// Dropping the entry keeps the back-sync from comparing against a value this
					// handler failed to return.
					_scoreHandlerHighScores[scoreHandler].Remove(failedHighScore.Key);
				}
			}
			if (loadedHighScores != null)
			{
				// Example: if the handler returns only type A, a Score of type B with value 0 is
				// added, so a cached B high score of 120 later compares as higher and is pushed to
				// this handler.
				foreach (var missingScoreType in _highScoreTypes.Except(loadedHighScores.Select(item => { return item.ScoreType; })))
				{
					Log.Debug(this, "Found missing score type of {0} in handler {1} for system {2}, adding a zero score to trigger a sync", new object[] { missingScoreType, scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
					loadedHighScores.Add(new Score(missingScoreType, 0));
				}
				// When any earlier handler in the list supports ranks, this handler's ranks are
				// cleared before merging, so only the higher-priority ranks reach the cache.
				bool higherPriorityScoreHandlerSupportsScoreRanks = DoesAHigherPriorityScoreHandlerSupportScoreRanks(scoreHandler);
				foreach (Score highScore in loadedHighScores)
				{
					if (higherPriorityScoreHandlerSupportsScoreRanks && highScore.Ranks != null)
					{
						highScore.Ranks.Clear();
					}
					MergeHighScoreAndRanksIntoCache(highScore);
					_scoreHandlerHighScores[scoreHandler][highScore.ScoreType] = highScore;
				}
			}
			// Remove does nothing for a handler not in the list, so reloads after the startup
			// round find the list empty and run the back-sync again.
			_scoreHandlersYetToReturnHighScores.Remove(scoreHandler);
			if (_scoreHandlersYetToReturnHighScores.Count == 0)
			{
				SyncHighestHighScoreBackToHandlers();
			}
			onCompleteCallback.TryCall();
		});
	}
	/// <summary>
	/// Scans handlers in list order up to the given one. Example: with handlers [A, B, C] and only
	/// A supporting ranks, B and C get true and A gets false; a handler not in the list is checked
	/// against every handler.
	/// </summary>
	private bool DoesAHigherPriorityScoreHandlerSupportScoreRanks(IScoreHandler scoreHandler)
	{
		bool higherPriorityScoreHandlerSupportsScoreRanks = false;
		for (int i = 0; i < _iScoreHandlers.Length; i++)
		{
			if (_iScoreHandlers[i] == scoreHandler)
			{
				break;
			}
			if (_iScoreHandlers[i].SupportsScoreRanks)
			{
				higherPriorityScoreHandlerSupportsScoreRanks = true;
				break;
			}
		}
		return higherPriorityScoreHandlerSupportsScoreRanks;
	}
	/// <summary>
	/// For each cached score, compares its high score with each handler's last known value and
	/// saves the cached one wherever it is strictly higher. Equal values are only logged, and types
	/// the handler has no entry for are skipped.
	/// </summary>
	private void SyncHighestHighScoreBackToHandlers()
	{
		Log.Debug(this, "SyncHighestHighScoreBackToHandlers()");
		foreach (var score in _scores.Values)
		{
			if (score.IsHighScore)
			{
				continue;
			}
			foreach (var pair in _scoreHandlerHighScores)
			{
				Score scoreHandlerHighScore = null;
				if (pair.Value.TryGetValue(score.ScoreType, out scoreHandlerHighScore) && score.HighScore > scoreHandlerHighScore.Value)
				{
					var newHighScore = new Score(score.ScoreType, score.HighScore);
					Log.Debug(this, "Score handler {0} for system {1} has a lower than highest high score, updating with {2}", pair.Key.GetType().Name, pair.Key.ScoringSystem, newHighScore);
					SaveHighScoreToHandler(newHighScore, pair.Key, reloadHighScoresOnSuccess: true, onCompleteCallback: null);
					// The saved entry is dropped here; the reload that follows a successful save
					// records the handler's new value.
					pair.Value.Remove(scoreHandlerHighScore.ScoreType);

				}
				else if (scoreHandlerHighScore != null && scoreHandlerHighScore.Value == score.HighScore)
				{
					Log.Debug(this, "Score handler {0} for system {1} and score type {2} is up to date with a value of {3}", pair.Key.GetType().Name, pair.Key.ScoringSystem, score.ScoreType, score.HighScore);
				}
			}
		}
	}
	/// <summary>
	/// A failed authentication still removes the handler from the pending list, so the back-sync
	/// runs once the remaining handlers answer instead of waiting on this one.
	/// </summary>
	private void AuthenticateUserAndLoadHighScoresFromHandler(IScoreHandler scoreHandler)
	{
		Log.Debug(this, "Authenticating silently with score handler {0} for system {1}, then syncing...", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
		scoreHandler.AuthenticatePlayer(true, () =>
		{
			Log.Debug(this, "Authenticated with score handler {0} for system {1}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
			LoadHighScoresFromHandler(scoreHandler, null);
		}, (message) =>
		{
			Log.Warning(this, "Unable to load high scores from score handler {0} for system {1}, failed to authenticate: {2}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem, message });
			_scoreHandlersYetToReturnHighScores.Remove(scoreHandler);
			if (_scoreHandlersYetToReturnHighScores.Count == 0)
			{
				SyncHighestHighScoreBackToHandlers();
			}
		});
	}
	/// <summary>
	/// Only types already in the cache are touched. Each entry is rebuilt by MergeScores with null
	/// where the merge path passes the cached entry, and each result is announced through
	/// OnScoreUpdated.
	/// </summary>
	private void ResetCacheScoresToZero()
	{
		// Taking a snapshot of the keys lets the loop assign into _scores while it walks a fixed
		// list.
		foreach (var scoreType in _scores.Keys.ToArray())
		{
			EnsureScoreExistsInDictionary(scoreType);
			_scores[scoreType] = CurrentScore.MergeScores(scoreType, null, _scores[scoreType], PlayerId, PlayerName);
			OnScoreUpdated.TryCall(_scores[scoreType]);
		}
	}
	/// <summary>
	/// A type seen for the first time gets a cache entry merged from null and the handler's score.
	/// </summary>
	private void MergeHighScoreAndRanksIntoCache(Score highScore)
	{
		CurrentScore currentScore = null;
		CurrentScore mergedScore = null;
		Log.Debug(this, "Attempting to merge high score into cache: {0}", new object[] { highScore });
		if (_scores.TryGetValue(highScore.ScoreType, out currentScore))
		{
			Log.Debug(this, "Found local high score {0}", new object[] { currentScore });
			mergedScore = CurrentScore.MergeScores(highScore.ScoreType, currentScore, highScore, this.PlayerId, PlayerName);
			Log.Debug(this, "Merged high scores to form {0}", new object[] { mergedScore });
		}
		else
		{
			mergedScore = CurrentScore.MergeScores(highScore.ScoreType, null, highScore, this.PlayerId, PlayerName);
			Log.Debug(this, "No local high score existed created new high score {0}", new object[] { mergedScore });
		}
		_scores[highScore.ScoreType] = mergedScore;
	}
	private void SaveHighScoreToHandlers(Score highScore)
	{
		if (_iScoreHandlers.Length == 0)
		{
			Log.Warning(this, "Unable to save high scores to handlers, none loaded");
		}
		else
		{
			Log.Debug(this, "Saving high score of type {0} and value {1} to all {2} loaded score handlers", highScore.ScoreType, highScore.Value, _iScoreHandlers.Length);
		}
		foreach (var iScoreHandler in _iScoreHandlers)
		{
			SaveHighScoreToHandler(highScore, iScoreHandler, reloadHighScoresOnSuccess: true, onCompleteCallback: null);
		}
	}
	/// <summary>
	/// With reloadHighScoresOnSuccess set, the completion callback is handed to the reload and runs
	/// after it. A failed save is logged and still completes the callback, so a caller waiting on
	/// it is not stalled.
	/// </summary>
	private void SaveHighScoreToHandler(Score highScore, IScoreHandler scoreHandler, bool reloadHighScoresOnSuccess, Action onCompleteCallback)
	{
		scoreHandler.SaveHighScore(highScore, () =>
		{
			Log.Debug(this, "Successfully saved high score to handler {0} for system {1}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
			if (reloadHighScoresOnSuccess)
			{
				LoadHighScoresFromHandler(scoreHandler, onCompleteCallback);
			}
			else
			{
				onCompleteCallback.TryCall();
			}
		}, (errorMessage) =>
		{
			Log.Debug(this, "Failed to save high score to handler {0} for system {1}: {2}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem, errorMessage });
			onCompleteCallback.TryCall();
		});
	}
	/// <summary>
	/// Pushes every cached high score to the handler and reloads from it only after all saves have
	/// answered, so the reload sees the values just pushed.
	/// </summary>
	private void SyncHighScoresWithHandler(IScoreHandler scoreHandler, Action onCompleteCallback)
	{
		Log.Debug(this, "Syncing high scores with handler {0} for system {1}...", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
		SaveHighScoresToHandler(scoreHandler, () =>
		{
			LoadHighScoresFromHandler(scoreHandler, () =>
			{
				Log.Debug(this, "Finished syncing high scores with handler {0} for system {1}", new object[] { scoreHandler.GetType().Name, scoreHandler.ScoringSystem });
				onCompleteCallback.TryCall();
			});
		});
	}
	/// <summary>
	/// Counts down one per finished save, whether it succeeded or failed. Example: three cached
	/// scores give a count of 3, and the callback fires when the third save answers. The callback
	/// is cleared before it runs so it fires once, and an empty cache completes at once.
	/// </summary>
	private void SaveHighScoresToHandler(IScoreHandler scoreHandler, Action onCompleteCallback)
	{
		int scoresLeftToSave = _scores.Count;
		if (scoresLeftToSave == 0) onCompleteCallback.TryCall();
		Action trySaveNextScore = () =>
		{
			if (--scoresLeftToSave == 0)
			{
				var callback = onCompleteCallback;
				onCompleteCallback = null;
				callback.TryCall();
			}
		};
		foreach (var curentScore in _scores.Values)
		{
			SaveHighScoreToHandler(new Score(curentScore.ScoreType, curentScore.HighScore), scoreHandler, reloadHighScoresOnSuccess: false, onCompleteCallback: trySaveNextScore);
		}
	}
	/// <summary>
	/// Uses only the primary handler and passes false to AuthenticatePlayer, where the startup path
	/// passes true. Outcomes that need no handler call are raised on the next frame, after this
	/// method returns.
	/// </summary>
	public void AuthenticatePlayer()
	{
		if (_iScoreHandlers.Length == 0)
		{
			Log.Error(this, "Unable to authenticate player with primary score handler, none exists");
			this.CallNextFrame(OnPlayerNotAuthenticated);
		}
		else if (!_iScoreHandlers[0].IsPlayerAuthenticated)
		{
			_iScoreHandlers[0].AuthenticatePlayer(false, () =>
			{
				// OnPlayerAuthenticated is raised straight away, without waiting for this
				// save-then-reload sync to finish.
				SyncHighScoresWithHandler(_iScoreHandlers[0], () =>
				{
				});
				OnPlayerAuthenticated.TryCall();
			}, (error) =>
			{
				Log.Error(this, "Failed to authenticate player with score handler {0} and system {1}. {2}", new object[] { _iScoreHandlers[0].GetType().Name, _iScoreHandlers[0].ScoringSystem, error });
				OnPlayerNotAuthenticated.TryCall();
			});
		}
		else
		{
			this.CallNextFrame(() => OnPlayerAuthenticated.TryCall());
		}
	}
	public CurrentScore GetScore(ScoreType scoreType)
	{
		return CurrentScore.MakeCopy(GetLocalScore(scoreType));
	}
	/// <summary>
	/// The setters change the cached entry in place and pass that same instance to OnScoreUpdated.
	/// </summary>
	public void SetScoreValue(ScoreType scoreType, long newScore)
	{
		var currentScore = GetLocalScore(scoreType);
		currentScore.SetValue(newScore);
		OnScoreUpdated.TryCall(currentScore);
	}
	public void IncrementScoreValue(ScoreType scoreType, long increment)
	{
		var currentScore = GetLocalScore(scoreType);
		currentScore.IncrementValue(increment);
		OnScoreUpdated.TryCall(currentScore);
	}
	public void DecrementScoreValue(ScoreType scoreType, long decrement, bool allowNegativeValues)
	{
		var currentScore = GetLocalScore(scoreType);
		// Example: a value of 5 minus 8 gives -3, which becomes 0 unless allowNegativeValues is
		// true.
		long newValue = currentScore.Value - decrement;
		if (!allowNegativeValues && newValue < 0)
		{
			newValue = 0;
		}
		currentScore.SetValue(newValue);
		OnScoreUpdated.TryCall(currentScore);
	}
	/// <summary>
	/// Returns false without touching handlers when the cached entry is not a high score. Otherwise
	/// it sends the entry to every handler and replaces the cache entry with the entry merged with
	/// itself under the current player id and name.
	/// </summary>
	public bool TrySaveHighScore(ScoreType scoreType)
	{
		var currentScore = GetLocalScore(scoreType);
		if (!currentScore.IsHighScore)
		{
			Log.Debug(this, "Not saving non-highscore: {0}", new object[] { currentScore });
			return false;
		}
		SaveHighScoreToHandlers(currentScore);
		_scores[scoreType] = CurrentScore.MergeScores(scoreType, currentScore, currentScore, this.PlayerId, this.PlayerName);
		return true;
	}
	public virtual void Reset()
	{
		ResetCacheScoresToZero();
	}
	/// <summary>
	/// Picks the first handler in list order that can show leaderboards and is available. With none
	/// it returns quietly, and a failed authentication shows nothing.
	/// </summary>
	public void ShowLeaderboard(ScoreType scoreType)
	{
		var scoreHandler = _iScoreHandlers.Where(item => item.CanShowLeaderboard && item.IsAvailable).FirstOrDefault();
		if (scoreHandler == null)
		{
			return;
		}
		if (!scoreHandler.IsPlayerAuthenticated)
		{
			scoreHandler.AuthenticatePlayer(false, () =>
			{
				scoreHandler.ShowLeaderboard(scoreType);
			}, (message) =>
			{

			});
		}
		else
		{
			scoreHandler.ShowLeaderboard(scoreType);
		}
	}
	/// <summary>
	/// Only the primary handler is asked. If it is missing, unavailable or unauthenticated, the
	/// failure event is raised on the next frame with the generic message key.
	/// </summary>
	public void LoadLeaderboardScores(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope)
	{
		bool FAILED = false;
		if (_iScoreHandlers.Length == 0 || !_iScoreHandlers[0].IsAvailable)
		{
			Log.Error(this, "No primary score handler was found or it is unavailable found that can get leaderboard data and had an authenticated user");
			FAILED = true;
		}
		else if (!_iScoreHandlers[0].IsPlayerAuthenticated)
		{
			Log.Error(this, "Failed to load leaderboard scores for handler {0} and system {1}. The player is not authenticated.", new object[] { _iScoreHandlers[0].GetType().Name, _iScoreHandlers[0].ScoringSystem });
			FAILED = true;
		}
		if (!FAILED)
		{
			// On success, the local player's row is appended when missing before listeners get the
			// list.
			_iScoreHandlers[0].LoadLeaderboardScores(scoreType, scoreRankType, scoreTimeScope, (leaderboardScores) =>
			{
				TryAddLocalScoreToLeaderboardScores(leaderboardScores, scoreType);
				OnLoadLeaderboardScoresSuccess.TryCall(scoreType, scoreRankType, scoreTimeScope, leaderboardScores);
			}, (errorMessage) =>
			{
				Log.Error(this, "Failed to load leaderboard scores for handler {0} and system {1}. {2}", new object[] { _iScoreHandlers[0].GetType().Name, _iScoreHandlers[0].ScoringSystem, errorMessage });
				OnLoadLeaderboardScoresFailed.TryCall(scoreType, scoreRankType, scoreTimeScope, "PROMPT_LEADERBOARD_ERROR_MESSAGE_GENERIC");
			});
		}
		else
		{
			this.CallNextFrame(() =>
			{
				OnLoadLeaderboardScoresFailed.TryCall(scoreType, scoreRankType, scoreTimeScope, "PROMPT_LEADERBOARD_ERROR_MESSAGE_GENERIC");
			});
		}
	}
	private const string AVATAR_FACEBOOK_URL = "https://graph.facebook.com/{0}/picture?width={1:N0}&height={2:N0}";
	public static Action<ScoreType, ScoreRankType, ScoreTimeScope, List<Score>> OnLoadLeaderboardScoresSuccess;
	public static Action<ScoreType, ScoreRankType, ScoreTimeScope, string> OnLoadLeaderboardScoresFailed;
	public static Action<string, Texture2D> OnAvatarLoaded;
	public static Action<string> OnAvatarNotLoaded;
	public static Action<CurrentScore> OnScoreUpdated;
	public static Action OnPlayerAuthenticated;
	public static Action OnPlayerNotAuthenticated;
	private bool _primaryScoreHandlerSupportsRanks;
	private IScoreHandler[] _iScoreHandlers;
	private ScoreType[] _highScoreTypes;
	/// <summary>
	/// Cached avatars by player id; a null value records an image judged invalid.
	/// </summary>
	private Dictionary<string, Texture2D> _avatarsLoaded = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Player ids with a download in flight; LoadAvatar ignores repeat requests for these.
	/// </summary>
	private List<string> _avatarsLoading = new List<string>();
	/// <summary>
	/// Last known high score per type for each handler, used by the back-sync comparison.
	/// </summary>
	private Dictionary<IScoreHandler, Dictionary<ScoreType, Score>> _scoreHandlerHighScores = new Dictionary<IScoreHandler, Dictionary<ScoreType, Score>>();
	/// <summary>
	/// Handlers whose startup load has not answered yet; the back-sync waits for this list to
	/// empty.
	/// </summary>
	private List<IScoreHandler> _scoreHandlersYetToReturnHighScores = new List<IScoreHandler>();
	/// <summary>
	/// The merged cache of current and high scores per type, filled on demand with zero entries.
	/// </summary>
	private Dictionary<ScoreType, CurrentScore> _scores = new Dictionary<ScoreType, CurrentScore>();
	/// <summary>
	/// A cached texture is reused only when it is at least as large as requested in both
	/// dimensions, and a smaller one is downloaded again. A cached null reports failure without a
	/// download, and with no network the failure event is raised at once.
	/// </summary>
	public void LoadAvatar(string playerId, Vector2 dimensions)
	{
		if (_avatarsLoading.Contains(playerId))
		{
			return;
		}
		Texture2D avatarTexture = null;
		if (_avatarsLoaded.TryGetValue(playerId, out avatarTexture))
		{
			if (avatarTexture != null && avatarTexture.width >= dimensions.x && avatarTexture.height >= dimensions.y)
			{
				OnAvatarLoaded.TryCall(playerId, avatarTexture.Duplicate());
				return;
			}
			else if (avatarTexture == null)
			{
				OnAvatarNotLoaded.TryCall(playerId);
				return;
			}
		}
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OnAvatarNotLoaded.TryCall(playerId);
			return;
		}
		StartCoroutine(LoadAvatarCoroutine(playerId, dimensions, 3));
	}
	/// <summary>
	/// The retry count includes the first attempt. Starting at 3, a failure leaves 2 and retries,
	/// another leaves 1 and retries, and a third gives up, so at most three downloads are made.
	/// </summary>
	private System.Collections.IEnumerator LoadAvatarCoroutine(string playerId, Vector2 dimensions, int retrysLeft)
	{
		_avatarsLoading.Add(playerId);
		// Only the text after the first colon is used as the id: "abc:123" becomes "123", and an
		// id without a colon is used whole.
		string facebookId = playerId.IndexOf(':') > -1 ? playerId.Substring(playerId.IndexOf(':') + 1) : playerId;
		string url = string.Format(AVATAR_FACEBOOK_URL, facebookId, dimensions.x, dimensions.y);
		WWW request = new WWW(url);
		yield return request;
		// The id leaves the in-flight list before the result is handled, so a retry started below
		// can add it back.
		_avatarsLoading.Remove(playerId);
		if (string.IsNullOrEmpty(request.error))
		{
			var texture = request.texture;
			// An 8 by 8 result is treated as invalid: null is cached for the player, and the
			// texture is destroyed.
			bool invalidTexture = texture.width == 8 && texture.height == 8;
			_avatarsLoaded[playerId] = invalidTexture ? null : texture;
			if (!invalidTexture)
			{
				OnAvatarLoaded.TryCall(playerId, texture.Duplicate());
			}
			else
			{
				Log.Error(this, "Avatar for url is an invalid image {0}, {1}", url, request.error);
				DestroyImmediate(texture);
				OnAvatarNotLoaded.TryCall(playerId);
			}
		}
		else
		{
			if (--retrysLeft > 0)
			{
				StartCoroutine(LoadAvatarCoroutine(playerId, dimensions, retrysLeft));
			}
			else
			{
				Log.Error(this, "Failed to download avatar from {0}, {1}", url, request.error);
				OnAvatarNotLoaded.TryCall(playerId);
			}
		}
	}
	/// <summary>
	/// Matches rows by the current PlayerId. When none matches, it appends a row built from the
	/// cached high score and its global and friend ranks, and returns true only when it added a
	/// row.
	/// </summary>
	private bool TryAddLocalScoreToLeaderboardScores(List<Score> loadLeaderboardScores, ScoreType scoreType)
	{
		bool foundLocalUser = loadLeaderboardScores.Where(item => item.PlayerId == PlayerId).Count() > 0;
		if (!foundLocalUser)
		{
			var localScore = GetLocalScore(scoreType);
			var localLeaderboardScore = new Score(scoreType, localScore.HighScore, PlayerId, PlayerName);
			localLeaderboardScore.SetRank(ScoreRankType.Global, localScore.GetRank(ScoreRankType.Global));
			localLeaderboardScore.SetRank(ScoreRankType.Friend, localScore.GetRank(ScoreRankType.Friend));
			loadLeaderboardScores.Add(localLeaderboardScore);
		}
		return !foundLocalUser;
	}
	/// <summary>
	/// Creates a zero entry for an unseen type, so this lookup never misses.
	/// </summary>
	protected CurrentScore GetLocalScore(ScoreType scoreType)
	{
		EnsureScoreExistsInDictionary(scoreType);
		return _scores[scoreType];
	}
	private void EnsureScoreExistsInDictionary(ScoreType scoreType)
	{
		if (!_scores.ContainsKey(scoreType))
		{
			_scores.Add(scoreType, new CurrentScore(scoreType, 0, 0));
		}
	}
}
