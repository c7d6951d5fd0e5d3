using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Prime31;
using ZensaLor;

public class FacebookSylatroManager : SingletonMonoBehaviour<FacebookSylatroManager>, ISylatroManager
{
	public static System.Action OnLoginSuccess;
	public static System.Action<string> OnLoginFailed;
	public static System.Action OnApplicationPageLikeSuccess;
	public static System.Action OnApplicationPageLikeFailed;
	public static System.Action OnLoadUserDataSuccess;
	public static System.Action OnLoadUserDataFailed;
	
	private const string FacebookPageUrl = "http://www.facebook.com/examplegamepage";
	private const string ProductionFacebookPageId = "YOUR_FACEBOOK_PAGE_ID";
	private const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
	
	private static FacebookMeResult _me;
	private static List<string> _friendIds = new List<string>();
	private static bool _verifyApplicationLikeOnUnpause = false;
	private static bool _hasReloadedUserDataThisSession = false;
	private static bool _isNewLogin = false;
	private static string _lastApplicationLaunchUrl = null;
	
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
	
	protected override void Awake ()
	{
		base.Awake ();
		
		FacebookManager.loginFailedEvent += FacebookManager_loginFailedEvent;
		FacebookManager.sessionOpenedEvent += FacebookManager_sessionOpenedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += FacebookManager_dialogCompletedWithUrlEvent;

		bool isLoggedIn = false;
		
#if UNITY_ANDROID && SYLATRO_MANAGER_FACEBOOK
		Log.Debug(instance, "Initializing FacebookAndroid");
		FacebookAndroid.init(Debug.isDebugBuild);
		isLoggedIn = IsUserLoggedIn;
#endif

#if SYLATRO_MANAGER_FACEBOOK
		bool loadAppRequests = !string.IsNullOrEmpty(FacebookCombo.getAppLaunchUrl());
#else
		bool loadAppRequests = false; //we don't have a SYLATRO_MANAGER_FACEBOOK equiv
#endif

		if(isLoggedIn)
		{
#if SYLATRO_MANAGER_FACEBOOK
			Log.Debug(instance, "Initialized with existing access token");
#endif
			string key = SettingsManager.GetString("FACEBOOK_USER_DATA", string.Empty);
			Action<string> loadUserDataFromFacebookHandler = (error) =>
			{
				if(!string.IsNullOrEmpty(error)) 
				{
					Log.Error(instance, "Failed to get the current players Facebook data, logging out: {0}", error);
					Logout();
				}
				else if(loadAppRequests)
				{
					DeleteAppRequests();
				}
			};
			
			if(!string.IsNullOrEmpty(key))
			{
				Log.Debug(instance, "An existing Facebook session and user data cache was found using: {0}", key);
				var decodedValue = Json.decode(key);
				ParseUserDataObjects(null, decodedValue, loadUserDataFromFacebookHandler);
			}
			else
			{
				Log.Debug(instance, "An existing Facebook session was found but no user data has been cached, loading the users Facebook data from Facebook");
				LoadUserDataFromFacebook(loadUserDataFromFacebookHandler);
			}
		}
	}

	/**
	 * Gets whether or not the user is logged in
	 */
	public static bool IsUserLoggedIn
	{ 
		get 
		{ 
#if !UNITY_EDITOR && SYLATRO_MANAGER_FACEBOOK
         	return FacebookCombo.isSessionValid();
#else
			return false;
#endif
		} 
	}

	/**
	 * Gets the current Facebook id
	 */
	public static string FacebookId 
	{
		get
		{
			return _me != null ? _me.id : string.Empty;
		}
	}

	/**
	 * Gets the current access token
	 */
	public static string GetAccessToken()
	{
#if SYLATRO_MANAGER_FACEBOOK
		return FacebookCombo.getAccessToken();
#else
		return string.Empty;
#endif
	}

	/**
	 * Gets or sets whether the user has liked the application page
	 */
	public static bool HasLikedApplicationPage
	{
		get
		{
			return SettingsManager.GetInt("FACEBOOK_HAS_LIKED_APPLICATION") == 1;
		}
		
		private set
		{
			SettingsManager.SetInt("FACEBOOK_HAS_LIKED_APPLICATION", value ? 1 : 0);
		}
	}

	/**
	 * Whether or not we have completed the initial load of user data since either the app start or the last logout
	 */
	public static bool HasLoadedUserData
	{
		get;
		private set;
	}
	
