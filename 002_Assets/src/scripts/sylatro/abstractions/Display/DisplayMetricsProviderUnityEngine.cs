/*
 * Reports screen metrics straight from Unity's Screen class, with identical Hard and Soft values;
 * DPI falls back to a fixed 160 whenever Screen.dpi reports 0, so callers dividing by DPI never
 * get zero from this provider.
 */
using UnityEngine;

public class DisplayMetricsProviderUnityEngine : IDisplayMetricsProvider
{
  public DisplayMetricsProviderUnityEngine()
  {

  }


  public int ScreenWidthHard { get { return Screen.width; } }

  public int ScreenHeightHard { get { return Screen.height; } }


  public int ScreenWidthSoft { get { return Screen.width; } }
  
  public int ScreenHeightSoft { get { return Screen.height; } }

  
  public float ScreenDPIHard { get { return this.GetScreenDPI(); } }
  
  public float ScreenDPISoft { get { return this.GetScreenDPI(); } }
  

  private float GetScreenDPI()
  {
    if (Screen.dpi != 0)
    {
      return Screen.dpi;
    }
    else
    {
      return 160f;
    }
  }
}
