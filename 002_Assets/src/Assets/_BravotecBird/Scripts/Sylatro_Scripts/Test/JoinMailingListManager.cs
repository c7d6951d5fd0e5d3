using System;
using System.Collections.Generic;
using ZensaLor;
using UnityEngine;

/// <summary>
/// Manages the process of joining the email list via a popup, and subsequently giving consumables
/// </summary>
public class JoinMailingListManager : SingletonMonoBehaviour<JoinMailingListManager>
{
	public delegate void OnJoinedMailingListDelegate(string emailAddress);
	public static Action<string> OnJoinedMailingList;

	static string _lastUsedEmailAddress = string.Empty;
	/// <summary>
	/// This starts as error rather than none, so resume checks in OnApplicationPause are allowed
	/// before any response arrives.
	/// </summary>
	static JoinMailingListService.ResponseCode _lastEmailListResponseCode = JoinMailingListService.ResponseCode.error;

	bool _isAlertShowing = false;
	
	/// <summary>
	/// Gets the display label data for the "BUTTON_JOIN_EMAIL_LIST" button
	/// </summary>
	/// <value>The display label data</value>
	public static LocalizationManager.LocalizedText DisplayLabelData
	{
		get { 
			return (SingletonMonoBehaviour<LocalizationManager>.instance).GetEx("BUTTON_JOIN_EMAIL_LIST", true, SettingsManager.JoinMailingListRewardItem.Name);
		}
	}
	
