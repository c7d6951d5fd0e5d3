/*
 * Circular on-screen button used for powerup hit tests. HitTest measures the distance from a
 * screen point to the background sprite's position as projected through the UI camera and accepts
 * points within a pixel radius. Visibility is set through the alpha of both sprites, and a hidden
 * button, or one on an inactive or faded panel, rejects every hit.
 */
using UnityEngine;

public class TapInputButton : MonoBehaviour
{
    public float _radius;          // Radius of Circle (pixel sized)
    public UIPanel _uiPanel;
    public UICamera _uiCamera;
    public UIRoot _uiRoot;
    public UISprite _background;    // Background Sprite
    public UISprite _icon;          // Image Sprite
    public Vector2 _iconMaxDimensions;

    private Vector2? _screenPointCached;

    private void Awake() {
        // Converts the radius using the UIRoot pixel size adjustment; for example, an adjustment
        // of 2 halves it.
        var pixelRatioAdjust = 1 / _uiRoot.pixelSizeAdjustment;
        _radius *= pixelRatioAdjust;
    }

    public void ShowImmediate() {
        transform.localScale = Vector3.one;
        Alpha = 1;
    }

    public void HideImmediate() {
        transform.localScale = Vector3.one * 0.5f;
        Alpha = 0;
    }

    public float Alpha
    {
        get { return _background.alpha; }
        set {
            _background.alpha = value;
            _icon.alpha = value;
        }
    }

    public bool IsVisible
    {
        // Exact comparison, so a button in the middle of a fade counts as not visible.
        get { return Alpha == 1f; }
    }

    public void SetIcon(IconType iconType) {
        _icon.ChangeSprite(iconType, _iconMaxDimensions);
    }

    public bool HitTest(Vector2 hitScreenPoint) {
        if (_uiPanel.gameObject.activeInHierarchy == false || _uiPanel.alpha < 1f || _background.alpha < 1)
            return false;
        // The screen position is computed on the first hit test and reused afterwards, so it
        // reflects where the background was at that moment.
        if(_screenPointCached == null)
            _screenPointCached = GetScreenPoint();
        float distance = Vector2.Distance(hitScreenPoint, _screenPointCached.Value);
        return distance <= _radius;
    }

    private Vector2 GetScreenPoint() {
        var p = (Vector2)_uiCamera.cachedCamera.WorldToScreenPoint(_background.transform.position);
        return p;
    }
}
