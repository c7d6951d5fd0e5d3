using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System;
	
public class OpenClikManager : MonoBehaviour {
	
	// Replace with your app key

    public string _appKey;
    private static OpenClikManager _instance;

    public enum AdType
    {
        bannerBottom,
        Interstitial,
        bannerTop,
        iconTopLeft,
        iconTopRight,
        iconBottomLeft,
        iconBottomRight
    }
	
	// Replace here to support more platforms
	
	#if UNITY_IPHONE
	
	[DllImport ("__Internal")]
	private static extern void OpenClik_Initialize(string appKey);
	
	[DllImport ("__Internal")]
    private static extern void OpenClik_Show(int openClikAdType);

	[DllImport ("__Internal")]
    private static extern void OpenClik_Request(int openClikAdType);
	
	[DllImport ("__Internal")]
	private static extern void OpenClik_Hide();
	
	[DllImport ("__Internal")]
	private static extern bool OpenClik_IsVisible();
	
	[DllImport ("__Internal")]
	private static extern bool OpenClik_IsAdReady();

	#endif

    public void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        _instance = this;
    }
	
	// Use this for initialization
    public void Start()
    {
        Initialize(_appKey);
	}

    private void Initialize(string appKey)
	{
		// Replace if to support other platforms
		
		#if UNITY_IPHONE
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OpenClik_Initialize(appKey);
		}
		
		#endif
	}

    public void Request(AdType adType)
	{
		// Replace if to support other platforms

		#if UNITY_IPHONE
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OpenClik_Request((int)adType);
		}
		
		#endif
	}

    public void Show(AdType adType)
	{
		// Replace if to support other platforms
		
		#if UNITY_IPHONE
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OpenClik_Show((int)adType);
		}
		
		#endif
	}

    public void CallWhenAdIsReady(Action<bool> action, float timeout)
    {
        if (action != null)
        {
            StartCoroutine(CallWhenAdIsReadyCoroutine(action, timeout));
        }
    }

    private IEnumerator CallWhenAdIsReadyCoroutine(Action<bool> action, float timeout)
    {
        float timeElapsed = 0f;
        float timeStarted = Time.realtimeSinceStartup;

        while (timeElapsed < timeout && !IsAdReady)
        {
            timeElapsed = Time.realtimeSinceStartup - timeStarted;
            yield return new WaitForFixedUpdate();
        }

        action(IsAdReady);
    }
	
	public bool IsVisible
	{
		get{
			// Replace if to support other platforms
		
			#if UNITY_IPHONE
			
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return OpenClik_IsVisible();
			}
			
			#endif
			
			return false;
		}
	}
	
	public bool IsAdReady
	{
		get{
			// Replace if to support other platforms
		
			#if UNITY_IPHONE
			
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return OpenClik_IsAdReady();
			}
			
			#endif
			
			return false;
		}
	}

    public void Hide()
	{
		// Replace if to support other platforms
		
		#if UNITY_IPHONE
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			OpenClik_Hide();
		}
		
		#endif
	}

    public static OpenClikManager instance
    {
        get { return _instance; }
    }
}
