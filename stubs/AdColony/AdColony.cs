// Stand-in for the AdColony Unity plug-in: V4VC videos are available in the configured zones and reported watched to the end.
using System.Collections.Generic;
using UnityEngine;

public static class AdColony
{
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    public static V4VCResultDelegate OnV4VCResult;

    static readonly List<string> s_zones = new List<string>();

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        s_zones.Clear();
        if (zoneIds != null) s_zones.AddRange(zoneIds);
    }

    public static bool IsV4VCAvailable(string zoneId) { return s_zones.Contains(zoneId); }

    public static bool ShowV4VC(bool popupResult, string zoneId)
    {
        if (!s_zones.Contains(zoneId)) return false;
        Debug.Log("AdColony: ShowV4VC " + zoneId);
        if (OnV4VCResult != null) OnV4VCResult(true, "reward", 1);
        return true;
    }
}
