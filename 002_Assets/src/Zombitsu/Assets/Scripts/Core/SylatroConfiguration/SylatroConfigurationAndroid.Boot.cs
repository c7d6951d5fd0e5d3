using UnityEngine;

// Boot configuration of the Android build: splash screen look and the screen resolution override.
public static partial class SylatroConfigurationAndroid
{
    public static readonly Color SPLASHSCREENMANAGER_PROGRESS_BAR_BACKGROUND_COLOR = new Color(0.15f, 0.15f, 0.15f, 1f);
    public static readonly Color SPLASHSCREENMANAGER_PROGRESS_BAR_FOREGROUND_COLOR = new Color(0.8f, 0.1f, 0.1f, 1f);
    public static readonly RandomQuipType SPLASHSCREENMANAGER_QUIP_TYPE = RandomQuipType.Quip;
    public static readonly float SPLASHSCREENMANAGER_QUIP_CYCLE_FREQUENCY = 5f;
    public static readonly Color SPLASHSCREENMANAGER_QUIP_COLOR = Color.white;

    private const int SCREEN_RESOLUTION_MAX_WIDTH = 1280;

    // Large screens are scaled down to 1280 wide at 60fps to keep the fill rate low; smaller screens keep their resolution.
    public static Vector3? GetScreenResolutionOverride()
    {
        int width = Mathf.Max(Screen.width, Screen.height);
        int height = Mathf.Min(Screen.width, Screen.height);
        if (width <= SCREEN_RESOLUTION_MAX_WIDTH)
        {
            return null;
        }
        return new Vector3(SCREEN_RESOLUTION_MAX_WIDTH, Mathf.RoundToInt(height * SCREEN_RESOLUTION_MAX_WIDTH / (float)width), 60);
    }
}
