/*
 * Shows a floating text bubble as a clone of a template, placed relative to a point in the hint
 * panel. Show or ShowModal creates and activates the clone with the message and can fade its
 * widgets in. Awake then localizes the label, grows the background to fit the text and puts the
 * bubble's lower-left corner at _hintOffsetDefault from the anchor. It also shifts the bubble back
 * onto the screen if it overhangs an edge. HideAndDestroy fades the clone out or removes it at
 * once, and disabling it destroys it as well.
 */
using UnityEngine;

/// <summary>
/// Displays a floating message near a given position, kept inside the screen.
/// </summary>
public class HintDisplay : MonoBehaviour
{
    public UIPanel _hintPanel;
    public Vector2 _hintOffsetDefault;
    public UILabel _label;
    public UISprite _background;
    public Transform _backgroundContainer;
    private AbstractGoTween _tween;
    public float _padding = 20f;

    void Awake()
    {
        // Whatever text the label holds when Awake runs is used as the localization key.
        _label.LocalizeText(_label.text);

        Vector2 size = _label.MeasureText();
        Vector2 oldScale = _background.transform.localScale.ToVector2();
        // Example: text measuring 200 by 40 with padding 20 and container scale 1 needs 220 by 60.
        // Against an old scale of 100 by 80, the max below keeps 220 by 80, so the background only
        // ever grows.
        Vector2 newScale = new Vector2((size.x + _padding) / _backgroundContainer.localScale.x, (size.y + _padding) / _backgroundContainer.localScale.y);
        Vector2 scale = new Vector2(Mathf.Max(oldScale.x, newScale.x), Mathf.Max(oldScale.y, newScale.y));
        _background.transform.SetLocalScale(scale.x, scale.y);

        Vector2 scaleSize = 0.5f * new Vector2(scale.x*_backgroundContainer.transform.localScale.x, scale.y * _backgroundContainer.transform.localScale.y); 
        // Places the container's centre half its scaled size right of and above the anchor, plus
        // _hintOffsetDefault.
        _backgroundContainer.SetLocalPosition((scale.x*_backgroundContainer.localScale.x)/ 2f + _hintOffsetDefault.x, (scale.y * _backgroundContainer.localScale.y) / 2f + _hintOffsetDefault.y);

        Vector3 screenPosition = UICamera.mainCamera.WorldToScreenPoint(_backgroundContainer.transform.TransformPoint(Vector3.zero));
        Log.Warning(this, "Screen position: {0}", screenPosition);

        Vector2 hintOffsetScreenEdge = Vector2.zero;
        // Edges are tested on the container centre's screen position plus or minus half its scaled
        // size. For example, a centre at x 1000 with half width 110 on a 1024-pixel-wide camera
        // overhangs by 86, giving an offset of -86.
        if (screenPosition.x + scaleSize.x > UICamera.mainCamera.pixelWidth)
        {
            hintOffsetScreenEdge.x -= screenPosition.x + scaleSize.x - UICamera.mainCamera.pixelWidth;          
        }
        if (screenPosition.x - scaleSize.x < 0f)
        {
            hintOffsetScreenEdge.x += 0 - (screenPosition.x - scaleSize.x);
        }

        if (screenPosition.y + scaleSize.y > UICamera.mainCamera.pixelHeight)
        {
            hintOffsetScreenEdge.y -= screenPosition.y + scaleSize.y - UICamera.mainCamera.pixelHeight;
        }
        if (screenPosition.y - scaleSize.y < 0f)
        {
            hintOffsetScreenEdge.y += 0 - (screenPosition.y - scaleSize.y);
        }

        if(hintOffsetScreenEdge != Vector2.zero)
        {
            Vector3 newLocalPosition = new Vector3(_backgroundContainer.localPosition.x + hintOffsetScreenEdge.x, _backgroundContainer.localPosition.y + hintOffsetScreenEdge.y, _backgroundContainer.localPosition.z);
            Log.Warning(this, "Overscan offset: {0}, Pixel Height: {1}, Old Position: {2}, New Position: {3}", hintOffsetScreenEdge, UICamera.mainCamera.pixelHeight, _backgroundContainer.localPosition, newLocalPosition);
            _backgroundContainer.localPosition = newLocalPosition;
        }

        float oriY = _label.transform.localPosition.y;
        // The label follows the container horizontally and adds the container's y to its own y
        // offset.
        _label.transform.SetLocalPosition(_backgroundContainer.localPosition.x, oriY + _backgroundContainer.localPosition.y);
    }

    public HintDisplay ShowModal(Transform positioningParent, Vector3 localPositionInPositioningParent, string message, bool animateIn)
    {
        Vector3 positionInHintPanel = positioningParent.TransformPoint(localPositionInPositioningParent);
        Vector3 localpositionInHintPanel = _hintPanel.transform.InverseTransformPoint(positionInHintPanel);
        localpositionInHintPanel.z = 0f;
        return Show(_hintPanel.transform, localpositionInHintPanel, message, animateIn);
    }

    public HintDisplay Show(Transform parent, Vector3 localPosition, string message, bool animateIn)
    {
        HintDisplay hintDisplay = (HintDisplay)Instantiate(this);
        hintDisplay.transform.parent = parent;
        hintDisplay.transform.localPosition = localPosition;
        hintDisplay.transform.localScale = this.transform.localScale;
        hintDisplay._label.text = message;
        hintDisplay.gameObject.SetActive(true);

        if(animateIn)
        {
            // Sets every widget under the clone transparent, then fades them to full alpha over
            // 0.3 s.
            UIWidgetAlphaList alphaList = new UIWidgetAlphaList(1f, hintDisplay.gameObject);
            alphaList.Alpha = 0f;
            alphaList.AlphaTo(.3f, 1f, false, true, null, GoUpdateType.TimeScaleIndependentUpdate);
        }

        return hintDisplay;
    }

    public void HideAndDestroy(bool animateOut)
    {
        StopTween();
        if (animateOut)
        {
            UIWidgetAlphaList alphaList = new UIWidgetAlphaList(1f, base.gameObject);
            alphaList.AlphaTo(.3f, 0f, false, true, null, GoUpdateType.TimeScaleIndependentUpdate).setOnCompleteHandler(a => { Destroy(base.gameObject); });
        }
        else
        {
            Destroy(base.gameObject);
        }
    }
    private void StopTween()
    {
        if (_tween != null)
        {
            _tween.destroy();
        }
        _tween = null;
    }

    /// <summary>
    /// Any disable, including one caused by a parent, destroys the hint, so it never reappears
    /// after its panel is hidden.
    /// </summary>
    private void OnDisable()
    {
        StopTween();
        Destroy(base.gameObject);
    }

    private void OnDestroy()
    {
        StopTween();
    }
}
