/*
 * Adapts the game's achievement operations to Google Play Game Services. Setup and Teardown add
 * and remove logging handlers on the GPGManager unlock events, so they should be called as a pair.
 * AuthenticateUser hands sign-in to GooglePlayGameServicesAuthenticationWrapper and passes its
 * single result back through callbacks kept in two fields, so only one request can be pending at a
 * time. LoadUnlockedAchievements turns the service's unlocked metadata back into AchievementType
 * values. SaveUnlockedAchievement sends unlocks by identifier without waiting for a reply.
 */
using System;
using System.Collections.Generic;
using ZensaLor;


public class AchievementHandlerAndroidGooglePlayGameServices : IAchievementHandler
{

	#region Enums

	/// <summary>
	/// Values are compared as numbers with the state the service reports, so Unlocked stands for 0,
	/// Revealed for 1 and Hidden for 2; reordering them changes which achievements count as
	/// unlocked.
	/// </summary>
	private enum GPGAchievementState
	{
		Unlocked,
		Revealed,
		Hidden
	}

	#endregion // Enums


	#region Interface Implementation

	public ScoringSystem ScoringSystem
	{
		get { return ScoringSystem.Android_GooglePlayGameServices; }
	}

	public bool ShouldLoadHandler
	{
		get { return true; }
	}

	public void Setup()
	{
		GPGManager.unlockAchievementFailedEvent += GPGManager_unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent += GPGManager_unlockAchievementSucceededEvent;
	}

	public void Teardown()
	{
		GPGManager.unlockAchievementFailedEvent -= GPGManager_unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent -= GPGManager_unlockAchievementSucceededEvent;
	}

	/// <summary>
	/// These fields hold the caller's callbacks between AuthenticateUser and the wrapper's result.
	/// A second AuthenticateUser call before that result overwrites them, so only the latest
	/// caller's callbacks are kept.
	/// </summary>
	private Action _authenticateUser_UserAuthenticatedCallback = null;
	private Action<string> _authenticateUser_UserNotAuthenticatedCallback = null;
	/// <summary>
	/// The handlers are subscribed and the callbacks stored before the wrapper is called, because
	/// the wrapper can raise its failure event during this call (a silent request after init);
	/// otherwise that result would arrive before anything is listening.
	/// </summary>
	public void AuthenticateUser( bool silent, Action userAuthenticatedCallback, Action<string> userNotAuthenticatedCallback )
	{
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationSucceededEvent += AuthenticateUser_GPGAuthenticationWrapper_AuthenticationSucceededEvent;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationFailedEvent += AuthenticateUser_GPGAuthenticationWrapper_AuthenticationFailedEvent;
		_authenticateUser_UserAuthenticatedCallback = userAuthenticatedCallback;
		_authenticateUser_UserNotAuthenticatedCallback = userNotAuthenticatedCallback;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticateUser( silent );
	}

