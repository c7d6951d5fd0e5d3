using UnityEngine;

public class DisplayMetricsProviderAndroid : IDisplayMetricsProvider
{
  public DisplayMetricsProviderAndroid()
  {
    #if UNITY_ANDROID && !UNITY_EDITOR
    if (Application.platform != RuntimePlatform.Android) return;

    using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
    using (AndroidJavaClass cls_DisplayMetrics = new AndroidJavaClass("android.util.DisplayMetrics"))
    using (AndroidJavaObject DisplayMetrics = new AndroidJavaObject("android.util.DisplayMetrics"))
    using (AndroidJavaObject ObjActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
    using (AndroidJavaObject ObjWindowManager = ObjActivity.Call<AndroidJavaObject>("getWindowManager"))
    using (AndroidJavaObject ObjDisplay = ObjWindowManager.Call<AndroidJavaObject>("getDefaultDisplay"))
    {
      ObjDisplay.Call("getMetrics", DisplayMetrics);

      // Soft values (doesn't account for Overscan Safe Zone or External Display Support)
      this.ScreenWidthSoft = DisplayMetrics.Get<int>("widthPixels");
      this.ScreenHeightSoft = DisplayMetrics.Get<int>("heightPixels");
      this.ScreenDPISoft = DisplayMetrics.Get<int>("densityDpi");

      // Hard values
      ObjDisplay.Call("getRealMetrics", DisplayMetrics);
      this.ScreenWidthHard = DisplayMetrics.Get<int>("widthPixels");
      this.ScreenHeightHard = DisplayMetrics.Get<int>("heightPixels");
      this.ScreenDPIHard = DisplayMetrics.Get<int>("densityDpi");
    }

    #endif
  }


  public int ScreenWidthHard { get; private set; }
  
  public int ScreenHeightHard { get; private set; }

  public int ScreenWidthSoft { get; private set; }
  
  public int ScreenHeightSoft { get; private set; }

  public float ScreenDPIHard { get; private set; }
  
  public float ScreenDPISoft { get; private set; }
}
