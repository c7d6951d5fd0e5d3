/*
 * Extension helpers for NGUI widgets: pivot changes that keep the widget in place, label fitting,
 * measuring and truncation, sprite swaps sized from atlas pixels, atlas and font texture unload
 * and reload through Resources, and screen-space conversions. The only shared state is
 * _originalLocalScale. The label-scaling helpers reset a transform to its first recorded scale
 * before computing a new one, so repeated fits start from the same base and do not compound.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NGUIExtensions {
	/// <summary>
	/// Keyed by Transform instance ID and filled only by ResetLocalScale; this class never removes
	/// entries.
	/// </summary>
	private static Dictionary<int, Vector3> _originalLocalScale = new Dictionary<int, Vector3>();
		
	/// <summary>
	/// Moves the widget by its size times the change in pivot offset, then rounds. For example,
	/// going from Left to Right on a widget 100 wide gives an offset change of 0.5 - (-0.5) = 1, so
	/// x grows by 100. A position of 10.5 is first cut to 10, rounded to 110, and restored to
	/// 110.5.
	/// </summary>
	public static void ChangePivotAndMaintainRelativePosition(this UIWidget value, UIWidget.Pivot newPivot) {
		//-- To deal with odd pixel widths that are negated by the newPivot's pixel-align (i.e., pos.x + 0.5).
		Vector2 pivotOffsetDifference = GetPivotOffsetDifference(value.pivot, newPivot);
		// Labels use their text size times scale; other widgets use their transform scale as their
		// size.
		Vector2 currentSize = value is UILabel ? ((UILabel) value).CalculateScaledRelativeSize() : value.transform.localScale.ToVector2();

		Vector3 v = value.transform.localPosition;
		Vector3 appliedOffset = Vector3.zero;
		if((value.transform.localPosition.x % 1f) == 0.5f) {
			v.x -= 0.5f;
			appliedOffset.x = 0.5f;
		}
		
		if((value.transform.localPosition.y % 1f) == 0.5f) {
			v.y -= 0.5f;
			appliedOffset.y = 0.5f;
		}

		v.x = Mathf.RoundToInt(v.x + (currentSize.x * pivotOffsetDifference.x));
		v.y = Mathf.RoundToInt(v.y + (currentSize.y * pivotOffsetDifference.y));
		v += appliedOffset;

		value.pivot = newPivot;
		value.transform.localPosition = v;
	}

	/// <summary>
	/// Half-size offsets: x is -0.5 for the left pivots and +0.5 for the right ones, y is +0.5 for
	/// the top pivots and -0.5 for the bottom ones, and centred axes stay 0.
	/// </summary>
	private static Vector2 GetPivotOffset(UIWidget.Pivot pivot) {
		//-- For pixel-align adjustment, use .5f. When pivot isn't specified in a given dimension, leave at 0.
		Vector2 pivotOffset = Vector2.zero;
		if(pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.BottomLeft)
			pivotOffset.x = -0.5f;
		else if(pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.BottomRight)
			pivotOffset.x = 0.5f;
		
		if(pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.TopRight)
			pivotOffset.y = 0.5f;
		else if(pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomLeft || pivot == UIWidget.Pivot.BottomRight)
			pivotOffset.y = -0.5f;

		return pivotOffset;
	}

	private static Vector2 GetPivotOffsetDifference(UIWidget.Pivot fromPivot, UIWidget.Pivot toPivot) {
		return GetPivotOffset(toPivot) - GetPivotOffset(fromPivot);
	}

	/// <summary>
	/// Returns zero for null or empty text; otherwise returns relativeSize scaled by the
	/// transform's x and y scale.
	/// </summary>
	public static Vector2 CalculateScaledRelativeSize(this UILabel value) {
		if(string.IsNullOrEmpty(value.text))
			return Vector2.zero;

		Vector2 relativeSize = value.relativeSize;
		relativeSize.x *= value.transform.localScale.x;
		relativeSize.y *= value.transform.localScale.y;

		return relativeSize;
	}

	/// <summary>
	/// A null key is looked up as an empty string.
	/// </summary>
	public static void LocalizeText(this UILabel value, string key) {
		value.text = SingletonMonoBehaviour<LocalizationManager>.instance.Get(key ?? string.Empty);
	}

	/// <summary>
	/// Returns after setting the text when scaling is off or lineWidth is 0 (unbounded). Otherwise
	/// it restores the first recorded scale, clears lineWidth so that the text is measured
	/// unwrapped, fits it to the old width and puts the width back.
	/// </summary>
	public static void LocalizeText(this UILabel value, string key, bool scaleToLineWidth, bool addLineFeeds, params object[] args) {
		LocalizationManager.LocalizedText localizedText = SingletonMonoBehaviour<LocalizationManager>.instance.GetEx(key, addLineFeeds, args);
		value.text = localizedText.text;

		if(!scaleToLineWidth || value.lineWidth == 0)
			return;

		//-- Scale to maxLineWidth.
		ResetLocalScale(value.transform);

		int lineWidth = value.lineWidth;
		value.lineWidth = 0;
		ScaleTextToFit(value, new Vector2(lineWidth, float.MaxValue));
		value.lineWidth = lineWidth;
	}

	/// <summary>
	/// Scales both axes by one factor, taken from whichever axis overflows more. For example, text
	/// 300x40 against a limit of 200x100 gives diff (100, -60), so the scale is multiplied by 2/3.
	/// Text that fits keeps the restored first-seen scale.
	/// </summary>
	public static void ScaleTextToFit(this UILabel value, Vector2 maxDimensions) {
		ResetLocalScale(value.transform);

		Vector2 localScale = value.transform.localScale.ToVector2();
		Vector2 newLocalScale = localScale;

		Vector2 actualDimensions = value.CalculateScaledRelativeSize();
		Vector2 diff = actualDimensions - maxDimensions;

		if(diff.x > 0 && diff.x > diff.y) {
			newLocalScale *= maxDimensions.x / actualDimensions.x;
		} else if(diff.y > 0 && diff.y > diff.x) {
			newLocalScale *= maxDimensions.y / actualDimensions.y;
		}

		// The transform is written only on change, and z is always set to 1.
		if(localScale != newLocalScale)
			value.transform.localScale = new Vector3(newLocalScale.x, newLocalScale.y, 1f);
	}

	/// <summary>
	/// ScaleTextToFit multiplies both axes by the same factor, so the y scale read beforehand is
	/// passed back here.
	/// </summary>
	public static void ScaleTextXToFit(this UILabel value, float width) {
		float height = value.transform.localScale.y;
		value.ScaleTextToFit(new Vector2(width, float.MaxValue));
		value.transform.SetLocalScale(float.PositiveInfinity, height);
	}

	/// <summary>
	/// Mirror of ScaleTextXToFit: the fit is limited by height, and the earlier x scale is passed
	/// back.
	/// </summary>
	public static void ScaleTextYToFit(this UILabel value, float height) {
		float width = value.transform.localScale.x;
		value.ScaleTextToFit(new Vector2(float.MaxValue, height));
		value.transform.SetLocalScale(width, float.PositiveInfinity);
	}

	public static void ShrinkToFitLineWidth(this UILabel label) {
		label.ShrinkToFitLineWidth(label.lineWidth);
	}

	/// <summary>
	/// Turns on shrinkToFit at the given width and reads processedText so that the label lays out
	/// the text under these settings. If the result is larger than the first recorded scale, every
	/// setting and the text are reverted.
	/// </summary>
	public static void ShrinkToFitLineWidth(this UILabel label, int maxLineWidth) {
		ResetLocalScale(label.transform);

		Vector3 originalScale = label.transform.localScale;
		string originalText = label.text;

		label.shrinkToFit = true;
		label.lineWidth = maxLineWidth;
		string stringToMeasure = label.processedText;

		if(label.transform.localScale.x > originalScale.x) {
			label.transform.localScale = originalScale;
			label.shrinkToFit = false;
			label.lineWidth = 0;
			label.text = originalText;
			stringToMeasure = label.processedText;
		}
	}

	/// <summary>
	/// Measures the processed (wrapped) text in font units, then applies the transform scale.
	/// </summary>
	public static Vector2 MeasureText(this UILabel label) {
		Vector2 size = label.font.CalculatePrintedSize(label.processedText, label.supportEncoding, label.symbolStyle);
		size.x *= label.transform.localScale.x;
		size.y *= label.transform.localScale.y;
		return size;
	}

	/// <summary>
	/// Works only on bounded single-line labels whose processed text differs from the raw text. It
	/// narrows the width by the ellipsis size plus 1, for example 12 → 13, takes the text that
	/// fits, appends "..." and restores the width.
	/// </summary>
	public static bool TryTruncateWithEllipsis(this UILabel label) {
		if(label.lineWidth == 0 || label.maxLineCount != 1 || label.text == label.processedText) {
			return false;
		}

		//-- Subtract width of ellipsis.
		float neededWidth = label.font.CalculatePrintedSize("...", label.supportEncoding, label.symbolStyle).x;
		neededWidth *= label.transform.localScale.x;
		neededWidth += 1f; //-- Adjust for padding in text area.
		int roundedNeededWidth = Mathf.RoundToInt(neededWidth);

		label.lineWidth -= roundedNeededWidth;
		string text = label.processedText;

		text += "...";

		label.lineWidth += roundedNeededWidth;
		label.text = text;

		return true;
	}

	public static void SetAlpha(this IEnumerable<UIWidget> values, float alpha) {
		foreach(var v in values) {
			v.alpha = alpha;
		}
	}

	/// <summary>
	/// Clamps to 0–9, so 15 shows as 9; 0 disables the sprite instead of drawing one.
	/// </summary>
	public static void ShowNotifierNumber(this UISprite target, int number) {
		number = Mathf.Clamp(number, 0, 9);
		if(number == 0) {
			target.enabled = false;
		} else {
			target.enabled = true;
			target.ChangeSprite(string.Format("NN{0}", number));
		}
	}

	/// <summary>
	/// The enum value 0 maps to an empty name, which ChangeSprite answers with a zero scale; other
	/// values use "Icon" plus the enum name.
	/// </summary>
	public static void ChangeSprite(this UISprite target, IconType icon, Vector2? maxDimensions = null) {
		target.ChangeSprite(icon == 0 ? string.Empty : "Icon" + icon.ToString(), maxDimensions);
	}

	/// <summary>
	/// An empty name or a sprite missing from the atlas collapses the transform to zero scale. A
	/// missing texture returns with the name set and the scale unchanged. Otherwise the scale
	/// becomes the sprite's outer pixel size times the atlas pixelSize, rounded, and optionally
	/// clamped.
	/// </summary>
	public static void ChangeSprite(this UISprite target, string spriteName, Vector2? maxDimensions = null) {
		target.spriteName = spriteName;
		var sprite = string.IsNullOrEmpty(spriteName) ? null : target.atlas.GetSprite(spriteName);
		if(sprite == null) {
			target.transform.localScale = Vector3.zero;
			return;	
		}

		Texture texture = target.mainTexture;
		if(texture == null) return;

		Rect outer = NGUIMath.ConvertToPixels(target.outerUV, texture.width, texture.height, true);
		float atlasPixelSize = target.atlas.pixelSize;
		Vector2 v = Vector2.one;

		v.x = Mathf.RoundToInt(outer.width * atlasPixelSize) * Mathf.Sign(v.x);
		v.y = Mathf.RoundToInt(outer.height * atlasPixelSize) * Mathf.Sign(v.y);

		if(maxDimensions.HasValue) {
			v = v.ClampMaxRelative(maxDimensions.Value);
		}

		target.transform.localScale = new Vector3(v.x, v.y, 1f);
	}
	
	/// <summary>
	/// Uses the same sizing as ChangeSprite for the current sprite, without changing its name, and
	/// always applies the clamp.
	/// </summary>
	public static void ScaleRelativeToFit(this UISprite target, Vector2 maxDimensions) {
		Texture texture = target.mainTexture;
		if(texture == null) return;

		Rect outer = NGUIMath.ConvertToPixels(target.outerUV, texture.width, texture.height, true);
		float atlasPixelSize = target.atlas.pixelSize;
		Vector2 v = Vector2.one;

		v.x = Mathf.RoundToInt(outer.width * atlasPixelSize) * Mathf.Sign(v.x);
		v.y = Mathf.RoundToInt(outer.height * atlasPixelSize) * Mathf.Sign(v.y);
		v = v.ClampMaxRelative(maxDimensions);

		target.transform.localScale = new Vector3(v.x, v.y, 1f);
	}
	
	/// <summary>
	/// Frees the atlas texture and clears the material slot; ReloadTexture can load it back.
	/// </summary>
	public static void UnloadTexture(this UIAtlas atlas) {
		Resources.UnloadAsset(atlas.spriteMaterial.mainTexture);
		atlas.spriteMaterial.mainTexture = null;
	}

	/// <summary>
	/// Does nothing while a texture is assigned. By default it loads "Atlases/" plus the atlas
	/// name; if nothing loads, the slot stays null.
	/// </summary>
	public static void ReloadTexture(this UIAtlas atlas, string path = null) {
		if(atlas.spriteMaterial.mainTexture != null)
			return; //-- Already loaded.
		
		if(path == null)
			path = "Atlases/" + atlas.name;
		
		Texture texture = Resources.Load(path, typeof(Texture)) as Texture;
		atlas.spriteMaterial.mainTexture = texture;
	}
	
	/// <summary>
	/// Same as the atlas versions, but for a font's material.
	/// </summary>
	public static void UnloadTexture(this UIFont font) {
		Resources.UnloadAsset(font.material.mainTexture);
		font.material.mainTexture = null;
	}

	public static void ReloadTexture(this UIFont font, string path = null) {
		if(font.material.mainTexture != null)
			return; //-- Already loaded.
		
		if(path == null)
			path = "Atlases/" + font.name;

		Texture texture = Resources.Load(path, typeof(Texture)) as Texture;
		font.material.mainTexture = texture;
	}
	
	/// <summary>
	/// The first call for a transform records its current scale; every later call puts that scale
	/// back.
	/// </summary>
	private static void ResetLocalScale(Transform transform) {
		Vector3 lastLocalScale = Vector3.zero;
		int instanceId = transform.GetInstanceID();
		if(_originalLocalScale.TryGetValue(instanceId, out lastLocalScale)) {
			transform.localScale = lastLocalScale;
		} else {
			lastLocalScale = transform.localScale;
			_originalLocalScale.Add(instanceId, lastLocalScale);
		}
	}

	/// <summary>
	/// Maps a World coordinate onto LocalPosition for NGUI
	/// </summary>
	/// <param name="worldPoint">World Point.</param>
	public static Vector2 WorldToNGUIScreenPoint(this Vector3 worldPoint) {
		// Screen pixels from the main camera, shifted so that the screen centre is the origin. For
		// example, on a 1920x1080 screen the point (960, 540) maps to (0, 0).
		var viewportPoint = (Vector3)Camera.main.WorldToScreenPoint(worldPoint).ToVector2();
		viewportPoint.x -= Screen.width / 2f;
		viewportPoint.y -= Screen.height / 2f;
		return viewportPoint;
	}

	/// <summary>
	/// Falls back to the UICamera among the root's children when there is no main UI camera. When
	/// pixelSizeAdjustment isn't 1, for example with a camera 2048x1536 and activeHeight 768, the
	/// area is scaled by 0.5 to 1024x768.
	/// </summary>
	public static Vector2 GetScaledScreenDimensions(this UIRoot uiRoot) {
		Camera camera = UICamera.mainCamera;
		if(camera == null)
			camera = uiRoot.transform.GetComponentInChildren<UICamera>().camera;

		Vector2 area = new Vector2(camera.pixelWidth, camera.pixelHeight);
		if(uiRoot.pixelSizeAdjustment != 1f) {
			area *= uiRoot.activeHeight / camera.pixelHeight;
		}

		return area;
	}

	/// <summary>
	/// The screen width at activeHeight with the aspect ratio kept, truncated to an int. For
	/// example, 1920x1080 with activeHeight 720 gives 1280.
	/// </summary>
	public static int GetActiveWidth(this UIRoot uiRoot) {
		return (int) (UnityEngine.Screen.width * ((float)uiRoot.activeHeight / (float)UnityEngine.Screen.height));
	}
}
