/*
 * Draws an IMGUI loading screen over the game while it starts. It shows a centred splash image
 * framed by black bars, an optional quip line, a bottom progress bar and a spinner riding the
 * bar's leading edge. Start fixes a working screen size, which may be a configured override of the
 * real one, and builds all rects and styles from it. The first Update fades the quip and bar in
 * through ElementAlpha. HideSplashScreen fades those out, fades everything through _uiAlpha over
 * two seconds, then destroys the object. The static visible flag lets other code, such as
 * MessageBox, check whether the screen is still up.
 */
using UnityEngine;
using ZensaLor;
using System;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class SplashScreenManager : SingletonMonoBehaviour<SplashScreenManager>, ISylatroManager
{
	void ISylatroManager.SetupPreInstantiation()
	{
		// Placeholder
	}
	
	bool ISylatroManager.CanBeInstantiated
	{
		get
		{
			return true;
		}
	}
	
	/// <summary>
	/// When unassigned the spinner is not drawn.
	/// </summary>
	public Texture2D _spinnerTexture;
	public Font _quipFont;

	private Texture2D _splashTexture;
	private Texture2D _backgroundTexture;
	private Texture2D _progressBarBackgroundTexture;
	private Texture2D _progressBarForegroundTexture;
	
	private Rect[] _backgroundTextureRects;
	private Rect _splashTextureRect;
	/// <summary>
	/// Overall opacity of everything drawn, driven from 1 to 0 by FadeOutSplashScreen.
	/// </summary>
	private float _uiAlpha;
	private float _spinnerAngle;
	private bool _isLoadingDetailsHalfSize;
	private float _splashTextureRotation;
	private string _quipString = string.Empty;

	/// <summary>
	/// Opacity of the quip, bar and spinner. The tweens set it by its name as a string, so that
	/// string must match the property name.
	/// </summary>
	public float ElementAlpha { get; set; }
	private Rect _quipRect;
	private GUIStyle _quipGUIStyle;
	private bool _canshowLoadingQuip,
				 _canShowSpinner;
	
	/// <summary>
	/// The plain pair is the working size used for all layout, the Original pair the real Screen
	/// size; they differ only under a resolution override.
	/// </summary>
	private int _screenWidth,
				_screenHeight,
				_screenWidthOriginal,
				_screenHeightOriginal;
	
	private bool _isFirstUpdate = true;
	
	public static Action OnLoadingDetailsAnimateInComplete;
	public static Action OnSplashScreenFadeOut;
	
	/// <summary>
	/// Static and starts true; only HideSplashScreenInternal changes it, so it stays false after
	/// the first hide.
	/// </summary>
	private static bool _isSplashScreenVisible = true;

	public static bool IsSplashScreenVisible
	{
		// Also false once no instance exists, e.g. after the object destroys itself.
		get { return SplashScreenManager.instance != null && _isSplashScreenVisible; }
	}

	void Start()
	{
		CoroutineManager.Initialize();

		Vector3? screenResolutionOverride = SylatroConfigurationAndroid.GetScreenResolutionOverride();
		
		_screenWidthOriginal = Screen.width;
		_screenHeightOriginal = Screen.height;		
		
		if(screenResolutionOverride.HasValue)
		{
			_screenWidth = (int)screenResolutionOverride.Value.x;
			_screenHeight = (int)screenResolutionOverride.Value.y;

			// Width comes from x and height from y; the z component is passed to DisplayMetrics as
			// well.
			DisplayMetrics.OverrideScreenResolution(_screenWidth, _screenHeight, (int)screenResolutionOverride.Value.z);			
		}
		else
		{
			_screenWidth = Screen.width;
			_screenHeight = Screen.height;		
			
			// The 60 fps target is set only when no override is active.
			Application.targetFrameRate = 60;			
		}
		
		Log.Debug(this, "Lookin for splash texture...");
				
		_splashTexture = SylatroNative.TryGetSplashImage();
		
		if (IsIPhone())
		{
			if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				_splashTextureRotation = (Screen.orientation == ScreenOrientation.LandscapeLeft) ? -90 : 90;
				Log.Debug(this, "Found an iPhone with screen orientation of {0} rotating by {1}", Screen.orientation, _splashTextureRotation);
			}
		}
		
		_backgroundTexture = CreateBlockTexture(Color.black);
		_progressBarBackgroundTexture = CreateBlockTexture(SylatroConfigurationAndroid.SPLASHSCREENMANAGER_PROGRESS_BAR_BACKGROUND_COLOR);
		_progressBarForegroundTexture = CreateBlockTexture(SylatroConfigurationAndroid.SPLASHSCREENMANAGER_PROGRESS_BAR_FOREGROUND_COLOR);

		// Without a splash image a black block covers the working screen and no frame bars are
		// needed.
		if (_splashTexture == null)
		{
			Log.Warning(this, "The Unity splash screen texture is null!!!");
			_splashTexture = CreateBlockTexture(Color.black);
			_splashTextureRect = new Rect(0, 0, _screenWidth, _screenHeight);
			_backgroundTextureRects = new Rect[0];
		}
		else
		{
			Log.Debug(this, "Loaded splash texture with dimensions {0}w x {1}h", _splashTexture.width, _splashTexture.height);
			SetupTextureRects();
		}

		ConfigureLoadingDetails();

		// ElementAlpha still starts at 0, so the quip and bar stay hidden until the first Update
		// fades them in.
		_uiAlpha = 1f;
	}

	private bool IsIPhone()
	{
		return false;
	}

	void Update()
	{
		if (_isFirstUpdate)
		{
			Log.Debug(this, "Unity splash screen should be gone now, showing our fo splash screen");
			_isFirstUpdate = false;	
			ShowSplashElements();
		}
		
		if(_canShowSpinner)
		{
			// Advances 120 degrees per second of frame time.
			_spinnerAngle = EvlanixMath.ClampAngle(_spinnerAngle + (Time.deltaTime * 120));
		}
	}

	private void ConfigureLoadingDetails()
	{
		// Small screens get half-size text and bar: 480x320 sums to 800 and is halved, while
		// 1280x720 sums to 2000 and is not.
		_isLoadingDetailsHalfSize = (_screenWidth + _screenHeight) < 1000;
		_canShowSpinner = _spinnerTexture != null;

		// A quip is picked only for a type RandomQuips contains; otherwise the string stays empty
		// and no quip is drawn.
		if (RandomQuips.Contains(SylatroConfigurationAndroid.SPLASHSCREENMANAGER_QUIP_TYPE))
		{
			SelectQuip(	SylatroConfigurationAndroid.SPLASHSCREENMANAGER_QUIP_TYPE, 
						SylatroConfigurationAndroid.SPLASHSCREENMANAGER_QUIP_CYCLE_FREQUENCY);
		}
		
		if(string.IsNullOrEmpty(_quipString))
		{
			_canshowLoadingQuip = false;
		}
		else
		{
			ConfigureLoadingQuipStyle();
			_canshowLoadingQuip = true;			
		}
	}
   
    private void SelectQuip(RandomQuipType quipType, float cycleFrequency)
    {
        _quipString = RandomQuips.Get(quipType);

		// Positive frequencies reschedule this method, so a new quip is picked every
		// cycleFrequency seconds; zero or less picks once.
		if(cycleFrequency > 0)
		{
			ActionUtils.CallDelayed(this, cycleFrequency, TimeType.RealTime, () =>
			{
				SelectQuip(quipType, cycleFrequency);
			});
		}
    }
	
	private void ConfigureLoadingQuipStyle()
	{
		_quipGUIStyle = new GUIStyle();
		_quipGUIStyle.normal.textColor = SylatroConfigurationAndroid.SPLASHSCREENMANAGER_QUIP_COLOR;
		_quipGUIStyle.fontSize = (_isLoadingDetailsHalfSize) ? 17 : 35;
		_quipGUIStyle.wordWrap = true;
		_quipGUIStyle.alignment = TextAnchor.MiddleCenter;
		
		// Under a width override the font scales with the width ratio, e.g. 35 at 640 of an
		// original 1280 gives 17 after truncation.
		if(_screenWidthOriginal != _screenWidth)
		{
			_quipGUIStyle.fontSize = (int)(_quipGUIStyle.fontSize * (_screenWidth/(float)_screenWidthOriginal));
		}
		
		// The box is a full screen tall and starts at 0.22 of the height, so middle-centred text
		// sits at 0.72 of the height; horizontally it spans the middle 80 percent.
		_quipRect = new Rect(_screenWidth * 0.1f, _screenHeight * 0.72f - _screenHeight/2f, _screenWidth * 0.8f, _screenHeight);
		
		if(_quipFont != null)
		{
			_quipGUIStyle.font = _quipFont;
		}
	}
	
	private void ShowSplashElements()
	{
		// Tweens ElementAlpha to 1 over half a second, then raises
		// OnLoadingDetailsAnimateInComplete.
		Go.to(this, 0.5f, new GoTweenConfig()
			.floatProp("ElementAlpha", 1f)
			.setEaseType(GoEaseType.Linear)
			.onComplete(tween =>
			{
				ActionUtils.TryCall(OnLoadingDetailsAnimateInComplete);
			}));
	}

	private void HideSplashElements()
	{
		Go.to(this, 0.25f, new GoTweenConfig()
			.floatProp("ElementAlpha", 0f)
			.setEaseType(GoEaseType.Linear));
	}

	void OnGUI()
	{
		// GUI colour is global state, so alpha is reset at the start of every pass.
		SetGUITransparency(_uiAlpha);

		foreach (Rect backgroundTextureRect in _backgroundTextureRects)
		{
			GUI.DrawTexture(backgroundTextureRect, _backgroundTexture, ScaleMode.StretchToFill);
		}
		
		if (_splashTextureRotation != 0)
		{
			// The matrix is saved and restored so the rotation affects only the splash image.
			Matrix4x4 matrixBackup = GUI.matrix;
			GUIUtility.RotateAroundPivot(_splashTextureRotation, new Vector2(_screenWidth / 2, _screenHeight / 2));
			GUI.DrawTexture(_splashTextureRect, _splashTexture, ScaleMode.StretchToFill);
			GUI.matrix = matrixBackup;
		}
		else
		{
			GUI.DrawTexture(_splashTextureRect, _splashTexture, ScaleMode.StretchToFill);
		}

		if(_canshowLoadingQuip)
		{
			Color GUIBackup = GUI.color;
			Color newColor = GUIBackup;
			// Only the quip's alpha follows ElementAlpha; its colour comes from the GUIStyle.
			newColor.a = ElementAlpha;

			GUI.color = newColor;
			GUI.Label(_quipRect, _quipString, _quipGUIStyle);
			GUI.color = GUIBackup;
		}
		
		DrawProgressBar();
	}
	
	private void DrawProgressBar()
	{
		float scale = _isLoadingDetailsHalfSize ? 0.5f : 1;

		// Under a height override this ratio replaces the half-size choice. The bar is 50 times
		// the scale, e.g. 25 on a small screen.
		if (_screenHeightOriginal != _screenHeight)
		{
			scale = _screenHeight / (float)_screenHeightOriginal;
		}
		
		float barHeight = 50 * scale;
		// Level loading counts for 30 percent and game loading for 70: level 1.0 and game 0.5 give
		// 0.65, so the foreground covers 65 percent of the width.
		float overallLoadProgress = Mathf.Clamp01 (MainLevelLoader.LevelLoadProgress * 0.3f + StartupBase.GameLoadProgress * 0.7f);
		
		// Bar and spinner use ElementAlpha alone, not combined with _uiAlpha, which is restored at
		// the end.
		SetGUITransparency(ElementAlpha);

		// Progress bar background
		GUI.DrawTexture(new Rect(0, _screenHeight - barHeight, _screenWidth, barHeight), _progressBarBackgroundTexture);

		// Progress bar foreground
		GUI.DrawTexture(new Rect(0, _screenHeight - barHeight, _screenWidth * overallLoadProgress, barHeight), _progressBarForegroundTexture);

		if (_canShowSpinner)
		{
			// Centred on the foreground's right edge and the bar's vertical middle, and rotated
			// about that point.
			Vector2 spinnerLocation = new Vector2(_screenWidth * overallLoadProgress, _screenHeight - (barHeight / 2));
			float spinnerWidth = _spinnerTexture.width * scale;
			float spinnerHeight = _spinnerTexture.height * scale;
			Rect spinnerRect = new Rect(spinnerLocation.x - spinnerWidth / 2, spinnerLocation.y - spinnerHeight / 2, spinnerWidth, spinnerHeight);
			Matrix4x4 matrixBackup = GUI.matrix;
			GUIUtility.RotateAroundPivot(_spinnerAngle, spinnerLocation);
			GUI.DrawTexture(spinnerRect, _spinnerTexture);
			GUI.matrix = matrixBackup;
		}

		SetGUITransparency(_uiAlpha);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Restores opaque GUI colours so later OnGUI code does not inherit this screen's alpha.
		SetGUITransparency(1);
		Resources.UnloadAsset(_spinnerTexture);	
		Resources.UnloadAsset(_quipFont);
	}

	private Texture2D CreateBlockTexture(Color color)
	{
		// A 1x1 texture that DrawTexture stretches into a solid block.
		Texture2D texture2D = new Texture2D(1, 1);
		texture2D.SetPixel(0, 0, color);
		texture2D.Apply();
		return texture2D;
	}

	private IEnumerator FadeOutSplashScreen(float duration)
	{
		Timer timer = Timer.StartNew(duration);

		while (!timer.IsFinished(TimeType.RealTime))
		{
			_uiAlpha = 1 - timer.PercentFinished(TimeType.RealTime);
			yield return null;
		}

		// Set after the loop because the last frame may end before the timer reaches exactly 1.
		_uiAlpha = 0;
		Log.Debug(this, "Splash screen hidden, self destructing...");
		// Destroying the object stops the drawing and runs OnDestroy's cleanup.
		Destroy(gameObject);
	}

	private void SetGUITransparency(float alpha)
	{
		GUI.backgroundColor = new Color(1f, 1f, 1f, alpha);
		GUI.color = GUI.backgroundColor;
		GUI.contentColor = GUI.backgroundColor;
	}
	
	public static void HideSplashScreen()
	{
		// Does nothing when no instance exists.
		if (SplashScreenManager.instance != null)
		{
			SplashScreenManager.instance.HideSplashScreenInternal();
		}
	}
	
	private void HideSplashScreenInternal()
	{
		Log.Debug(this, "Hiding splash screen...");
		
		ActionUtils.TryCall(OnSplashScreenFadeOut);
		
		// Cleared before the fades start, so IsSplashScreenVisible turns false as soon as hiding
		// begins, not when the object is gone.
		_isSplashScreenVisible = false;	
		HideSplashElements();
		// Elements fade over 0.25 seconds while the whole screen fades over 2.
		StartCoroutine(FadeOutSplashScreen(2));
	}

	private void SetupTextureRects()
	{		
		// Under an override the image is scaled per axis by the working-to-real ratio; otherwise
		// it is drawn at its pixel size. Either way it is centred.
		if(_screenWidthOriginal != _screenWidth || _screenHeightOriginal != _screenHeight)
		{
			int scaledWidth = (int)(_splashTexture.width * (_screenWidth / (float)_screenWidthOriginal));
			int scaledHeight = (int)(_splashTexture.height * (_screenHeight / (float)_screenHeightOriginal));
			_splashTextureRect = new Rect((_screenWidth - scaledWidth) / 2, (_screenHeight - scaledHeight) / 2, scaledWidth, scaledHeight);
		}
		else
		{		
			Log.Error(this, "Splash screen texture size is: {0}x{1}", _splashTexture.width, _splashTexture.height);
			_splashTextureRect = new Rect((_screenWidth - _splashTexture.width) / 2, (_screenHeight - _splashTexture.height) / 2, _splashTexture.width, _splashTexture.height);
		}
		
		// Left and top bars start 5 pixels outside the screen, and the bottom bar's height adds
		// the same 5; its height reuses the top margin because the image is centred.
		int blurScale = 5;

		// On a 1280x720 screen with a 1024x512 image at (128,104), the bars are left
		// (-5,-5,133,725), right (1152,-5,128,725), top (128,-5,1024,109) and bottom
		// (128,616,1024,109).
		_backgroundTextureRects = new Rect[4];		
		
		// Left
		_backgroundTextureRects[0] = new Rect(-blurScale, -blurScale, _splashTextureRect.x + blurScale, _screenHeight + blurScale);
		
		// Right.
		_backgroundTextureRects[1] = new Rect(_screenWidth - _splashTextureRect.x, -blurScale, _splashTextureRect.x, _screenHeight + blurScale);
	
		// Top.
		_backgroundTextureRects[2] = new Rect (_splashTextureRect.x, -blurScale, _splashTextureRect.width, _splashTextureRect.y + blurScale);
		
		// Bottom.
		_backgroundTextureRects[3] = new Rect (_splashTextureRect.x, _splashTextureRect.y + _splashTextureRect.height, _splashTextureRect.width, _splashTextureRect.y + blurScale);
	}
}
