using System;
using System.Collections;
using UnityEngine;
using ZensaLor;

public class PushNotificationManager : SingletonMonoBehaviour<PushNotificationManager>, ISylatroManager
{
	public float _askBeforeURLTimeBuffer = 3f;

	#region Private fields

	/// <summary>
	/// A global variable so that registration and the notification check are executed only on the first start
	/// </summary>
	private static bool _isFirstStart = true;

	#endregion
	
	#region ISylatroManager
	
	void ISylatroManager.SetupPreInstantiation()
	{
	}
	
	bool ISylatroManager.CanBeInstantiated 
	{
		get 
		{
			return false;
		}
	}

	#endregion


	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Unity Message.
	/// On the first start registers for push notifications and checks for a pending remote notification.
	/// </summary>
	public void Start()
	{
		// Only check and notifications on startup, so it only triggers once per app life-cycle
		if(_isFirstStart)
		{
			// The flag is static, so a later instance's Start does not register or check again in
			// the same process.
			RegisterForPushNotifications();
			
			_isFirstStart = false;
			
			CheckForRemoteNotification();
		}
	}

	/// <summary>
	/// Resuming is the only other path into the check. Start covers the cold start.
	/// </summary>
	public void OnApplicationPause(bool didPause)
	{
		if(!didPause)
		{
			// Coming back from pause... check for remote notification
			CheckForRemoteNotification();
		}
	}

	/// <summary>
	/// Only the "url" instruction is acted on. Other keys are just logged.
	/// </summary>
	void ProcessCommandHashTable(Hashtable command)
	{
		Log.Debug(this, "Found {0} command instructions in notification, processing.", command.Count);
		foreach(string key in command.Keys)
		{
			Log.Debug(this, "Found command instruction '{0}:{1}'", key, command[key]);
			if(key == "url")
			{
				var url = command[key].ToString();
				if (!url.StartsWith("http://") && !url.Contains("://"))
				{
					url = "http://" + url;
				}

				Application.OpenURL(url);
			}
		}

	}

	void CheckForRemoteNotification()
	{
		string payload = null;
		if(SylatroNative.TryGetPushNotificationData(out payload))
		{
			Log.Debug(this, "Received remote notification, payload: {0}", payload);
			// Clear notifications now, otherwise they linger in the notification bar for ever.
			SylatroNative.ClearAllDisplayedNotifications();

			var jsonData = MiniJsonExtensions.hashtableFromJson(payload);
			if(jsonData.ContainsKey("cmd"))
			{
				ProcessCommandHashTable(JsonDataExtensions.GetValueAsHashtable(jsonData, "cmd", true));
			}
			else
			{
				Log.Debug(this, "No command found in payload!");
			}
		}
		else
		{
			Log.Debug(this, "No remote notifications found");
		}
	}

	/// <summary>
	/// Debug builds use the debug key pair. The last argument is true only for non-debug builds.
	/// </summary>
	void RegisterForPushNotifications()
	{	
		var appKey = Debug.isDebugBuild ? "YOUR_UA_DEBUG_APP_KEY" : "YOUR_UA_APP_KEY";
		var appSecret = Debug.isDebugBuild ? "YOUR_UA_DEBUG_APP_SECRET" : "YOUR_UA_APP_SECRET";
		var gcmSender = "YOUR_GCM_SENDER_ID";
		
		Log.Debug(this, "Registering for {0} remote notifications using UrbanAirship with key {1}, GCM Sender: {2}", Debug.isDebugBuild ? "debug" : "production", appKey, gcmSender);

		SylatroNative.RegisterForUAPushNotifications(appKey, appSecret, gcmSender, Debug.isDebugBuild == false);
	}
}
