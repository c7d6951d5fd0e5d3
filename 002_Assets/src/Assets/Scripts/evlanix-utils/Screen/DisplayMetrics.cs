/*
 * Answers screen questions (pixel size, DPI, physical diagonal, aspect ratio, millimetre
 * conversions) from one display metrics provider made in the static constructor. A Soft or Hard
 * argument picks between the provider's two sets of values, and derived results go back through
 * GetScreenDimensions and GetScreenDPI. A resolution set by OverrideScreenResolution replaces
 * width and height for both types, while DPI still comes from the provider.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DisplayMetrics {
	public enum DisplayMetricsType {
		/// <summary>
		/// Use this for content within the App Safe Zone.
		/// </summary>
		Soft = 0,

		/// <summary>
		/// Use this when OverscanSafeZone &amp; ExternalDisplaySupport need to be accounted for.
		/// </summary>
		Hard = 1
	};

	private static IDisplayMetricsProvider _iDisplayMetricsProvider = null;

	static DisplayMetrics () {
		// The Android provider is always used; outside an Android device build its constructor
		// reads nothing, so every width, height and DPI it reports stays zero.
		_iDisplayMetricsProvider = new DisplayMetricsProviderAndroid();

		Log.Debug(_iDisplayMetricsProvider, "Loaded display metrics provider of type {0}", _iDisplayMetricsProvider.GetType().Name);

		// Static field initializers run before this constructor body, so the matcher field's null
		// initializer cannot overwrite this assignment. The four ratios truncate to distinct keys
		// 1.5, 1.3, 1.7 and 1.6, so the dictionary Add calls do not collide.
		_truncatedAspectRatioMatcher = new TruncatedAspectRatioMatcher(new Vector2[] {
			new Vector2(3f, 2f),
			new Vector2(4f, 3f),
			new Vector2(16f, 9f),
			new Vector2(16f, 10f)
		});
	}

  
  public static float CalculateDPI(
      Vector2 pixels,
      float diagonalSizeInches
      )
  {
    if (pixels.x == 0f || pixels.y == 0f)
    {
      return 0f;
    }

    float aspectRatio = pixels.y / pixels.x;
    // Width in inches from the diagonal d and the height/width ratio r is sqrt(d² / (1 + r²)); for
    // 1920x1080 at 5 inches, r = 0.5625, width ≈ 4.358 inches, and 1920 / 4.358 ≈ 440.6, rounded
    // to 441.
    float inchWidth = Mathf.Sqrt(Mathf.Pow(diagonalSizeInches, 2f) / (1f + Mathf.Pow(aspectRatio, 2f)));
    float calcHeight = inchWidth * aspectRatio;
    float pixelsPerInch = pixels.x / inchWidth;
    return Mathf.Round(pixelsPerInch);
  }


  #region Screen DPI & Metrics Handling Methods

  public static float GetScreenDPI (DisplayMetricsType displayMetricsType) {
    return displayMetricsType == DisplayMetricsType.Hard ?
      _iDisplayMetricsProvider.ScreenDPIHard : _iDisplayMetricsProvider.ScreenDPISoft;
	}

	public static Vector2 GetScreenDimensions (DisplayMetricsType displayMetricsType) {
		if ( _screenResolutionOverride.HasValue ) {
			return _screenResolutionOverride.Value.ToVector2();
		}

		return
      new Vector2(
        displayMetricsType == DisplayMetricsType.Hard ?
          _iDisplayMetricsProvider.ScreenWidthHard : _iDisplayMetricsProvider.ScreenWidthSoft,
        displayMetricsType == DisplayMetricsType.Hard ?
          _iDisplayMetricsProvider.ScreenHeightHard : _iDisplayMetricsProvider.ScreenHeightSoft
      );
	}

	private static Vector3? _screenResolutionOverride = null;
	/// <summary>
	/// Packs width, height and frame rate into x, y and z, applies the size in fullscreen mode and
	/// sets targetFrameRate to the same rate.
	/// </summary>
	public static void OverrideScreenResolution (int width, int height, int frameRate) {
		_screenResolutionOverride = new Vector3(width, height, frameRate);

		Screen.SetResolution(width, height, true, frameRate);
		Application.targetFrameRate = frameRate;

		Log.Debug(string.Empty, "Overriding screen resolution to {0}x{1} @ {2}fps max", width, height, frameRate);
	}

	public static float GetDiagonalScreenSizeInInches (DisplayMetricsType displayMetricsType) {
		Vector2 screenDimensions = GetScreenDimensions(displayMetricsType);
		float dpi = GetScreenDPI(displayMetricsType);

		float widthInInches = screenDimensions.x / dpi;
		float heightInInches = screenDimensions.y / dpi;
		float diagonalInInches = Mathf.Sqrt((widthInInches * widthInInches) + (heightInInches * heightInInches));
		return diagonalInInches;
	}

	public static Vector2 GetAspectRatio (DisplayMetricsType displayMetricsType, bool tryMatchToCommonAspectRatio) {
		Vector2 screenDimensions = GetScreenDimensions(displayMetricsType);

		Vector2 output = Vector2.zero;
		// With matching on, 1920x1080 returns 16:9; a ratio not in the list falls back to
		// EvlanixMath on the raw dimensions.
		if ( tryMatchToCommonAspectRatio && _truncatedAspectRatioMatcher.TryMatchAspectRatio(screenDimensions, out output) ) {
			return output;
		}

		return EvlanixMath.GetAspectRatio(screenDimensions);
	}

	/// <summary>
	/// Converts the millimeters to pixels.
	/// </summary>
	/// <returns> The number of pixels the millimeters occupy. </returns>
	public static float MillimetersToPixels (DisplayMetricsType displayMetricsType, float millimeters) {
		// 25.4 millimetres per inch, so 10 mm at 320 DPI is about 126 pixels.
		float inches = millimeters / 25.4f;
		float pixels = inches * GetScreenDPI(displayMetricsType);
		return pixels;
	}

	public static float PixelsToMillimeters (DisplayMetricsType displayMetricsType, float pixels) {
		float inches = pixels / GetScreenDPI(displayMetricsType);
		float millimeters = inches * 25.4f;
		return millimeters;
	}

	#endregion


	// helpers for telling us which aspect ratio is closest to our screen resolution
	private static TruncatedAspectRatioMatcher _truncatedAspectRatioMatcher = null;
	private class TruncatedAspectRatioMatcher {
		public TruncatedAspectRatioMatcher (IEnumerable<Vector2> aspectRatios) {
			_knownAspectRatios = new Dictionary<float, Vector2>();

			foreach ( var aspectRatio in aspectRatios ) {
				_knownAspectRatios.Add(GetDividedRoundedRatio(aspectRatio), aspectRatio);
			}
		}

		public bool TryMatchAspectRatio (Vector2 resolution, out Vector2 aspectRatio) {
			float roundedRatio = GetDividedRoundedRatio(resolution);
			return _knownAspectRatios.TryGetValue(roundedRatio, out aspectRatio);
		}

		private float GetDividedRoundedRatio (Vector2 value) {
			// Larger over smaller makes portrait and landscape share a key; truncating to one
			// decimal maps 16:9 (1.777) to 1.7 and 4:3 (1.333) to 1.3, so 2560x1600 (exactly 1.6)
			// matches 16:10.
			float dividedRatio = Mathf.Max(value.x, value.y) / Mathf.Min(value.x, value.y);
			float roundedRatio = System.Convert.ToSingle(System.Math.Truncate(dividedRatio * 10) / 10f);
			return roundedRatio;
		}

		private Dictionary<float, Vector2> _knownAspectRatios;
	}
}