	/**
	 * Gets the item that stores the reward for liking the Facebook page
	 */
	public static RewardItem GetLikeRewardItem()
	{
		string defaultRewardItem = "Coins200";
		string rewardItemKey = SettingsManager.GetString("FACEBOOK_LIKE_REWARD_ITEM", defaultRewardItem);

		RewardItem rewardItem = null;
		try
		{
			rewardItem = new RewardItem(rewardItemKey);
		}
		catch(Exception e)
		{
			Log.Error(instance, "Failed to parse Facebook like reward item key: {0}. {1}", rewardItemKey, e);
			rewardItem = new RewardItem(defaultRewardItem);
		}
		
		return rewardItem;
	}
	
	private void OnApplicationPause(bool didPause)
	{
		//did unpause, check if app launch url has changed
		string appLaunchUrl = null;
		if(!didPause)
		{
#if SYLATRO_MANAGER_FACEBOOK
			appLaunchUrl = FacebookCombo.getAppLaunchUrl();
#endif
			if(!string.IsNullOrEmpty(appLaunchUrl) && _lastApplicationLaunchUrl != appLaunchUrl)
			{
				_lastApplicationLaunchUrl = appLaunchUrl;
				
#if SYLATRO_MANAGER_FACEBOOK
				Log.Debug(instance, "Found application launch url: {0}", FacebookCombo.getAppLaunchUrl());
#endif
				DeleteAppRequests();
			}
		}
		
		if(!didPause && _verifyApplicationLikeOnUnpause)
		{
			_verifyApplicationLikeOnUnpause = false;
			VerifyApplicationPageLike();
		}
	}
	
	//Allows logging in inside the application
	public static void Login()
	{
		Log.Debug(instance, "Login()" );

		if(IsUserLoggedIn)
		{
			return;
		}
		
		_isNewLogin = true;
		Log.Debug(instance, "Login()" );
#if SYLATRO_MANAGER_FACEBOOK
		FacebookCombo.login();
#endif
	}
	
	//Log Out of Facebook
	public static void Logout()
	{
		Log.Debug(instance, "Logout()" );

		SettingsManager.DeleteKey("FACEBOOK_USER_DATA");
		_isNewLogin = false;
#if SYLATRO_MANAGER_FACEBOOK
		FacebookCombo.logout();
#endif
		_me = null;
		_friendIds.Clear();
	}

	/**
	 * Gets all app requests and issues a deletion batch request for all of them
	 */
	public static void DeleteAppRequests()
	{
		Log.Debug(instance, "DeleteAppRequests()");
		if(!IsUserLoggedIn)
		{
			Log.Warning(instance, "Cannot delete app requests when no user is logged in!");
			return;
		}
		
#if !UNITY_EDITOR && SYLATRO_MANAGER_FACEBOOK
		Facebook.instance.graphRequest ("me/apprequests", HTTPVerb.GET, (string error, object obj) => {
			if(!string.IsNullOrEmpty(error)) 
			{
				Log.Error(instance, "Failed to get apprequests: {0}", error);
				return;
			}
		
			FacebookAppRequestResult result = Json.decodeObject<FacebookAppRequestResult>(obj);
			IEnumerable<FacebookAppRequestResult.FacebookAppRequest> filteredRequests = result.data.Where(item => 
			{
				return item.application.id == FacebookAppId;
			});
			
			List<FacebookBatchRequest> batchRequests = new List<FacebookBatchRequest>();
			foreach(var request in filteredRequests)
			{
				Log.Debug(instance, "Found apprequest with id {0}, deleting in batch now...", request.id);
				batchRequests.Add(new FacebookBatchRequest(request.id, "DELETE"));	
			}

			Facebook.instance.graphRequestBatch (batchRequests,
				(string error2, object obj2) => 
				{
					if(!string.IsNullOrEmpty(error2))
					{
						Log.Error(instance, "Failed to delete Facebook apprequests: {0}", error2);
					}
				});
		});
#endif
	}
	
	/**
	 * Invites Facebook friends
	 */
	public static void InviteFriends()
	{
		Log.Debug(instance, "InviteFriends()");
		if(!IsUserLoggedIn)
		{
			Log.Warning(instance, "Cannot invite friends when no user is logged in!");
			return;
		}
		
		bool showMessageComposer = SettingsManager.GetInt("FACEBOOK_INVITE_FRIENDS_SHOW_MESSAGE_COMPOSER") == 1;
		if(showMessageComposer)
		{
			InputBox.Show(message: "MESSAGE_INVITE_FRIENDS", title: "TITLE_INVITE_FRIENDS_MESSAGE_COMPOSER", onResultCallback: (message) => 
			{
				if(!string.IsNullOrEmpty(message))
				{		
					ShowFacebookInviteFriendsDialog(message);
				}
			}, buttonPositiveText: "BUTTON_OK", buttonNegativeText: "BUTTON_CANCEL");
		}
		else
		{
			ShowFacebookInviteFriendsDialog(SingletonMonoBehaviour<LocalizationManager>.instance.Get("MESSAGE_INVITE_FRIENDS"));
		}
	}
	