	/// <summary>
	/// Unsubscribes, then copies and clears both callbacks before invoking one, so each is called
	/// at most once and a callback that starts a new sign-in is not wiped afterwards. A null or
	/// empty message takes the success path, even when it comes from the failure event.
	/// </summary>
	private void AuthenticateUser_CleanupAndCallback( string errorMessage = null )
	{
		Log.Debug( this, "AuthenticateUser_CleanUpAndCallBack()" );
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationSucceededEvent -= AuthenticateUser_GPGAuthenticationWrapper_AuthenticationSucceededEvent;
		GooglePlayGameServicesAuthenticationWrapper.AuthenticationFailedEvent -= AuthenticateUser_GPGAuthenticationWrapper_AuthenticationFailedEvent;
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

	private void AuthenticateUser_GPGAuthenticationWrapper_AuthenticationFailedEvent( string message )
	{
		Log.Debug( this, "AuthenticateUser_GPGAuthenticationWrapper_AuthenticationFailedEvent({0})", message );
		AuthenticateUser_CleanupAndCallback( message );
	}

	private void AuthenticateUser_GPGAuthenticationWrapper_AuthenticationSucceededEvent( string userId )
	{
		Log.Debug( this, "AuthenticateUser_GPGAuthenticationWrapper_AuthenticationSucceededEvent(userId: {0})", userId );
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

	public bool CanShowAchievementUnlockedNotifications
	{
		get { return true; }
	}

	public bool CanShowAchievementsList
	{
		get { return true; }
	}

	/// <summary>
	/// Reads all metadata synchronously and keeps only Unlocked entries whose identifier maps to a
	/// local AchievementType; unknown identifiers are logged and skipped. The failure callback is
	/// never called here.
	/// </summary>
	public void LoadUnlockedAchievements( Action<List<AchievementType>> unlockedAchievementsLoadedCallback, Action<string> unlockedAchievementsNotLoadedCallback )
	{
		List<GPGAchievementMetadata> achievementMetaDataList = PlayGameServices.getAllAchievementMetadata();
		List<AchievementType> unlockedAchievements = new List<AchievementType>();
		foreach( GPGAchievementMetadata achievementMetadata in achievementMetaDataList ) {
			Log.Debug( this, "Found meta data for gpg achievement: name: {0}, progress: {1}, state: {2}", achievementMetadata.name, achievementMetadata.progress, achievementMetadata.state );
			AchievementType achievementType = AchievementType.None;
			if( achievementMetadata.state == (double)GPGAchievementState.Unlocked ) {
				if( AchievementTypeExtensions.TryGetAchievementTypeByGooglePlayGameServicesId( achievementMetadata.achievementId, out achievementType ) ) {
					Log.Warning( this, "Found local achievement with google play game services id {0} to unlock matching {1}", achievementMetadata.achievementId, achievementType );
					unlockedAchievements.Add( achievementType );
				}
				else {
					Log.Warning( this, "Unable to find local achievement with google play game services id: {0}", achievementMetadata.achievementId );
				}
			}
		}
		// The list is delivered on the next frame through the AchievementManager instance, so the
		// callback never runs inside this call, even when the list is empty.
		ActionUtils.CallNextFrame( SingletonMonoBehaviour<AchievementManager>.instance, () =>
		{
			ActionUtils.TryCall( unlockedAchievementsLoadedCallback, unlockedAchievements );
		} );
	}

	/// <summary>
	/// There is no sign-in check and no callback here. An AchievementType without an identifier is
	/// only logged, and the service's reply reaches only the logging handlers below.
	/// </summary>
	public void SaveUnlockedAchievement( AchievementType achievementType, bool showNotification )
	{
		string googlePlayGameServicesId = achievementType.GetGoglePlayGameServicesIdenfitier();
		if( !string.IsNullOrEmpty( googlePlayGameServicesId ) ) {
			PlayGameServices.unlockAchievement( googlePlayGameServicesId, showNotification );
		} else {
			Log.Error( this, "Unable to unlock achievement {0}, it has no goolge play game services id", achievementType );
		}
	}

	public void ShowAchievementsList()
	{
		PlayGameServices.showAchievements();
	}

	#endregion // Interface Implementation


	#region Event Handing

	/// <summary>
	/// Both unlock handlers only log; they change no state and inform no caller.
	/// </summary>
	private void GPGManager_unlockAchievementSucceededEvent( string achievementId, bool newlyUnlocked )
	{
		Log.Warning( this, "GPGManager_unlockAchievementSucceededEvent(achievementId: {0}, newlyUnlocked: {1})", achievementId, newlyUnlocked );
	}

	private void GPGManager_unlockAchievementFailedEvent( string achievementId, string message )
	{
		Log.Warning( this, "GPGManager_unlockAchievementFailedEvent(achievementId: {0}, message: {1})", achievementId, message );
	}

	#endregion // Event Handling

}
