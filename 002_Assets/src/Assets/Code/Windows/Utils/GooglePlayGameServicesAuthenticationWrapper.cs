using System;
using System.Linq;
using ZensaLor;


/// <summary>
/// Static state shared by the score and achievement handlers; only one sign-in runs at a time.
/// </summary>
public static class GooglePlayGameServicesAuthenticationWrapper
{

	#region Events

	public static Action<string> AuthenticationFailedEvent;
	public static Action<string> AuthenticationSucceededEvent;

	#endregion // Events


	#region Properties

	public static string PlayerId
	{
		get;
		private set;
	}

	public static bool IsUserAuthenticationInProgress
	{
		get;
		private set;
	}

	public static bool IsUserAuthenticated
	{
		get;
		private set;
	}

	#endregion // Properties


	#region Misc Members

	static bool _didSignout = false;
	static bool _hasInitialized = false;
	static bool _isUninitializedNonSilentAuthenticationRequest = false;

	#endregion // Misc Members


	#region Initialization

	/// <summary>
	/// Runs once on first use, and these subscriptions are never removed.
	/// </summary>
	static GooglePlayGameServicesAuthenticationWrapper()
	{
		// Register to receive async login results
		GPGManager.authenticationSucceededEvent += GPGManager_authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent += GPGManager_authenticationFailedEvent;
		GPGManager.userSignedOutEvent += GPGManager_userSignedOutEvent;
	}

	#endregion // Initialization


	#region Player Sign In

	public static void AuthenticateUser( bool silent )
	{
		// If user signin is already in progress - do nothing
		if( IsUserAuthenticationInProgress ) {
			// No event fires for the ignored call; listeners get the result of the running
			// attempt.
			return;
		}

		// If already authenticated (via auto-authenticate), try to connect regardless of silent
		if( IsUserAuthenticated ) {
			// Deferred one frame so success arrives after the caller has returned, matching the
			// asynchronous path.
			ActionUtils.CallNextFrame( SingletonMonoBehaviour<SettingsManager>.instance, () =>
				{
					ActionUtils.TryCall( AuthenticationSucceededEvent, PlayerId );
				} );
			return;
		}

		// Presume not signed out in case they had just signed out (prevented us from signing back in)
		_didSignout = false;

		IsUserAuthenticationInProgress = true;

		if( _hasInitialized == false ) {
			// Intentionally do not pass back player id as silence does not work
			PlayGameServices.init( string.Empty, true, true, true );
			_hasInitialized = true;
			_isUninitializedNonSilentAuthenticationRequest = silent == false;
		}
		else if( silent == false ) {
			PlayGameServices.authenticate();
		}
		else {
			// Silent sign-in is only tried at init: answer at once instead of staying in progress
			GPGManager_authenticationFailedEvent( "Silent sign-in failed" );
		}
	}

	public static void SignOut()
	{
		// This is local only: the service is not told, and a sign-in still in progress is undone
		// when it succeeds.
		_didSignout = true;
		IsUserAuthenticated = false;

		if( IsUserAuthenticationInProgress ) {
			Log.Warning( string.Empty, "GooglePlayGameServicesAuthenticationWrapper: Log out requsted while user authentication is in progress..." );
		}
	}

	private static void GPGManager_userSignedOutEvent()
	{
		Log.Debug( string.Empty, "GooglePlayGameServicesAuthenticationWrapper.GPGManager_userSignedOutEvent()" );
		_didSignout = true;
		IsUserAuthenticated = false;
	}

	private static void GPGManager_authenticationFailedEvent( string message )
	{
		Log.Debug( string.Empty, "GooglePlayGameServicesAuthenticationWrapper.GPGManager_authenticationFailedEvent({0})", message );
		IsUserAuthenticationInProgress = false;
		IsUserAuthenticated = false;
		// This retry swallows the first failure, so listeners only see the result of the retry.
		if( _isUninitializedNonSilentAuthenticationRequest == true ) {
			// Connect again
			_isUninitializedNonSilentAuthenticationRequest = false;
			AuthenticateUser( false );
		}
		else {
			ActionUtils.TryCall( AuthenticationFailedEvent, message );
		}
	}
	private static void GPGManager_authenticationSucceededEvent( string userId )
	{
		Log.Debug( string.Empty, "GooglePlayGameServicesAuthenticationWrapper.GPGManager_authenticationSucceededEvent(userId: {0})", userId );
		// Stored even when a sign-out came during login. The score handler hides it unless
		// IsUserAuthenticated is true.
		PlayerId = userId;
		IsUserAuthenticationInProgress = false;
		_isUninitializedNonSilentAuthenticationRequest = false;

		// Received success, but user sign out request happened between start login and end login
		if( _didSignout == false ) {
			IsUserAuthenticated = true;
		}
		// User had requested sign out during login
		else {
			SignOut();
		}

		// Raised even after a sign-out during login, while IsUserAuthenticated stays false.
		ActionUtils.TryCall( AuthenticationSucceededEvent, userId );
	}

	#endregion // Player Sign In

}
