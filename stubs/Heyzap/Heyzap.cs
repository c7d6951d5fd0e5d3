// Stand-in for the Heyzap Unity SDK (HeyzapAds, HZIncentivizedAd, HZInterstitialAd): fetch makes an ad available, show reports it watched.
using System.Collections.Generic;
using UnityEngine;

public static class HeyzapAds
{
    public const int FLAG_NO_OPTIONS = 0;
    public static string publisherId;

    public static void start(string publisherId, int options)
    {
        HeyzapAds.publisherId = publisherId;
    }

    public static void showMediationTestSuite()
    {
        Debug.Log("Heyzap: showMediationTestSuite");
    }
}

public static class HZIncentivizedAd
{
    public delegate void AdDisplayListener(string state, string tag);

    static AdDisplayListener s_listener;
    static readonly HashSet<string> s_fetched = new HashSet<string>();

    public static void setDisplayListener(AdDisplayListener listener) { s_listener = listener; }

    /// <summary>
    /// Fetch succeeds and reports "available" at once here, and show reports a completed view. The
    /// Heyzap SDK loads ads over the network, so a fetch can fail and a view can end incomplete.
    /// </summary>
    public static void fetch(string tag)
    {
        s_fetched.Add(tag);
        Notify("available", tag);
    }

    public static bool isAvailable(string tag) { return s_fetched.Contains(tag); }

    public static void show(string tag)
    {
        s_fetched.Remove(tag);
        Debug.Log("Heyzap: HZIncentivizedAd.show " + tag);
        Notify("show", tag);
        Notify("incentivized_result_complete", tag);
        Notify("hide", tag);
    }

    static void Notify(string state, string tag)
    {
        if (s_listener != null) s_listener(state, tag);
    }
}

public static class HZInterstitialAd
{
    static readonly HashSet<string> s_fetched = new HashSet<string>();

    public static void fetch(string tag) { s_fetched.Add(tag); }
    public static bool isAvailable(string tag) { return s_fetched.Contains(tag); }

    public static void show(string tag)
    {
        s_fetched.Remove(tag);
        Debug.Log("Heyzap: HZInterstitialAd.show " + tag);
    }
}
