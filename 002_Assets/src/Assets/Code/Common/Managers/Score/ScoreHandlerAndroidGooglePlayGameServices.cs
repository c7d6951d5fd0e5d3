/*
 * Adapts score operations to Google Play Game Services, using the same sign-in wrapper and the
 * same callback-relay pattern as the achievement handler. Loading leaderboard scores and high
 * scores always fails or returns nothing, and that result is delivered on the next frame through
 * the ScoreManager instance. SaveHighScore reports success right after submitting. The submit
 * result events, which Setup and Teardown hook and unhook, are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZensaLor;


public class ScoreHandlerAndroidGooglePlayGameServices : IScoreHandler
{

	#region Interface Implementation

	public ScoringSystem ScoringSystem
	{
		get { return ScoringSystem.Android_GooglePlayGameServices; }
	}

	public bool ShouldLoadHandler
	{
		get { return true; }
	}

	public bool CanShowLeaderboard
	{
		get { return true; }
	}

	public void Setup()
	{
		GPGManager.submitScoreSucceededEvent += GPGManager_submitScoreSucceededEvent;
		GPGManager.submitScoreFailedEvent += GPGManager_submitScoreFailedEvent;
	}

	public void Teardown()
	{
		GPGManager.submitScoreSucceededEvent -= GPGManager_submitScoreSucceededEvent;
		GPGManager.submitScoreFailedEvent -= GPGManager_submitScoreFailedEvent;
	}

	/// <summary>
	/// These fields hold the callbacks for the one pending sign-in; a repeated AuthenticatePlayer
	/// call replaces them before the earlier call is answered.
	/// </summary>
	private Action _authenticateUser_UserAuthenticatedCallback = null;
	private Action<string> _authenticateUser_UserNotAuthenticatedCallback = null;
	/// <summary>
	/// The handlers are subscribed before AuthenticateUser is called because the wrapper may raise
	/// its failure event during the call itself.
	/// </summary>
	public void AuthenticatePlayer( bool silent, Action userAuthenticatedCallback, Action<string> userNotAuthenticatedCallback )
	{
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationSucceededEvent += AuthenticateUser_GPGManager_authenticationSucceededEvent;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationFailedEvent += AuthenticateUser_GPGManager_authenticationFailedEvent;
		_authenticateUser_UserAuthenticatedCallback = userAuthenticatedCallback;
		_authenticateUser_UserNotAuthenticatedCallback = userNotAuthenticatedCallback;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticateUser( silent );
	}

	/// <summary>
	/// Clears the subscriptions and both fields before invoking, so each callback runs once per
	/// request. An empty error message counts as success.
	/// </summary>
	private void AuthenticateUser_CleanupAndCallback( string errorMessage = null )
	{
		Log.Debug( this, "AuthenticateUser_CleanUpAndCallBack()" );
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationSucceededEvent -= AuthenticateUser_GPGManager_authenticationSucceededEvent;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationFailedEvent -= AuthenticateUser_GPGManager_authenticationFailedEvent;
		var capturedCallback = _authenticateUser_UserAuthenticatedCallback;
		_authenticateUser_UserAuthenticatedCallback = null;
		var capturedErrorCallback = _authenticateUser_UserNotAuthenticatedCallback;
		_authenticateUser_UserNotAuthenticatedCallback = null;

		if( string.IsNullOrEmpty( errorMessage ) ) {
			ActionUtils.TryCall( capturedCallback );
		}
		else {
			ActionUtils.TryCall( capturedErrorCallback, errorMessage );
		}
	}

	private void AuthenticateUser_GPGManager_authenticationFailedEvent( string message )
	{
		Log.Debug( this, "AuthenticateUser_GPGManager_authenticationFailedEvent({0})", message );
		AuthenticateUser_CleanupAndCallback( message );
	}

	private void AuthenticateUser_GPGManager_authenticationSucceededEvent( string userId )
	{
		Log.Debug( this, "AuthenticateUser_GPGManager_authenticationSucceededEvent(userId: {0})", userId );
		AuthenticateUser_CleanupAndCallback();
	}

	public bool IsAvailable
	{
		get { return true; }
	}

	public bool IsPlayerAuthenticated
	{
		get { return GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated; }
	}

	/// <summary>
	/// Returns an empty string while not signed in, so callers cannot read a stale id after
	/// sign-out; PlayerName is always empty.
	/// </summary>
	public string PlayerId { get { return IsPlayerAuthenticated ? GooglePlayGameServicesAuthenticationWrapper.PlayerId : string.Empty; } }
	public string PlayerName { get { return string.Empty; } }
	public bool SupportsScoreRanks { get { return false; } }
	/// <summary>
	/// This is false, which agrees with LoadLeaderboardScores always reporting failure.
	/// </summary>
	public bool CanLoadGetLeaderboardScores { get { return false; } }

	public void LoadLeaderboardScores( ScoreType scoreType, ScoreRankType scoreRankType, ScoreTimeScope scoreTimeScope, Action<List<Score>> scoresLoadedCallback, Action<string> scoresNotLoadedCallback )
	{
		// Every call reports failure, on the next frame.
		ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, () => ActionUtils.TryCall( scoresNotLoadedCallback, "Google Play Game Services shows its own leaderboards only" ) );
	}

	// Google Play keeps the high scores but does not hand them back: every type is reported as not loaded.
	public void LoadHighScores( ScoreType[] scoreTypes, Action<List<Score>, Dictionary<ScoreType, string>> scoresLoadedCallback )
	{
		ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, () =>
		{
			// Each requested type gets the same message and the score list is null; for example,
			// [A, B] gives {A: msg, B: msg}. A type repeated in scoreTypes makes ToDictionary
			// throw when the deferred call runs, not at the call site.
			ActionUtils.TryCall( scoresLoadedCallback, null, scoreTypes.ToDictionary( item => item, item => "Google Play Game Services does not load high scores" ) );
		} );
	}

	/// <summary>
	/// The sign-in check comes before the identifier check, so a signed-out player gets "not signed
	/// in" even for a type without an identifier. On submit, the saved callback fires on the next
	/// frame without waiting for the server's answer.
	/// </summary>
	public void SaveHighScore( Score score, Action scoreSavedCallback, Action<string> scoreNotSavedCallback )
	{
		string googlePlayGameServicesId = score.ScoreType.GetGoglePlayGameServicesIdenfitier();
		if( !IsPlayerAuthenticated ) {
			ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, () => ActionUtils.TryCall( scoreNotSavedCallback, "The player is not signed in" ) );
		}
		else if( !string.IsNullOrEmpty( googlePlayGameServicesId ) ) {
			PlayGameServices.submitScore( googlePlayGameServicesId, score.Value );
			ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, scoreSavedCallback );
		}
		else {
			Log.Error( this, "Unable to save highscore for {0}, it has no goolge play game services id", score.ScoreType );
			ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, () => ActionUtils.TryCall( scoreNotSavedCallback, "No google play game services id" ) );
		}
	}

	/// <summary>
	/// Always opens the all-time view; a type without an identifier is only logged.
	/// </summary>
	public void ShowLeaderboard( ScoreType scoreType )
	{
		string googlePlayGameServicesId = scoreType.GetGoglePlayGameServicesIdenfitier();
		if( !string.IsNullOrEmpty( googlePlayGameServicesId ) ) {
			PlayGameServices.showLeaderboard( scoreType.GetGoglePlayGameServicesIdenfitier(), GPGLeaderboardTimeScope.DURATION_ALL_TIME );
		}
		else {
			Log.Error( this, "Unable to show leaderboard for {0}, it has no goolge play game services id", scoreType );
		}
	}

	#endregion // Interface Implementation


	#region Event Handing

	/// <summary>
	/// Both submit handlers only log; a server-side failure never reaches the caller of
	/// SaveHighScore.
	/// </summary>
	void GPGManager_submitScoreSucceededEvent( string leaderboardId, Dictionary<string, object> gpgScoreReport )
	{
		Log.Debug( this, "GPGManager_submitScoreSucceededEvent(leaderboardId: {0})", leaderboardId );
	}

	void GPGManager_submitScoreFailedEvent( string leaderboardId, string error )
	{
		Log.Warning( this, "GPGManager_submitScoreFailedEvent(leaderboardId: {0}, error: {1})", leaderboardId, error );
	}

	#endregion // Event Handling

}