	/// <summary>
	/// Displays the "Join Email List" prompt
	/// </summary>
	public void JoinEmailList()
	{
		string message = string.Format((SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_JOIN_MESSAGE"), SylatroNative.GetApplicationName(), SettingsManager.JoinMailingListRewardItem.Name);
		// The last valid address is filled in so a retry need not retype it.
		InputBox.Show(message, "PROMPT_EMAIL_LIST_JOIN_TITLE", _lastUsedEmailAddress, InputBox_OnResultCallback);
	}

	/// <summary>
	/// Called when the user has clicked OK/Cancel and/or entered an email address
	/// </summary>
	/// <param name="email">Email.</param>
	void InputBox_OnResultCallback(string email)
	{
		if (string.IsNullOrEmpty(email)) { return; } //Canceled

		// Invalid addresses are dropped with no message, and only a valid one is remembered.
		if (email.IsValidEmail())
		{
			_lastUsedEmailAddress = email;
			
			JoinMailingList(email);
		}
	}

	void ShowAlertPrompt(string title, string message)
	{
		_isAlertShowing = true;

		MessageBox.Show(message, title, MessageBoxButtonStyle.Ok, AlertPrompt_AlertButtonClicked);
	}
	void AlertPrompt_AlertButtonClicked(bool result)
	{
		_isAlertShowing = false;
	}


	void ShowAlertPromptEmailVerification(string title, string message)
	{
		_isAlertShowing = true;

		MessageBox.Show(message, title, MessageBoxButtonStyle.Ok, AlertPromptEmailVerification_AlertButtonClicked);
	}

	void AlertPromptEmailVerification_AlertButtonClicked (bool result)
	{
		_isAlertShowing = false;

		// After the user acknowledges, the address is re-checked silently. A result that is still
		// pending is only cached, so this prompt does not show again in a loop.
		JoinMailingListSilent(_lastUsedEmailAddress);
	}

	void JoinMailingList(string email)
	{
		JoinMailingListService.instance.JoinMailingList(email, JoinMailingListService_OnServerResponse);
	}

	void JoinMailingListSilent(string email)
	{
		JoinMailingListService.instance.JoinMailingList(email, JoinMailingListService_OnServerResponse_SilentForAwaitingVerification);
	}

	void JoinMailingListService_OnServerResponse_SilentForAwaitingVerification (JoinMailingListService.ResponseCode responseCode, string specialReward)
	{
		// Other codes, including subscribed and error, go through the normal handler with its
		// alerts and rewards.
		if (responseCode == JoinMailingListService.ResponseCode.pending_verification)
		{
			//Do nothing
			_lastEmailListResponseCode = responseCode; //Cache it for later checks
		}
		else
		{
			//Handle the response normally
			JoinMailingListService_OnServerResponse(responseCode, specialReward);
		}
	}

	void JoinMailingListService_OnServerResponse (JoinMailingListService.ResponseCode responseCode, string specialReward)
	{
		_lastEmailListResponseCode = responseCode; //Cache it for later checks
		
		switch (responseCode)
		{
			case JoinMailingListService.ResponseCode.pending_verification:
				//Required: Verify email address
				ShowAlertPromptEmailVerification((SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_VERIFY_TITLE"), (SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_VERIFY_MESSAGE"));
				break;
			case JoinMailingListService.ResponseCode.subscribed:

				//Don't continue checking if we know it's verified already
				if (SettingsManager.HasVerifiedJoinMailingListAddress) { break; }

				//No verification was required. Success!
				SettingsManager.JoinedMailingListEmail = _lastUsedEmailAddress;
				// Clearing the address makes IsVerifingEmailAddress false, which stops further
				// checks on resume.
				_lastUsedEmailAddress = string.Empty;

				string messageSuccess = string.Format((SingletonMonoBehaviour<LocalizationManager>.instance).GetWithLineFeeds("PROMPT_EMAIL_LIST_VERIFIED_MESSAGE"), SylatroNative.GetApplicationName());
				ShowAlertPrompt((SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_VERIFIED_TITLE"), messageSuccess);
				
				//Give Consumables
				SettingsManager.JoinMailingListRewardItem.Consume();
				
				//Analytics
				LogJoinMailingListSuccess();
				
				//Special Reward
				RewardItem specialRewardItem = GetSpecialReward(specialReward);
				// This is null unless the server string parses and the item is valid, so having no
				// special reward is the normal case.
				if (specialRewardItem != null)
				{
					Log.Debug(this, "Validated Special Reward:{0}", specialRewardItem.Name);
					specialRewardItem.Consume();
					
					string specialRewardMessage = string.Format((SingletonMonoBehaviour<LocalizationManager>.instance).GetWithLineFeeds("PROMPT_EMAIL_LIST_SPECIAL_REWARD_MESSAGE"), specialRewardItem.Name);
					ShowAlertPrompt((SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_SPECIAL_REWARD_TITLE"), specialRewardMessage);
				}

				//Callback
				ActionUtils.TryCall(OnJoinedMailingList, SettingsManager.JoinedMailingListEmail);

				break;
			case JoinMailingListService.ResponseCode.error:
				//Error
				ShowAlertPrompt((SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_ERROR_TITLE"), (SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_EMAIL_LIST_ERROR_MESSAGE"));
				break;
			// The none code and any unlisted codes do nothing, but they remain cached above.
			default: break;
		}
	}

	void LogJoinMailingListSuccess()
	{
		Dictionary<string, object> analyticsData = new Dictionary<string, object>();
		// Menu details are added only while a menu page manager exists.
		if (MenuPageManager.instance != null)
		{
			DictionaryExtensions.AddRange(analyticsData, MenuPageManager.GetCurrentMenuDetails());
		}
		
		AnalyticsManager.LogEvent("Join Mailing List: Success", analyticsData);
	}

	RewardItem GetSpecialReward(string specialReward)
	{
		//Special Reward?
		RewardItem specialRewardItem = null;
		
		if (!string.IsNullOrEmpty(specialReward))
		{
			//Parse the String
			string rewardString = ParseRewardString(specialReward);
			
			//Valid?
			if (!string.IsNullOrEmpty(rewardString))
			{
				RewardItem testReward = new RewardItem(rewardString);
				if (testReward.IsValid)
				{
					specialRewardItem = testReward;
				}
			}
		}

		return specialRewardItem;
	}

	public void OnApplicationPause(bool didPause)
	{
		// This runs only on resume, when a check is outstanding, no alert is up, and the last
		// response was not none.
		if (!didPause && IsVerifingEmailAddress && _lastEmailListResponseCode != JoinMailingListService.ResponseCode.none)
		{
			//When the user goes and verifies, we must now check their Join status
			Log.Debug(this, "OnApplicationPause() Attempting to check email list subscription");
			JoinMailingListSilent(_lastUsedEmailAddress);
		}
		else
		{
			Log.Debug(this, "OnApplicationPause() Not attempting to check email list subscription");
		}
	}

	/// <summary>
	/// Parses the reward string into the reward name
	/// </summary>
	/// <returns>The reward string.</returns>
	/// <param name="specialReward">The message, i.e. "zombitsu.Flying Zombits Soda +8g"</param>
	string ParseRewardString(string specialReward)
	{
		Log.Debug(this, "Parsing Special Reward String:{0}", specialReward);
		if (string.IsNullOrEmpty(specialReward)) { return string.Empty; }

		//Prefix Example: "zombitsu.Flying Zombits Soda +8g"
		
		//Split by '.'
		char[] charsPeriodDelimeter = new char[] { '.' };
		// "zombitsu.Flying Zombits Soda +8g" splits into "zombitsu" and "Flying Zombits Soda +8g".
		// Empty parts are dropped, so "zombitsu..X" also gives two parts. The prefix comparison
		// ignores case. A name containing another '.' gives three parts and returns an empty
		// string.
		string[] array = specialReward.Split(charsPeriodDelimeter, StringSplitOptions.RemoveEmptyEntries);

		//Trim the prefix. Must match "zombitsu."
		if (array.GetLength(0) == 2 && array[0].ToString().ToUpper() == "zombitsu".ToUpper())
		{
			return array[1];
		}

		return string.Empty;
	}

	bool IsVerifingEmailAddress
	{
		get { 
			// This is true while an address has been tried but not yet verified and no alert is
			// open.
			return (!_isAlertShowing && !SettingsManager.HasVerifiedJoinMailingListAddress && !string.IsNullOrEmpty(_lastUsedEmailAddress));
		}
	}
}
