using System;
using System.Collections;
using ZensaLor;

/// <summary>
/// IsAvailable means the server's CurrentVersion is newer than the running app. IsRequired means
/// its RequiredVersion is newer.
/// </summary>
public class UpdateVersionData
{
	public UpdateVersionData(string jsonText)
	{            	
		IsAvailable = false;
		
		// Null or empty text leaves both flags false and both versions null.
		if(string.IsNullOrEmpty(jsonText))
		{
			return;
		}
		
		// Tracks the field being read so the error log names it.
		string key = null;
		
		try {
			// Populate the member values
			var jsonData = MiniJsonExtensions.hashtableFromJson(jsonText);
			
			RequiredVersion = new Version((string) jsonData[key = "RequiredVersion"]);
			CurrentVersion = new Version((string) jsonData[key = "CurrentVersion"]);
			
			// check if an update is available and if it is required. The latter means the app should stop
			// whatever it is doing and force the player to update their version
			var currentVersion = SylatroNative.GetApplicationVersion();
			IsAvailable = (CurrentVersion > currentVersion);
			// If parsing throws earlier, both flags stay false even though RequiredVersion may
			// already be set.
			IsRequired = (RequiredVersion > currentVersion);

			// ExtraData is optional and stays null when absent. A failure here keeps the flags
			// already computed.
			if(jsonData.ContainsKey(key = "ExtraData"))
			{
				ExtraData = jsonData.GetValueAsHashtable(key = "ExtraData", true);
			}
		}
		catch(System.Exception ex) {
			
			// Log the error
			if(key != null)
			{
				Log.Error(this, "Error parsing version update json on key '{0}':\n{1}", key, ex);	
			}
			else
			{
				Log.Error(this, "Error parsing version update json: {0}", ex);
			}
		}	
		
	}

	public bool IsAvailable { get; private set; }
	public bool IsRequired { get; private set; }
	public Version RequiredVersion { get; private set; }
	public Version CurrentVersion { get; private set; }

	public Hashtable ExtraData {get; private  set;}

	public override string ToString()
	{
		return string.Format("[UpdateVersionData: IsAvailable={0}, IsRequired={1}, RequiredVersion={2}, CurrentVersion={3}, ExtraData={4}]", IsAvailable, IsRequired, RequiredVersion, CurrentVersion, ExtraData);
	}

	
}
