using System;
using System.Collections.Generic;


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

	private Action _authenticateUser_UserAuthenticatedCallback = null;
	private Action<string> _authenticateUser_UserNotAuthenticatedCallback = null;
	public void AuthenticateUser( bool silent, Action userAuthenticatedCallback, Action<string> userNotAuthenticatedCallback )
	{
		GPGManager.authenticationSucceededEvent += AuthenticateUser_GPGManager_authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent += AuthenticateUser_GPGManager_authenticationFailedEvent;
		_authenticateUser_UserAuthenticatedCallback = userAuthenticatedCallback;
		_authenticateUser_UserNotAuthenticatedCallback = userNotAuthenticatedCallback;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticateUser( silent );
	}

	private void AuthenticateUser_CleanupAndCallback( string errorMessage = null )
	{
		Log.Debug( this, "AuthenticateUser_CleanUpAndCallBack()" );
		GPGManager.authenticationSucceededEvent -= AuthenticateUser_GPGManager_authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent -= AuthenticateUser_GPGManager_authenticationFailedEvent;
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

	public bool IsUserAuthenticated
	{
		get { return GooglePlayGameServicesAuthenticationWrapper.IsUserAuthenticated; }
	}

	public void LoadHighscores( Action<Dictionary<ScoreType, long>> scoresLoadedCallback, Action<string> scoresNotLoadedCallback )
	{
		ActionUtils.CallNextFrame( SingletonMonoBehaviour<ScoreManager>.instance, () =>
		{
			ActionUtils.TryCall( scoresLoadedCallback, new Dictionary<ScoreType, long>() );
		} );
	}

	public void SaveHighscore( ScoreType scoreType, long score )
	{
		string googlePlayGameServicesId = scoreType.GetGoglePlayGameServicesIdenfitier();
		if( !string.IsNullOrEmpty( googlePlayGameServicesId ) ) {
			PlayGameServices.submitScore( scoreType.GetGoglePlayGameServicesIdenfitier(), score );
		}
		else {
			Log.Error( this, "Unable to save highscore for {0}, it has no goolge play game services id", scoreType );
		}
	}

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
