using UnityEngine;

[RequireComponent(typeof(SettingsManager))]
public class SessionTimer : MonoBehaviour
{
    /// <summary>
    /// Starts at 0, so a pause with no earlier resume counts all time since startup.
    /// </summary>
    private float _lastUnpausedTime;

    public void OnApplicationPause(bool didPause)
    {
        if (didPause)
        {
            // add to the session time when we are about to pause
            float sessionSeconds = Time.realtimeSinceStartup - _lastUnpausedTime;
            // Only time from the last resume to this pause is added; time spent paused is never
            // counted.
            SettingsManager.TotalSessionSeconds += sessionSeconds;
            Log.Debug(this, "Total session seconds {0}", SettingsManager.TotalSessionSeconds);
        }
        else
        {
            // when we start re caputre the unpause time
            _lastUnpausedTime = Time.realtimeSinceStartup;
        }
    }
}