	/**
	 * Likes the application page
	 */
	public static void LikeApplicationPage()
	{
		Log.Debug(instance, "LikeApplicationPage()");
		string httpUrl = FacebookPageUrl;
		
		string fbUrlScheme = "fb://page/" + ProductionFacebookPageId;
		string openUrl = SylatroNative.CanOpenUrl(fbUrlScheme) ? fbUrlScheme : httpUrl;
		_verifyApplicationLikeOnUnpause = true;
		Application.OpenURL(openUrl);
	}
	
	/**
	 * Reloads user data from Facebook
	 */
	public static void ReloadUserData()
	{
		Log.Debug(instance, "ReloadUserData()");
		if(!IsUserLoggedIn)
		{
			Log.Warning(instance, "Cannot reload user data when no user is logged in!");
			return;
		}
		
		LoadUserDataFromFacebook(null);
	}
	
	/**
	 * Gets an enumeration of all the friends registered with this application
	 */ 
	public static IEnumerable<string> GetFriendIds()
	{
		return _friendIds.AsReadOnly();
	}
	
	private static void ShowFacebookInviteFriendsDialog(string message)
	{
		var options = new Dictionary<string, string>() {
			{ "title", SingletonMonoBehaviour<LocalizationManager>.instance.Get("BUTTON_INVITE_FRIENDS") },
			{ "message", message },
		};
#if SYLATRO_MANAGER_FACEBOOK
		FacebookCombo.showDialog("apprequests", options);
#endif
	}
	
	private void VerifyApplicationPageLike()
	{
		bool performCheck = IsUserLoggedIn && SettingsManager.GetInt("FACEBOOK_VERIFY_APPLICATION_LIKE", 1) == 1;
		
		if(!performCheck)
		{
			Log.Debug(this, "Not performing Facebook application page like check, just rewarding...");
			
			//we don't check so just reward the player for pressing like
			RewardPlayerForApplicationPageLike();
			return;
		}
		
		Log.Debug(this, "Performing Facebook application page like check...");
		
		ActivityDialog.Show("PROMPT_PLEASE_WAIT");
#if SYLATRO_MANAGER_FACEBOOK
		Facebook.instance.graphRequest ("me/likes?fields=id", HTTPVerb.GET, (string error, object obj) => 
		{
			ActivityDialog.Hide();
			if(!string.IsNullOrEmpty(error)) 
			{
				Log.Error(instance, "Failed to get Facebook likes, rewarding player anyway: {0}", error);
				RewardPlayerForApplicationPageLike();
				return;
			}
			
			FacebookIdSearchResult result = Json.decodeObject<FacebookIdSearchResult>(obj);
			var pageLike = result.data.Where(item => 
			{
				return item.id == ProductionFacebookPageId;
			}).FirstOrDefault();
			
			bool hasLiked = pageLike != null;
			Log.Debug(this, "Received response from Facebook and application page was liked = {0}", hasLiked);
			if(hasLiked)
			{
				RewardPlayerForApplicationPageLike();
			}
			else
			{
				ActionUtils.TryCall(OnApplicationPageLikeFailed);
			}
			
		});
#endif
	}
	
	private void RewardPlayerForApplicationPageLike()
	{
		var likeRewardItem = GetLikeRewardItem();
		likeRewardItem.Consume();
		
		HasLikedApplicationPage = true;
		
		var currentMenuDetails = MenuPageManager.GetCurrentMenuDetails();
		
		currentMenuDetails.Add ("TotalPlayTime",
		                        SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic (StatisticType.PlayTime, StatisticStoreType.Total));
		currentMenuDetails.Add ("MissionId",
		                        SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.Id);
		
		AnalyticsManager.LogEvent ("LikeFacebookApplicationPage", currentMenuDetails);
		
		ActionUtils.TryCall(OnApplicationPageLikeSuccess);	
	}
	
	/**
	 * Loads the users Facebook data from Facebook
	 */
	private static void LoadUserDataFromFacebook(Action<string> result)
	{
                FacebookBatchRequest[] batch = new FacebookBatchRequest[] {
            new FacebookBatchRequest("me?fields=id,name", "GET"),
            new FacebookBatchRequest("me/friends?fields=id", "GET")
        };
		
		Log.Debug(instance, "Querying Facebook for user data");
#if SYLATRO_MANAGER_FACEBOOK
		Facebook.instance.graphRequestBatch(batch, (string error, object obj) => 
                                              {
			ParseUserDataObjects(error, obj, result);
		}
		                                    );
#endif
	}
	
