/*
 * Picks the debug or release Parse application id and .NET key from Debug.isDebugBuild and writes
 * them into the ParseInitializeBehaviour before instantiation. RequireComponent keeps that
 * component on the GameObject, but _parseInitializeBehaviour must still be assigned before
 * SetupPreInstantiation runs.
 */
using UnityEngine;
using Parse;

[RequireComponent (typeof(ParseInitializeBehaviour))]
public class ParseManager : SingletonMonoBehaviour<ParseManager>, ISylatroManager
{
    public ParseInitializeBehaviour _parseInitializeBehaviour;

    #region ISylatroManager impl

    public void SetupPreInstantiation ()
    {
        var applicationId = (Debug.isDebugBuild) ? "YOUR_DEBUG_PARSE_APPLICATION_ID" : "YOUR_PARSE_APPLICATION_ID";
        var dotnetKey = (Debug.isDebugBuild) ? "YOUR_DEBUG_PARSE_DOTNET_KEY" : "YOUR_PARSE_DOTNET_KEY";
        
        Log.Debug (this, "Initializing Parse with applicationId: {0}", applicationId);
        
        _parseInitializeBehaviour.applicationID = applicationId;
        _parseInitializeBehaviour.dotnetKey = dotnetKey;
    }
    
    public bool CanBeInstantiated
    {
        get
        {
            return true;
        }
    }

	#endregion

}
