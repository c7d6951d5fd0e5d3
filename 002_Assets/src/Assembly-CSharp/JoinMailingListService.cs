/*
 * Signs an email address up for a mailing list over HTTP and reports the result through a
 * caller-supplied callback. JoinMailingList cancels any coroutine still running on this behaviour
 * and starts JoinMailingListCoroutine, so only the latest request completes. An abandoned request
 * never invokes its callback. The coroutine shows a wait dialog, builds a JSON string with
 * GenerateJSONRequest and posts it as one form field. It then hides the dialog and reads the same
 * reply twice: once for a response code and once for a special-reward string.
 */
using ZensaLor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Service for handling Joining the 'mailing list' for special rewards.
/// </summary>
public class JoinMailingListService : SingletonMonoBehaviour<JoinMailingListService>
{
	#region Constants
	/// <summary>
	/// URL used for join mailing list requests.
	/// </summary>
	const string JOIN_MAILING_LIST_REQUEST_URL = "https://www.mailinglist.example/bin/emailsignup.php";

	/// <summary>
	/// Form key to send the join mailing list request to.
	/// </summary>
	const string JOIN_MAILING_LIST_REQUEST_KEY = "jsonData";

	/// <summary>
	/// Join Mailing List request command.
	/// </summary> 
	const string JOIN_MAILING_LIST_REQUEST_COMMAND = "signup";

	/// <summary>
	/// The Keys for the join mailingl list response.
	/// </summary>
	const string JOIN_MAILING_LIST_RESPONSE_KEY = "response";
	const string JOIN_MAILING_LIST_SPECIAL_REWARD_KEY = "specialReward";

	#endregion

	#region Private methods
	
	string GenerateJSONRequest(string email, string deviceType, string applicationId)
	{
		IDictionary<string, string> jsonData = new Dictionary<string, string>(5);
		jsonData.Add("command", JOIN_MAILING_LIST_REQUEST_COMMAND);
		jsonData.Add("email", email);
		jsonData.Add("deviceType", deviceType);
		jsonData.Add("application", applicationId);
				
		string jsonRequest = MiniJSON.jsonEncode(jsonData);
		
		return jsonRequest;
	}

	IEnumerator JoinMailingListCoroutine(string email, OnServerResponseDelegate callback) 
	{
		yield return new WaitForSeconds(0.1f);

		ActivityDialog.Show("PROMPT_PLEASE_WAIT");
		
		string jsonRequest = GenerateJSONRequest(email, SystemInfo.deviceModel.ToString(), "zombitsu");
		
		Log.Debug(this, "JoinMailingList({0})\n{1}", email, jsonRequest);
		
		WWWForm formData = new WWWForm();
		formData.AddField(JOIN_MAILING_LIST_REQUEST_KEY, jsonRequest);
		
		// Send to the server.
		var request = new WWW(JOIN_MAILING_LIST_REQUEST_URL, formData);		
		yield return request;
		
		ActivityDialog.Hide();
		
		// Process response
		ResponseCode responseCode = ResponseCode.error;
		string specialReward = string.Empty;
		// A non-empty error means the request itself failed. The body is not parsed, so the
		// callback receives error and an empty reward.
		if (!string.IsNullOrEmpty(request.error)) {
			// Unable to cope with the error.
			Log.Warning(this, "Encountered server error '{0}'", request.error);
			responseCode = ResponseCode.error;			
		}
		else {
			responseCode = ProcessUseCodeResponseJSON(request.text);
			specialReward = ProcessSpecialRewardJSON(request.text);
		}
		
		// Ensure request is disposed
		try {
			// Any exception from Dispose is swallowed so that the callback below still runs.
			request.Dispose();
		}
		catch {			
		}
				
		callback(responseCode, specialReward);
	}
		
	ResponseCode ProcessUseCodeResponseJSON(string json)
	{
		ResponseCode responseCode = ResponseCode.error;
		// The JSON is parsed here and parsed again in ProcessSpecialRewardJSON. If it does not
		// parse, both methods fall back to their defaults: error and an empty string.
		var hashTable = MiniJsonExtensions.hashtableFromJson(json);
		if(hashTable != null && hashTable.ContainsKey(JOIN_MAILING_LIST_RESPONSE_KEY))
		{
			var responseText = hashTable[JOIN_MAILING_LIST_RESPONSE_KEY].ToString();
			
			Log.Debug(this, "Received mail list subscription response '{0}' from server", hashTable[JOIN_MAILING_LIST_RESPONSE_KEY]);
			// Enum.IsDefined matches member names exactly and is case-sensitive. For example,
			// "pending_verification" maps to pending_verification, while "Subscribed" or an
			// unknown value leaves error.
			if(Enum.IsDefined(typeof(ResponseCode), responseText))
			{		
				responseCode = (ResponseCode) Enum.Parse(typeof(ResponseCode), responseText);
			}
		}
		return responseCode;
	}

	/// <summary>
	/// Returns the reward value's ToString(), or an empty string when the key is absent.
	/// </summary>
	string ProcessSpecialRewardJSON(string json)
	{
		string specialReward = string.Empty;
		var hashTable = MiniJsonExtensions.hashtableFromJson(json);
		if(hashTable != null && hashTable.ContainsKey(JOIN_MAILING_LIST_SPECIAL_REWARD_KEY))
		{
			specialReward = hashTable[JOIN_MAILING_LIST_SPECIAL_REWARD_KEY].ToString();
			Log.Debug(this, "Received special reward '{0}' from server", hashTable[JOIN_MAILING_LIST_SPECIAL_REWARD_KEY]);
		}
		else
		{
			Log.Debug(this, "No Special Reward found in JSON");
		}
		return specialReward;
	}

	#endregion


	public enum ResponseCode { error, subscribed, pending_verification, none };

	public delegate void OnServerResponseDelegate(ResponseCode responseCode, string specialReward);

	public void JoinMailingList(string email, OnServerResponseDelegate callback)
	{
		// Stopping all coroutines here also abandons any earlier request that is still in flight.
		base.StopAllCoroutines();
		StartCoroutine(JoinMailingListCoroutine(email, callback));
	}

}
