/*
 * Implements the score handler on top of Parse cloud functions, with Facebook as the identity
 * source: a player counts as authenticated only when a Facebook login and a Parse user both exist.
 * Authentication is a chain: Facebook login first, then a cloud sign-up that turns the Facebook
 * token into a Parse session. The caller's callbacks are held in fields until
 * AuthenticatePlayer_CleanUpAndCallBack delivers exactly one outcome. High-score loads and saves
 * first wait for Facebook user data, then go through an in-memory per-type cache that keeps the
 * highest value seen and expires on a timer. Leaderboard loads skip that cache and reuse
 * competitor counts from the last user high-score response.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using Parse;
using Ionic.Zlib;

using Task = System.Threading.Tasks.Task;

public class ScoreHandlerParse : IScoreHandler
{
    #region Fields
    /// <summary>
    /// Passed to Timer.StartNew each time a score enters the cache, so expiry counts from the
    /// latest cache write, not from the first load.
    /// </summary>
    private const float
        SCORE_CACHE_TIMEOUT = 3600; // 1 hour

    /// <summary>
    /// Pending callbacks of a non-silent AuthenticatePlayer call, held until
    /// AuthenticatePlayer_CleanUpAndCallBack clears them; a later non-silent call made before
    /// completion overwrites them.
    /// </summary>
    private System.Action
        _authenticatePlayer_PlayerAuthenticatedCallback;
    private System.Action<string>
        _authenticatePlayer_PlayerNotAuthenticatedCallback;

    /// <summary>
    /// Holds one Score per ScoreType, always the highest value seen by TrySaveHighScoresToCache,
    /// whether it came from a local save or a Parse response.
    /// </summary>
    private Dictionary<ScoreType, Score>
        _scoreCache = new Dictionary<ScoreType, Score>();
    /// <summary>
    /// Totals of global and friend competitors, -1 until a user high-score response supplies
    /// GlobalCount or FriendCount; leaderboard ranks are built with whichever value was last
    /// stored.
    /// </summary>
    private int
        _scoreFriendCompetitors = -1,
        _scoreGlobalCompetitors = -1;
    /// <summary>
    /// Starts with a zero duration; while the cache is also empty, any nonempty load request fails
    /// the key check, so the first load goes to Parse.
    /// </summary>
    private ZensaLor.Timer
        _scoreCacheTimer = ZensaLor.Timer.StartNew(0f);

    /// <summary>
    /// Set by a fresh Facebook login or by a reload that LoadLeaderboardScores requests; until then
    /// leaderboard loads force one user-data reload.
    /// </summary>
    private bool _hasReloadedFacebookUserDataThisSession = false;
    #endregion

    #region IScoreHandler Implementation

    public ScoringSystem ScoringSystem
    {
        get { return ScoringSystem.Parse; }
    }
    public bool ShouldLoadHandler
    {
        get { return true; }
    }
    public bool CanShowLeaderboard
    {
        get { return false; }
    }
    public bool CanLoadGetLeaderboardScores
    {
        get { return true; }
    }
    public bool IsAvailable
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }
    public bool IsPlayerAuthenticated
    {
        // Both halves are needed: a Facebook login without a Parse user, or a leftover Parse user
        // without a Facebook login, both count as unauthenticated.
        get { return (FacebookSylatroManager.IsUserLoggedIn && ParseUser.CurrentUser != null); }
    }

    public string PlayerId
    {
        get { return IsPlayerAuthenticated ? ParseUser.CurrentUser.Username : string.Empty; }
    }
    public string PlayerName
    {
        get { return IsPlayerAuthenticated ? ParseUser.CurrentUser.Get<string>("name") : string.Empty; }
    }

    public bool SupportsScoreRanks
    {
        get { return true;}
    }

    public void Setup() {}
    public void Teardown() {}

    public void AuthenticatePlayer(bool silent, System.Action playerAuthenticatedCallback, System.Action<string> playerNotAuthenticatedCallback)
    {
        Log.Debug(this, "AuthenticatePlayer(silent: {0})", silent);

        // If the player is already authenticated, call back immediately
        if (IsPlayerAuthenticated)
        {
            Log.Debug(this, "Player is already authenticated");
            // Even the immediate answer is deferred to the next frame, so callers get their
            // callback after AuthenticatePlayer returns on every path.
            ZensaLor.ActionUtils.CallNextFrame(this, playerAuthenticatedCallback);

            return;
        }

        // If we tried to authenticate silently and weren't able to, call back only failure callback
        if (silent)
        {
            // Silent mode never starts a login, so an unauthenticated player always gets the
            // failure callback here.
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall(playerNotAuthenticatedCallback, "Silent authentication unsupported"));

            return;
        }

        _authenticatePlayer_PlayerAuthenticatedCallback = playerAuthenticatedCallback;
        _authenticatePlayer_PlayerNotAuthenticatedCallback = playerNotAuthenticatedCallback;

        // Facebook logged out: log in there first and let the success handler decide whether Parse
        // still needs a session. Facebook logged in but not authenticated: the Parse user is
        // missing, so only the Parse sign-up runs.
        if (!FacebookSylatroManager.IsUserLoggedIn)
        {
            // If our parse user is still valid, log into facebook, otherwise log into facebook and parse
            AuthenticatePlayer_LoginToFacebook();
        }
        else
        {
            // Otherwise just log into parse
            AuthenticatePlayer_LoginToParse();
        }
    }

    /// <summary>
    /// Single exit of the authentication chain, also subscribed as the Facebook login-failure
    /// handler; a null error means success and any other string is passed to the failure callback.
    /// </summary>
    private void AuthenticatePlayer_CleanUpAndCallBack(string error = null)
    {
        Log.Debug(this, "AuthenticatePlayer_CleanUpAndCallBack(error: {0})", error.ToStringOrNullString());

        // Unsubscribes both login handlers on every exit, so a later Facebook login does not
        // re-enter this chain.
        FacebookSylatroManager.OnLoginSuccess -= AuthenticatePlayer_FacebookSylatroWrapper_OnLoginSuccess;
        FacebookSylatroManager.OnLoginFailed -= AuthenticatePlayer_CleanUpAndCallBack;
        // The callbacks are copied to locals and the fields nulled before invoking, so a callback
        // that starts a new authentication keeps the callbacks it stores.
        System.Action authenticatePlayer_PlayerAuthenticatedCallback = _authenticatePlayer_PlayerAuthenticatedCallback;
        _authenticatePlayer_PlayerAuthenticatedCallback = null;
        System.Action<string> authenticatePlayer_PlayerNotAuthenticatedCallback = _authenticatePlayer_PlayerNotAuthenticatedCallback;
        _authenticatePlayer_PlayerNotAuthenticatedCallback = null;
        if (error == null)
        {
            ZensaLor.ActionUtils.TryCall(authenticatePlayer_PlayerAuthenticatedCallback);
        }
        else
        {
            ZensaLor.ActionUtils.TryCall(authenticatePlayer_PlayerNotAuthenticatedCallback, error);
        }
    }

    private void AuthenticatePlayer_LoginToFacebook()
    {
        Log.Debug(this, "AuthenticatePlayer_LoginToFacebook()");

        FacebookSylatroManager.OnLoginSuccess += AuthenticatePlayer_FacebookSylatroWrapper_OnLoginSuccess;
        FacebookSylatroManager.OnLoginFailed += AuthenticatePlayer_CleanUpAndCallBack;
        FacebookSylatroManager.Login();
    }

    /// <summary>
    /// A fresh Facebook login counts as this session's user-data reload. If a Parse session already
    /// exists the chain ends here; otherwise the Facebook token is exchanged for a Parse session.
    /// </summary>
    private void AuthenticatePlayer_FacebookSylatroWrapper_OnLoginSuccess()
    {
        Log.Debug(this, "AuthenticatePlayer_FacebookSylatroWrapper_OnLoginSuccess()");
        Log.Debug(this, "ParseUser.CurrentUser: {0}", (ParseUser.CurrentUser == null) ? "null" : ParseUser.CurrentUser.Username);

        _hasReloadedFacebookUserDataThisSession = true;

        if (ParseUser.CurrentUser != null)
        {
            AuthenticatePlayer_CleanUpAndCallBack();
        }
        else
        {
            AuthenticatePlayer_LoginToParse();
        }
    }

    /// <summary>
    /// Calls the SignUpWithFacebook cloud function with the Facebook access token and adopts the
    /// returned session token through ParseUser.BecomeAsync.
    /// </summary>
    private void AuthenticatePlayer_LoginToParse()
    {
        Log.Debug(this, "AuthenticatePlayer_LoginToParse()");

        var parameters = new Dictionary<string, object>();
        parameters.Add("facebookToken", FacebookSylatroManager.GetAccessToken());

        // The wait dialog opened here is hidden in the continuation on both the success and the
        // failure path.
        ActivityDialog.Show("PROMPT_PLEASE_WAIT");
        // A failed cloud call is passed through unchanged in place of BecomeAsync. Unwrap flattens
        // the nested task, so one continuation sees either the sign-up failure or the BecomeAsync
        // result. A missing sessionToken key throws inside ContinueWith, which faults the task and
        // lands in the failure branch.
        ParseCloud.CallFunctionAsync<IDictionary<string, object>>("SignUpWithFacebook", parameters)
            .ContinueWith(t => (t.IsSuccessful()) ? ParseUser.BecomeAsync(t.Result["sessionToken"].ToString()) : t).Unwrap().ContinueWithInForeground(t =>
            {
                ActivityDialog.Hide();

                if (t.IsSuccessful())
                {
                    AuthenticatePlayer_CleanUpAndCallBack();
                }
                else
                {
                    AuthenticatePlayer_CleanUpAndCallBack(string.Format("Unable to signup with facebook token: {0}", t.Exception));
                }
            });
    }
    /// <summary>
    /// Logs out of both services; ParseUser.LogOut clears CurrentUser, so IsPlayerAuthenticated
    /// turns false. The score cache and competitor counts are left as they are.
    /// </summary>
    public void UnauthenticatePlayer()
    {
        FacebookSylatroManager.Logout();
        ParseUser.LogOut();
    }

    /// <summary>
    /// Completes with scores and an errors-per-type map. Offline or unauthenticated calls get null
    /// for both on the next frame, and no error text.
    /// </summary>
    public void LoadHighScores(ScoreType[] scoreTypes, System.Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresCompleteCallback)
    {
        Log.Debug(this, "LoadHighScores(scoreTypes: {0})", scoreTypes.ToStringEx());

        // If there is no internet connection or the player is not authenticated with parse and facebook, return nothing
        if ((Application.internetReachability == NetworkReachability.NotReachable) || !IsPlayerAuthenticated)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall<List<Score>, Dictionary<ScoreType, string>>(loadHighScoresCompleteCallback, null, null));
            return;
        }

        // If our facebook user data isn't valid yet, wait for it, then try to load high scores again
        if (!FacebookSylatroManager.HasLoadedUserData)
        {
            Log.Debug(this, "Waiting for FacebookSylatroManager to load user data then calling back...");

            // Re-enters the whole method once user data arrives, so the connectivity and
            // authentication checks run again. If the data load fails,
            // CallWhenFacebookUserDataIsLoaded logs the player out and the retry falls into the
            // null-result branch.
            CallWhenFacebookUserDataIsLoaded(() => LoadHighScores(scoreTypes, loadHighScoresCompleteCallback));

            return;
        }

        // If our score cache hasn't expired and we have all the high scores in our cache, load them
        var useScoreCache = (!_scoreCacheTimer.IsFinished(ZensaLor.TimeType.RealTime) && _scoreCache.Keys.ContainsAll(scoreTypes));
        if (useScoreCache)
        {
            Log.Debug(this, "Loading high scores from cache");

            LoadHighScoresFromCache(scoreTypes, loadHighScoresCompleteCallback);
        }
        else
        {
            Log.Debug(this, "Loading high scores from parse");

            LoadHighScoresFromParse(scoreTypes, loadHighScoresCompleteCallback);
        }
    }
    /// <summary>
    /// Answers synchronously, not on the next frame, with the cached scores of the requested types
    /// and an empty, non-null error map.
    /// </summary>
    private void LoadHighScoresFromCache(ScoreType[] scoreTypes, System.Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresCompleteCallback)
    {
        var hasScores = _scoreCache.Values.Where(item => scoreTypes.Contains(item.ScoreType)).ToList();
        var errorsPerScoreType = new Dictionary<ScoreType, string>();
        ZensaLor.ActionUtils.TryCall(loadHighScoresCompleteCallback, hasScores, errorsPerScoreType);
    }
    /// <summary>
    /// Requests the player's all-time high scores together with friend ids. On success the response
    /// is parsed, which also refreshes the competitor counts, and merged into the cache.
    /// </summary>
    private void LoadHighScoresFromParse(ScoreType[] scoreTypes, Action<List<Score>, Dictionary<ScoreType, string>> loadHighScoresCompleteCallback)
    {
        var parameters = new Dictionary<string, object>();
        parameters.Add("ScoreTypes", scoreTypes.ToStringArray());
        parameters.Add("RangeType", RangeType.AllTime.ToString());
        parameters.Add("FacebookFriendIds", FacebookSylatroManager.GetFriendIds());

        ParseCloud.CallFunctionAsync<IDictionary>("LoadHighScoresForUser", parameters).ContinueWithInForeground(t =>
            {
                var scores = (List<Score>)null;
                var errorsPerScoreType = (Dictionary<ScoreType, string>)null;

                // Parse and save to cache all returned scores
                if (t.IsSuccessful())
                {
                    // Merging keeps the higher value per type, so a server score below a cached
                    // one does not replace it in the cache, though the callback still receives the
                    // server list.
                    scores = ParseUserHighScoresToScoreList(t.Result);
                    TrySaveHighScoresToCache(scores);
                }
                // Otherwise, if the facebook authentication is bad, force reauth with parse and facebook
                else
                {
                    LogoutIfUnauthenticatedError(t.GetErrorMessage());
                }

                // If the server didn't return any scores, create errors for all score types
                var hasErrors = (scores == null) || (scores.Count == 0);
                if (hasErrors)
                {
                    var failError = (scores != null) ? "No scores were returned" : t.GetErrorMessage();
                    Log.Error(this, "Failed to load high scores: {0}", failError);

                    errorsPerScoreType = new Dictionary<ScoreType, string>();
                    foreach (var scoreType in scoreTypes)
                    {
                        errorsPerScoreType.Add(scoreType, failError);
                    }
                }

                // Callback with the loaded scores, and the max count values for each score time scope
                ZensaLor.ActionUtils.TryCall(loadHighScoresCompleteCallback, scores, errorsPerScoreType);
            }
        );
    }
    /// <summary>
    /// Sends one score to Parse after the same connectivity, authentication and user-data checks as
    /// loading; offline and unauthenticated failures are reported on the next frame with distinct
    /// messages.
    /// </summary>
    public void SaveHighScore(Score score, System.Action saveHighScoreSucceededCallBack, System.Action<string> saveHighScoreFailedCallBack)
    {
        Log.Debug(this, "SaveHighScore(score: {0})", score);

        // If there is no internet connection or the player is not authenticated with parse and facebook, fail
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall(saveHighScoreFailedCallBack, "No internet connection available"));
            return;
        }
        if (!IsPlayerAuthenticated)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall(saveHighScoreFailedCallBack, "Player is not authenticated with parse and facebook"));
            return;
        }

        // If our facebook user data isn't valid yet, wait for it, then try to save the high score again
        if (!FacebookSylatroManager.HasLoadedUserData)
        {
            Log.Debug(this, "Waiting for FacebookSylatroManager to load user data, then calling back...");

            CallWhenFacebookUserDataIsLoaded(() => SaveHighScore(score, saveHighScoreSucceededCallBack, saveHighScoreFailedCallBack));

            return;
        }

        // Try to save the high score to cache, if we fail because it's <= a cached high score, don't save it to parse, just dummy callback
        if (!TrySaveHighScoresToCache(new[] { score }))
        {
            // The initial value only satisfies the out parameter; TryGetValue overwrites it, and
            // the result is used just for the warning.
            var currentCacheScore = score;
            _scoreCache.TryGetValue(score.ScoreType, out currentCacheScore);

            Log.Warning(this, "High score {0} is not greater than the cached score of {1}, not sending to parse", score, currentCacheScore);
            ZensaLor.ActionUtils.CallInForeground(saveHighScoreSucceededCallBack);

            return;
        }

        var parameters = new Dictionary<string, object>();
        parameters.Add("Score", score.Value);
        parameters.Add("ScoreType", score.ScoreType.ToString());
        parameters.Add("RangeType", RangeType.AllTime.ToString());
        parameters.Add("FacebookFriendIds", FacebookSylatroManager.GetFriendIds());

        ParseCloud.CallFunctionAsync<IDictionary>("SaveHighScore", parameters).ContinueWithInForeground(t =>
            {
                // Parse and save to cache all returned scores, notifying callbacks
                if (t.IsSuccessful())
                {
                    // The SaveHighScore response carries the player's high scores in the same
                    // shape as LoadHighScoresForUser, so it is parsed and merged the same way.
                    var scores = ParseUserHighScoresToScoreList(t.Result);
                    TrySaveHighScoresToCache(scores);

                    ZensaLor.ActionUtils.TryCall(saveHighScoreSucceededCallBack);
                }
                // Or couldn't authenticate with parse, fail
                else
                {
                    var failError = t.GetErrorMessage();
                    LogoutIfUnauthenticatedError(failError);

                    ZensaLor.ActionUtils.TryCall(saveHighScoreFailedCallBack, failError);
                }
            }
        );
    }

    /// <summary>
    /// Loads one board, global or friends, always from Parse, never from the cache. Offline and
    /// unauthenticated failures are reported on the next frame.
    /// </summary>
    public void LoadLeaderboardScores(ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, System.Action<List<Score>> loadLeaderboardScoresSucceededCallBack, Action<string> loadLeaderboardScoresFailedCallBack)
    {
        Log.Debug(this, "LoadLeaderboardScores(scoreType: {0}, scoreRankType: {1}, scoreTimeScope: {2})", scoreType, scoreRankType, scoreTimeScope);

        // If there is no internet connection or the player is not authenticated with parse and facebook, fail
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall(loadLeaderboardScoresFailedCallBack, "No internet connection available"));
            return;
        }
        if (!IsPlayerAuthenticated)
        {
            ZensaLor.ActionUtils.CallNextFrame(this, () => ZensaLor.ActionUtils.TryCall(loadLeaderboardScoresFailedCallBack, "Player is not authenticated with parse and facebook"));
            return;
        }

        // If our facebook user data isn't valid yet, wait for it, then try to load high scores again
        if ((!FacebookSylatroManager.HasLoadedUserData) || !_hasReloadedFacebookUserDataThisSession)
        {
            var isReloading = (FacebookSylatroManager.HasLoadedUserData && !_hasReloadedFacebookUserDataThisSession);
            Log.Debug(this, "Waiting for FacebookSylatroManager to {0}load user data, then calling back...", (isReloading) ? "re" : string.Empty);

            if (isReloading)
            {
                FacebookSylatroManager.ReloadUserData();
            }

            CallWhenFacebookUserDataIsLoaded(() =>
                {
                    _hasReloadedFacebookUserDataThisSession = true;
                    LoadLeaderboardScores(scoreType, scoreRankType, scoreTimeScope, loadLeaderboardScoresSucceededCallBack, loadLeaderboardScoresFailedCallBack);
                }
            );

            return;
        }

        // For the friends board the list holds the player's own Facebook id followed by the friend
        // ids, so the player appears among the friends. For the global board an empty list is
        // sent.
        var friendIds = new List<string>();
        if (scoreRankType == ScoreRankType.Friend)
        {
            friendIds.Add(FacebookSylatroManager.FacebookId);
            friendIds.AddRange(FacebookSylatroManager.GetFriendIds());
        }

        var parameters = new Dictionary<string, object>();
        parameters.Add("ScoreType", scoreType.ToString());
        parameters.Add("ScoreRankType", scoreRankType.ToString());
        parameters.Add("RangeType", RangeType.AllTime.ToString());
        parameters.Add("FacebookFriendIds", friendIds);

        ParseCloud.CallFunctionAsync<IDictionary>("LoadHighScoresForLeaderboard", parameters).ContinueWithInForeground(t =>
            {
                // Parse and return all returned scores, notifying callbacks
                if (t.IsSuccessful())
                {
                    // Each entry is built with the requested score type and rank type, and ranks
                    // carry the competitor count from the last user high-score load, -1 if none
                    // has run.
                    var loadedScores = ParseLeaderboardHighScoresToScoreList(t.Result, scoreType, scoreRankType);
                    ZensaLor.ActionUtils.TryCall(loadLeaderboardScoresSucceededCallBack, loadedScores);
                }
                // Or couldn't authenticate with parse, fail
                else
                {
                    var failError = t.GetErrorMessage();
                    LogoutIfUnauthenticatedError(failError);

                    ZensaLor.ActionUtils.TryCall(loadLeaderboardScoresFailedCallBack, failError);
                }
            }
        );
    }

    /// <summary>
    /// CanShowLeaderboard is false for this handler, so this only logs.
    /// </summary>
    public void ShowLeaderboard(ScoreType scoreType)
    {
        Log.Error(this, "Invalid Call: ShowLeaderboard()");
    }

    #endregion

    /// <summary>
    /// Treats an error as an authentication failure only when it contains
    /// java.io.FileNotFoundException, compared case-insensitively; any other error leaves both
    /// logins in place.
    /// </summary>
    private void LogoutIfUnauthenticatedError(string error)
    {
        var isAuthenticationError = false;

        if (!isAuthenticationError)
        {
            isAuthenticationError = (error.IndexOf("java.io.FileNotFoundException", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        if (isAuthenticationError)
        {
            Log.Error(this, "Player is not authenticated with Parse, logging out of parse and facebook");
            UnauthenticatePlayer();
        }
    }

    /// <summary>
    /// Subscribes one-shot handlers to the next user-data success or failure and does not check
    /// whether data is already loaded, so callers test HasLoadedUserData first. Both delegates are
    /// declared null before assignment so each lambda can unsubscribe the other. The action runs in
    /// both cases; on failure the player is first logged out, so a retried public call ends in its
    /// not-authenticated branch.
    /// </summary>
    private void CallWhenFacebookUserDataIsLoaded(System.Action action)
    {
        System.Action waitActionFailed = null;
        System.Action waitActionSuccess = null;
        waitActionFailed = () =>
        {
            FacebookSylatroManager.OnLoadUserDataSuccess -= waitActionSuccess;
            FacebookSylatroManager.OnLoadUserDataFailed -= waitActionFailed;

            Log.Error(this, "No user data was loaded from facebook, deauthenticating player...");
            UnauthenticatePlayer();

            ZensaLor.ActionUtils.TryCall(action);
        };
        waitActionSuccess = () =>
        {
            FacebookSylatroManager.OnLoadUserDataSuccess -= waitActionSuccess;
            FacebookSylatroManager.OnLoadUserDataFailed -= waitActionFailed;

            ZensaLor.ActionUtils.TryCall(action);
        };

        FacebookSylatroManager.OnLoadUserDataSuccess += waitActionSuccess;
        FacebookSylatroManager.OnLoadUserDataFailed += waitActionFailed;
    }

    /// <summary>
    /// A response without a Scores list yields an empty list. Each entry needs Score, Rank, Name
    /// and Username, and an entry that fails any read or cast is logged and skipped without
    /// dropping the rest.
    /// </summary>
    private List<Score> ParseLeaderboardHighScoresToScoreList(IDictionary parseResponse, ScoreType scoreType, ScoreRankType scoreRankType)
    {
        var key = string.Empty;
        var scores = new List<Score>();
        var foundScores = parseResponse.GetValue<IList>(key = "Scores");
        if (foundScores == null)
        {
            Log.Error(this, "Unable to parse scores, none were returned in Parse response: {0}", parseResponse.ToStringEx());
            return scores;
        }

        var competitorCount = (scoreRankType == ScoreRankType.Global) ? _scoreGlobalCompetitors : _scoreFriendCompetitors;
        foreach (IDictionary entry in foundScores)
        {
            try
            {
                var value = entry.GetValueAsInteger(key = "Score");
                var rank = entry.GetValueAsInteger(key = "Rank");
                var name = (string)entry[key = "Name"];
                var username = (string)entry[key = "Username"];

                var score = new Score(scoreType, value, username, name);
                score.SetRank(scoreRankType, new ScoreRank(rank, competitorCount));

                Log.Debug(this, "Loaded parse leaderboard high score: {0}", score);
                scores.Add(score);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error parsing Parse leaderboard high score: {0}, {1}", entry.ToStringEx(), ex.Message);
            }
        }

        return scores;
    }

    /// <summary>
    /// Reads the player's own entries, attributed to the current Parse user, each with a global and
    /// a friend rank. A failed count read leaves -1 for this response's ranks but keeps the
    /// previously stored field value for later leaderboard loads.
    /// </summary>
    private List<Score> ParseUserHighScoresToScoreList(IDictionary parseResponse)
    {
        var key = string.Empty;
        var scores = new List<Score>();
        var foundScores = parseResponse.GetValue<IList>(key = "Scores");
        if (foundScores == null)
        {
            Log.Error(this, "Unable to parse scores, none were returned in Parse response: {0}", parseResponse.ToStringEx());
            return scores;
        }

        var globalCount = -1;
        var friendCount = -1;

        try
        {
            globalCount = parseResponse.GetValueAsInteger(key = "GlobalCount");
            _scoreGlobalCompetitors = globalCount;
        }
        catch (Exception)
        {
            Log.Error(this, "Failed to parse value as integer {0} in Parse response: {0}", parseResponse.ToStringEx());
        }

        try
        {
            friendCount = parseResponse.GetValueAsInteger(key = "FriendCount");
            _scoreFriendCompetitors = friendCount;
        }
        catch (Exception)
        {
            Log.Error(this, "Failed to parse value as integer {0} in Parse response: {0}", parseResponse.ToStringEx());
        }
        foreach (IDictionary entry in foundScores)
        {
            try
            {
                // Every entry needs ScoreType, Score, GlobalRank and FriendRank; a failure on any
                // key skips just that entry.
                var scoreType = entry.GetValueAsEnum<ScoreType>(key = "ScoreType");
                var value = entry.GetValueAsInteger(key = "Score");
                var globalRank = entry.GetValueAsInteger(key = "GlobalRank");
                var friendRank = entry.GetValueAsInteger(key = "FriendRank");

                var score = new Score(scoreType, value, ParseUser.CurrentUser.Username, ParseUser.CurrentUser.Get<string>("name"));
                score.SetRank(ScoreRankType.Global, new ScoreRank(globalRank, globalCount));
                score.SetRank(ScoreRankType.Friend, new ScoreRank(friendRank, friendCount));

                Log.Debug(this, "Loaded parse user high score: {0}", score);
                scores.Add(score);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error parsing Parse user high score: {0}, {1}", entry.ToStringEx(), ex.Message);
            }
        }

        return scores;
    }

    /// <summary>
    /// Keeps the maximum per type, with ties replacing. For example, with A at 100 cached, input A
    /// 90 and B 50 stores B, keeps A, returns true and restarts the expiry timer. The timer
    /// restarts only when something was stored.
    /// </summary>
    private bool TrySaveHighScoresToCache(IEnumerable<Score> scores)
    {
        var anyHighScoresSaved = false;
        foreach (var score in scores)
        {
            Score currentHighScore = null;
            if (!_scoreCache.TryGetValue(score.ScoreType, out currentHighScore) || (currentHighScore.Value <= score.Value))
            {
                Log.Debug(this, "Saved high score to cache: {0}", score);

                _scoreCache[score.ScoreType] = score;
                anyHighScoresSaved = true;
            }
        }

        if (anyHighScoresSaved)
        {
            _scoreCacheTimer = ZensaLor.Timer.StartNew(SCORE_CACHE_TIMEOUT);
        }

        return anyHighScoresSaved;
    }
}
