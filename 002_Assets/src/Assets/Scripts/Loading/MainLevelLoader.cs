/*
 * Starts loading the main scene once the splash screen's loading details finish animating in. It
 * first activates the assigned manager object, then loads build index 1 asynchronously at high
 * background priority, and destroys itself when done. The state is static, so other code can read
 * LevelLoadProgress without a reference to the loader.
 */
using System.Collections;
using ZensaLor;
using UnityEngine;

public class MainLevelLoader : MonoBehaviour
{
    public SylatroMultiLevelGameObjectManager _sylatroPrefabLoader_Main;

    private static bool _hasStarted = false;
    private static AsyncOperation _loadLevelOperation = null;

    public static float LevelLoadProgress
    {
        // While the operation exists its progress is reported. Once OnDestroy clears it,
        // _hasStarted, which is never reset, makes the value 1. Before any load starts the value
        // is 0.
        get { return _loadLevelOperation != null ? _loadLevelOperation.progress : _hasStarted ? 1 : 0; }
    }

    private void Awake()
    {
        SplashScreenManager.OnLoadingDetailsAnimateInComplete += SplashScreenManager_OnLoadingDetailsAnimateInComplete;
    }

    private void SplashScreenManager_OnLoadingDetailsAnimateInComplete()
    {
        // Unsubscribing first means a later raise of the event does not start a second load.
        SplashScreenManager.OnLoadingDetailsAnimateInComplete -= SplashScreenManager_OnLoadingDetailsAnimateInComplete;
        LoadSylatroPrefabLoader_Main();
        LoadMainLevel();
    }

    private void LoadSylatroPrefabLoader_Main()
    {
        if (_sylatroPrefabLoader_Main != null)
        {
            Log.Debug(this, "Initializing {0} before loading main level", _sylatroPrefabLoader_Main.name);
            _sylatroPrefabLoader_Main.gameObject.SetActive(true);
        }
    }

    private void LoadMainLevel()
    {
        StartCoroutine(LoadMainLevelAsync());
    }

    private IEnumerator LoadMainLevelAsync()
    {
        _hasStarted = true;
        Application.backgroundLoadingPriority = ThreadPriority.High;

        Stopwatch sw = Stopwatch.StartNew();
        Log.Debug(this, "Loading main level (i.e. scene 1)");
        _loadLevelOperation = Application.LoadLevelAsync(1);
        yield return _loadLevelOperation;
        Log.Debug(this, "Loaded level at index 1 in {0} seconds", sw.GetElapsedTime(TimeType.RealTime));

        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        Log.Debug(this, "Main level loaded, self destructing...");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        _loadLevelOperation = null;
    }
}
