using System;
using ZensaLor;
using UnityEngine;

public class NewsManager : SingletonMonoBehaviour<NewsManager>, ISylatroManager
{
	#region ISylatroManager interface

	public void SetupPreInstantiation()
	{
	}

	public bool CanBeInstantiated {
		get {
			return false;
		}
	}

	#endregion

	#region Constants

	private const string NEWS_SETTING_KEY = "NEWS";
	private const string NEWS_LAST_READ_ID = "NEWS_LAST_READ_ID";
	#endregion

	#region Classes
	/// <summary>
	/// Built from the news setting JSON. IsValid is true only when parsing succeeds, the Id is not
	/// the stored last-read id, and the local time lies within ValidFrom..ValidTo.
	/// </summary>
	public class NewsItem
	{
		public NewsItem(string jsonText)
		{
			// Records the key being read so the error log names the field that failed.
			string key = null;
			IsValid = false;

			try
			{
				// Populate our member values from the Json Text
				var jsonData = MiniJsonExtensions.hashtableFromJson(jsonText);

				Id = (string) jsonData[key = "Id"];
				// The fallbacks MinValue and MaxValue leave the window open on that side.
				ValidFrom = jsonData.ParseDateTime(key = "ValidFrom", DateTime.MinValue);
				ValidTo = jsonData.ParseDateTime(key = "ValidTo", DateTime.MaxValue);

				// A date with no time part covers the whole day. For example, midnight becomes
				// 23:59:59 on the same day.
				if(ValidTo.TimeOfDay.TotalSeconds == 0)
				{
					// Add the remainder of the day
					ValidTo = ValidTo.Add(new TimeSpan(0, 23, 59, 59));
				}

				Description = jsonData.GetLocalizedSubItemValueAsString(key = "Description", LocalizationManager.instance.CurrentLanguage);


			}
			catch(Exception ex)
			{
				if(key != null)
				{
					Log.Error(this, "Error parsing json on key '{0}':\n{1}", key, ex);
				}
				else
				{
					Log.Error(this, "Error parsing json: {0}", ex);
				}
				return;
			}

			// Not reached after a parse error, so IsValid stays false. DateTime.Now compares
			// against the device's local clock.
			IsValid = !HasBeenRead && DateTime.Now >= ValidFrom && DateTime.Now <= ValidTo;
			Log.Debug(this, "Found valid news item, Id: {0}, ValidFrom: {1}, ValidTo: {2}, Description: {3}, HasBeenRead: {4}, IsValid: {5}", Id, ValidFrom, ValidTo, Description, HasBeenRead, IsValid);
		}

		public bool IsValid { get; private set; }
		public string Id { get; private set; }
		public DateTime ValidFrom { get; private set; }
		public DateTime ValidTo { get; private set; }
		public string Description { get; private set; }
		public bool HasBeenRead 
		{ 
			get
			{
				// Only one id is remembered, so marking another item as read replaces the previous
				// one.
				return SettingsManager.GetString(NEWS_LAST_READ_ID, string.Empty) == Id;
			}
			set
			{
				// Setting false, or setting true on an invalid item, clears the stored id.
				SettingsManager.SetString(NEWS_LAST_READ_ID, (value && IsValid) ? Id : string.Empty);
			}
		}

		public override string ToString()
		{
			return string.Format("[NewsItem: IsValid={0}, Id={1}, ValidFrom={2}, ValidTo={3}, Description={4}, HasBeenRead={5}]", IsValid, Id, ValidFrom, ValidTo, Description, HasBeenRead);
		}
	};
	#endregion

	#region Properties

	/// <summary>
	/// Gets the most recently received news item, or null if none has been received.
	/// </summary>
	public NewsItem CurrentNewsItem { get; private set; }

	/// <summary>
	/// Callback Action to be invoked when a new NewsItem is received by the app
	/// </summary>
	public static Action<NewsItem> OnNewNewsItem;

	#endregion

	#region Lifecyle functions
	protected override void Awake()
	{
		base.Awake();

		// Check for news whenever the settings are updated
		SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
		Log.Debug(this, "Awake()");
	}
	#endregion 

	#region Private fucntion
	/// <summary>
	/// Rebuilds the item on every settings update, so the callback fires on each update while the
	/// item stays valid and unread.
	/// </summary>
	private void SettingsUpdateManager_OnSettingsUpdated()
	{
		// Check for new news item
		var json = SettingsManager.GetString(NEWS_SETTING_KEY, string.Empty);
		Log.Debug(this, "SettingsUpdateManager_OnSettingsUpdated({0})", json);

		if (!string.IsNullOrEmpty(json))
		{
			Log.Debug(this, "Found news item, processing...");
			CurrentNewsItem = new NewsItem(json);

			// Only trigger the callback if the news item is valid.
			if(CurrentNewsItem.IsValid)
			{
				ActionUtils.TryCall(OnNewNewsItem, CurrentNewsItem);
			}
		}
		else
		{
			Log.Debug(this, "No new news item found.");
		}
	}
	#endregion
}
