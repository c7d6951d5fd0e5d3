// Stand-in for the TapForTap Unity plug-in: preparing an interstitial or app wall makes it ready; showing it reports shown and dismissed; RemoveAdView is counted.
using UnityEngine;

public interface ITapForTapInterstitial
{
    void OnReceive();
    void OnShow();
    void OnTap();
    void OnDismiss();
    void OnFail(string reason);
}

public interface ITapForTapAppWall
{
    void OnReceive();
    void OnShow();
    void OnTap();
    void OnDismiss();
    void OnFail(string reason);
}

public static class TapForTap
{
    static ITapForTapInterstitial s_interstitialListener;
    static ITapForTapAppWall s_appWallListener;

    public static void initialize(string apiKey) { }

    public static void setInterstitiallListener(ITapForTapInterstitial listener) { s_interstitialListener = listener; }
    public static void setAppWallListener(ITapForTapAppWall listener) { s_appWallListener = listener; }

    /// <summary>
    /// Here OnReceive comes at once, inside this call, and no ad is loaded; this stub never calls
    /// OnTap or OnFail, and initialize ignores its key.
    /// </summary>
    public static void PrepareInterstitial()
    {
        if (s_interstitialListener != null) s_interstitialListener.OnReceive();
    }

    public static void ShowInterstitial()
    {
        Debug.Log("TapForTap: ShowInterstitial");
        if (s_interstitialListener == null) return;
        s_interstitialListener.OnShow();
        s_interstitialListener.OnDismiss();
    }

    public static void PrepareAppWall()
    {
        if (s_appWallListener != null) s_appWallListener.OnReceive();
    }

    public static void ShowAppWall()
    {
        Debug.Log("TapForTap: ShowAppWall");
        if (s_appWallListener == null) return;
        s_appWallListener.OnShow();
        s_appWallListener.OnDismiss();
    }

    public static int RemoveAdViewCount;

    public static void RemoveAdView() { RemoveAdViewCount++; }
}