	/**
	 * Parses the data from the batch request for user id and friends
	 * 
	 */
	private static void ParseUserDataObjects(string error, object obj, Action<string> result)
	{
		Log.Debug(instance, "Facebook returned user data");

		bool isSuccess = false;
		if(string.IsNullOrEmpty(error))
		{
			try
			{
				List<FacebookBatchResult> results = Prime31.Json.decodeObject<List<FacebookBatchResult>>(obj);
				_me = results[0].DecodeAs<FacebookMeResult>();
				
				FacebookFriendsResult friendResult = results[1].DecodeAs<FacebookFriendsResult>();
				_friendIds.Clear();
				_friendIds.AddRange (friendResult.data.Select(friend => friend.id));
				
				string json = Json.encode(obj);
				Log.Debug(instance, "Caching Facebook user data: {0}", json);

				SettingsManager.SetString("FACEBOOK_USER_DATA", json);
				
				isSuccess = true;
			}
			catch(Exception e)
			{
				Log.Error(instance, "Failed to parse Facebook user data: {0}", e);
				error = "Failed to parse Facebook user data: " + e.Message;
			}
		}
		else
		{
			Log.Error(instance, "Load of user data failed, logging out: {0}", error);
			Logout();
		}
		
		HasLoadedUserData = true;
		
		ActionUtils.TryCall(result, error);
		ActionUtils.TryCall(isSuccess ? OnLoadUserDataSuccess : OnLoadUserDataFailed);
	}

	private static void FacebookManager_loginFailedEvent(P31Error error)
	{
		Log.Error(instance, "Failed to log in user: {0}", error);
		_isNewLogin = false;
		Logout();
		ActionUtils.TryCall(OnLoginFailed, error.message);
	}
	
	private static void FacebookManager_sessionOpenedEvent()
	{
		if(!_isNewLogin)
		{
			Log.Debug(instance, "FacebookManager_sessionOpenedEvent() was triggered with an existing session, ignoring...");
			
			//this can happen when FacebookAndroid.init() is called!
			_isNewLogin = false;
			return;
		}
		
#if SYLATRO_MANAGER_FACEBOOK
		Log.Debug(instance, "Facebook login success");
#endif
		_isNewLogin = false;
		
		LoadUserDataFromFacebook ( (error) => 
		{
#if SYLATRO_MANAGER_FACEBOOK || UNITY_EDITOR
			Log.Debug(instance, "GetFacebookData(error: {0})", error.ToStringOrNullString());
#endif
			if(string.IsNullOrEmpty(error))
			{
				DeleteAppRequests();
				ActionUtils.TryCall(OnLoginSuccess);
			}
			else
			{
				Logout();
				ActionUtils.TryCall(OnLoginFailed, error);
			}
		});
	}

	private static void FacebookManager_dialogCompletedWithUrlEvent(string url)
	{
#if SYLATRO_MANAGER_FACEBOOK
		Log.Error(instance, "FacebookManager_dialogCompletedWithUrlEvent(url: {0})", url);
		int recipientCount = url.CountOccurances("to%", StringComparison.InvariantCulture);
		if(recipientCount > 0)
		{
			var currentMenuDetails = MenuPageManager.GetCurrentMenuDetails();
			currentMenuDetails.Add("RecipientCount", recipientCount);
			currentMenuDetails.Add ("TotalPlayTime",
			                        SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic (StatisticType.PlayTime, StatisticStoreType.Total));
			currentMenuDetails.Add ("MissionId",
			                        SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.Id);
			
			AnalyticsManager.LogEvent ("InviteFacebookFriends", currentMenuDetails);
		}
#endif
	}
	
	private class FacebookBatchResult : FacebookBaseDTO
	{
		public int code;
		public string body;

		public T DecodeAs<T>() where T : new()
		{
			return Prime31.Json.decodeObject<T> (Prime31.Json.decode (body));
		}
	}
	
	private class FacebookAppRequestResult : FacebookBaseDTO
	{
		public List<FacebookAppRequest> data = new List<FacebookAppRequest>();
		private FacebookFriendsResult p;
		
		public class FacebookAppRequest : FacebookBaseDTO
		{
			public string id;
			public FacebookAppRequestApplication application;
		}
		
		public class FacebookAppRequestApplication : FacebookBaseDTO
		{
			public string id;
			public string name;
		}
	}
	
	public class FacebookIdSearchResult : FacebookBaseDTO
	{
		public List<FacebookObjectId> data = new List<FacebookObjectId>();
		public FacebookResultsPaging paging;
		
		public class FacebookObjectId : FacebookBaseDTO
		{
			public string id;
		}
	}
}
