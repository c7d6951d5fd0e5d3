/*
 * Places an object at an edge, corner or center of a UI camera's pixel rect, shifted by a fraction
 * of the rect size, then converts that screen point to world space. Components can be chained
 * through _parent. In Awake each one registers in its parent's dependant list, and every Align
 * call repositions the component and then aligns its dependants in turn. A chained component uses
 * its parent's camera, the side of the topmost ancestor, the relative offsets summed along the
 * chain, and offsets derived from each parent's bounds and widget pivot. In the editor, an
 * expected resolution copied from an ancestor UIAlignDefaults scales the relative offset by aspect
 * ratio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZensaLor;

[AddComponentMenu("NGUI/UI/Align")]
[ExecuteInEditMode]
public class UIAlign : MonoBehaviour
{
    /// <summary>
    /// Serialized pair that replaces _relativeOffset when the screen matches _aspectRatio;
    /// GetRelativeOffset performs the matching.
    /// </summary>
    [System.Serializable]
    public class ScreenAspectRatioRelativeOffsetOverride
    {
        public Vector2 _aspectRatio;
        public Vector2 _relativeOffset;
    };

    /// <summary>
    /// In AlignToCamera each value picks a column (xMin, center or xMax) and a row (yMin, center or
    /// yMax) of the camera pixel rect.
    /// </summary>
    public enum Side{
        BottomLeft = 0,
        Left = 1,
        TopLeft = 2,
        Top = 3,
        TopRight = 4,
        Right = 5,
        BottomRight = 6,
        Bottom = 7,
        Center = 8
    };

    public Camera _uiCamera;
    public Side _side = Side.Center;
    /// <summary>
    /// In orthographic alignment, this moves the rounded position half a pixel inward from this
    /// component's own _side edge. When it is false, _DX9_HalfPixelOffset applies a fixed (-0.5,
    /// +0.5) shift on Windows instead.
    /// </summary>
    public bool _alignmentHalfPixelOffset;
    public bool _DX9_HalfPixelOffset = true;
    /// <summary>
    /// Screen-space z passed to ScreenToWorldPoint, so it is a distance in front of the camera;
    /// Awake replaces zero with the camera's absolute local z.
    /// </summary>
    public float _depthOffset;
    /// <summary>
    /// Fraction of the camera pixel rect; (0.1, 0) on a 640-pixel-wide rect moves 64 pixels right.
    /// </summary>
    public Vector2 _relativeOffset = Vector2.zero;
    public ScreenAspectRatioRelativeOffsetOverride[] _screenAspectRelativeOffsetOverrides;

    /// <summary>
    /// Assigned only in the editor from the nearest UIAlignDefaults; zero turns off the aspect
    /// scaling in GetRelativeOffset.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Vector2 _expectedCameraResolution = Vector2.zero;

    public UIAlign _parent;
    private bool _isWindows;
    private List<UIAlign> _dependants;
    private UIWidget _widget;
    /// <summary>
    /// A missing widget is cached as well, so GetComponent runs at most once.
    /// </summary>
    private bool _hasCheckedForWidget;

	private void Awake(){
        
        if(Application.isEditor){
            TrySetDefaults();
        }
        
        // This flag only gates the _DX9_HalfPixelOffset shift in AlignToCamera.
        _isWindows = Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer;

        if(_uiCamera == null){
            _uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        // Zero means unset; this line reads the camera's transform, so a camera must exist by now
        // whenever _depthOffset is zero.
        if(_depthOffset == 0f){
            _depthOffset = Mathf.Abs(_uiCamera.transform.localPosition.z);
        }

        // Registration here is undone in OnDestroy, so a destroyed child is not aligned by its
        // parent again.
        if(_parent != null)
        {
            _parent.AddDependant(this);
        }
	}

    protected virtual void OnDestroy(){
        if(_parent != null){
            _parent.RemoveDependant(this);
        }
    }

    private void TrySetDefaults(){
        var defaults = transform.GetComponentInParents<UIAlignDefaults>();
        if(defaults != null){
            _expectedCameraResolution = defaults._expectedCameraResolution;
        }else{
            _expectedCameraResolution = Vector2.zero;
        }
    }

    /// <summary>
    /// Duplicates are ignored, so one parent Align aligns each dependant once.
    /// </summary>
    public virtual void AddDependant( UIAlign dependant ){
        if(!Dependants.Contains(dependant)){
            Dependants.Add(dependant);
        }
    }

    public virtual void RemoveDependant( UIAlign dependant ){
        Dependants.Remove(dependant);
    }

    /// <summary>
    /// The list is created on first use, so AddDependant works whether or not this component's own
    /// Awake has run yet.
    /// </summary>
    List<UIAlign> Dependants{
        get{
            if(_dependants == null){
                _dependants = new List<UIAlign>();
            }
            return _dependants;
        }
    }

    public UIWidget Widget{
        get{
            if(!_hasCheckedForWidget){
                _widget = GetComponent<UIWidget>();
                _hasCheckedForWidget = true;
            }
            return _widget;
        }
    }

    /// <summary>
    /// A disabled component neither moves nor propagates to dependants. If neither the parent's
    /// camera nor its own camera exists, only the dependants are aligned.
    /// </summary>
    public virtual void Align(){

        if(!enabled){
            return;
        }
        if(_parent != null && _parent._uiCamera != null){
            AlignToCamera(_parent._uiCamera, GetSideUpstream(), GetRelativeOffsetUpstream(), _depthOffset, GetParentAlignmentOffsetUpstream());
        }else if(_uiCamera != null){
            AlignToCamera(_uiCamera, _side, GetRelativeOffset(), _depthOffset, Vector2.zero);
        }
        AlignDependants();
    }

    /// <summary>
    /// Example: pixel rect 0..640 by 0..960, side TopRight, offset (-0.1, 0). The start point is
    /// (640, 960), and the x offset adds -64, giving (576, 960) before rounding and
    /// ScreenToWorldPoint.
    /// </summary>
    private void AlignToCamera( Camera uiCamera, Side side, Vector2 relativeOffset, float depthOffset, Vector2 parentAlignmentOffset ){
        Rect pixels = uiCamera.pixelRect;
        
        float centerX = (pixels.xMin + pixels.xMax) * 0.5f;
        float centerY = (pixels.yMin + pixels.yMax) * 0.5f;
        Vector3 worldSpacePosition = new Vector3(centerX, centerY, depthOffset);

        if(side != Side.Center){
            
            // Right-hand sides take xMax, the vertical middle column takes the center, and the
            // remaining left-hand sides take xMin.
            if(side == Side.Right || side == Side.TopRight || side == Side.BottomRight){
                worldSpacePosition.x = pixels.xMax;
            }else if(side == Side.Top || side == Side.Center || side == Side.Bottom){
                worldSpacePosition.x = centerX;
            }else{
                worldSpacePosition.x = pixels.xMin;
            }
            if(side == Side.Top || side == Side.TopRight || side == Side.TopLeft){
                worldSpacePosition.y = pixels.yMax;
            }else if(side == Side.Left || side == Side.Center || side == Side.Right){
                worldSpacePosition.y = centerY;
            }else{
                worldSpacePosition.y = pixels.yMin;
            }
        }

        float width = pixels.width;
        float height = pixels.height;
        
        worldSpacePosition.x += relativeOffset.x * width;
        worldSpacePosition.y += relativeOffset.y * height;

        // Rounding to whole pixels comes before any half-pixel shift, so a shifted coordinate
        // lands exactly on .5.
        if(uiCamera.orthographic)
        {
            worldSpacePosition.x = Mathf.RoundToInt(worldSpacePosition.x);
            worldSpacePosition.y = Mathf.RoundToInt(worldSpacePosition.y);

            if(_alignmentHalfPixelOffset)
            {
                if(_side == Side.Left || _side == Side.BottomLeft || _side == Side.TopLeft){
                    worldSpacePosition.x += 0.5f;
                }else if(_side == Side.Right || _side == Side.TopRight || _side == Side.BottomRight){
                    worldSpacePosition.x -= 0.5f;
                }
                if(_side == Side.Top || _side == Side.TopLeft || _side == Side.TopRight){
                    worldSpacePosition.y -= 0.5f;
                }else if(_side == Side.Bottom || _side == Side.BottomLeft || _side == Side.BottomRight){
                    worldSpacePosition.y += 0.5f;
                }
            }else{
                if(_DX9_HalfPixelOffset && _isWindows){
                    worldSpacePosition.x -= 0.5f;
                    worldSpacePosition.y += 0.5f;
                }
            }
        }

        // The parent offset is added after conversion because GetParentAlignmentOffset measures it
        // from world-space bounds.
        worldSpacePosition = uiCamera.ScreenToWorldPoint(worldSpacePosition);
 
        worldSpacePosition.x += parentAlignmentOffset.x;
        worldSpacePosition.y += parentAlignmentOffset.y;

        
        // Depth comes from a transform, not from the projection. A perspective chained alignment
        // uses the parent's z; every other case uses this object's transform parent's z.
        if(_parent != null && !uiCamera.isOrthoGraphic)
        {
            worldSpacePosition.z = _parent.transform.position.z;
        }else{
            worldSpacePosition.z = transform.parent.position.z;
        }
        
        if(transform.position != worldSpacePosition){
            transform.position = worldSpacePosition;
        }
    }

    /// <summary>
    /// Walks to the root and, on the way back, adds each link's offset from its own parent's
    /// bounds, measured with the link's own _side.
    /// </summary>
    public Vector2 GetParentAlignmentOffsetUpstream(){
        if(_parent != null && _parent != this){
            return _parent.GetParentAlignmentOffsetUpstream() + GetParentAlignmentOffset(_parent, _side);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Returns the world bounds of a unit square centered on the local origin (ox and oy both work
    /// out to 0) after this transform is applied. With localScale (100, 40), no rotation and an
    /// unscaled parent, it is 100 by 40.
    /// </summary>
    public Bounds CalculateAbsoluteTransformBounds()
    {
        // Extreme starting values make the first corner set both min and max.
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        
        Vector3 v;
        Vector2 size = Vector2.one;
        Vector2 pivotOffset = new Vector2(-.5f, .5f);
        float ox = (pivotOffset.x + 0.5f) * size.x;
        float oy = (pivotOffset.y - 0.5f) * size.y;
        
        size *= 0.5f;

        v = transform.TransformPoint(new Vector3(ox - size.x, oy - size.y, 0f));
        max = Vector3.Max(v, max);
        min = Vector3.Min(v, min);

        v = transform.TransformPoint(new Vector3(ox - size.x, oy + size.y, 0f));
        max = Vector3.Max(v, max);
        min = Vector3.Min(v, min);

        v = transform.TransformPoint(new Vector3(ox + size.x, oy - size.y, 0f));
        max = Vector3.Max(v, max);
        min = Vector3.Min(v, min);

        v = transform.TransformPoint(new Vector3(ox + size.x, oy + size.y, 0f));
        max = Vector3.Max(v, max);
        min = Vector3.Min(v, min);

        // Starting a zero-size box at min and encapsulating max yields the box spanning both.
        Bounds worldSpaceBounds = new Bounds(min, Vector3.zero);
        worldSpaceBounds.Encapsulate(max);
        return worldSpaceBounds;
    }

    /// <summary>
    /// Moves from the parent's center to its edge on the given side by half the bounds size, then
    /// corrects for the parent widget's pivot. Example: with bounds of 200 by 100 and side
    /// TopRight, the edge step gives (+100, +50); a TopLeft pivot then adds +100 x and -50 y,
    /// giving (200, 0).
    /// </summary>
    private Vector2 GetParentAlignmentOffset(UIAlign parent, Side side){
        
        Vector2 alignmentOffset = Vector2.zero;
        Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(parent.transform);

        // Empty widget bounds fall back to transform bounds only when the parent is scaled by at
        // least 2 on both x and y. Otherwise every term below is computed from a zero size and
        // adds nothing.
        if(bounds.size == Vector3.zero){
            if(parent.transform.localScale.x >= 2 && parent.transform.localScale.y >= 2){
                bounds = parent.CalculateAbsoluteTransformBounds();
            }
        }
        
        if(side == Side.Left || side == Side.TopLeft || side == Side.BottomLeft){
            alignmentOffset.x -= bounds.size.x / 2f;
        }else if(side == Side.Right || side == Side.TopRight || side == Side.BottomRight){
            alignmentOffset.x += bounds.size.x / 2f;
        }

        if(side == Side.Top || side == Side.TopLeft || side == Side.TopRight){   
            alignmentOffset.y += bounds.size.y / 2f;
            
        }else if(side == Side.Bottom || side == Side.BottomLeft || side == Side.BottomRight){
            alignmentOffset.y -= bounds.size.y / 2f;
        }

        if(parent.Widget != null){
            if(parent.Widget.pivot == UIWidget.Pivot.Top || parent.Widget.pivot == UIWidget.Pivot.TopLeft || parent.Widget.pivot == UIWidget.Pivot.TopRight){
                alignmentOffset.y -= bounds.size.y / 2f;
            }else if(parent.Widget.pivot == UIWidget.Pivot.Bottom || parent.Widget.pivot == UIWidget.Pivot.BottomLeft || parent.Widget.pivot == UIWidget.Pivot.BottomRight){
                alignmentOffset.y += bounds.size.y / 2f;
            }        
               
            if(parent.Widget.pivot == UIWidget.Pivot.Left || parent.Widget.pivot == UIWidget.Pivot.TopLeft || parent.Widget.pivot == UIWidget.Pivot.BottomLeft){
                alignmentOffset.x += bounds.size.x / 2f;
            }else if(parent.Widget.pivot == UIWidget.Pivot.Right || parent.Widget.pivot == UIWidget.Pivot.TopRight || parent.Widget.pivot == UIWidget.Pivot.BottomRight){
                alignmentOffset.x -= bounds.size.x / 2f;
            }
        }

        //x rotation = 1 upside down
        if(parent.transform.localRotation.x == 1){
            alignmentOffset.y -= bounds.size.y * 2;
        }

        return alignmentOffset;
    }

    private void AlignDependants(){
        foreach(UIAlign dependant in Dependants){
            dependant.Align();
        }
    }

    /// <summary>
    /// The setter aligns immediately, which also re-aligns any dependants.
    /// </summary>
    public Vector2 RelativeOffset{
        get{
            return GetRelativeOffset();
        }
        set{
            _relativeOffset = value;
            Align();
        }
    }

    /// <summary>
    /// The first override whose _aspectRatio equals either the ratio from DisplayMetrics or the raw
    /// screen size in pixels wins. Then, when an expected resolution is set and a camera exists,
    /// the offset is multiplied by the expected aspect divided by the camera aspect.
    /// </summary>
    public Vector2 GetRelativeOffset(){
        Vector2 relativeOffset = _relativeOffset;
        if(_screenAspectRelativeOffsetOverrides != null && _screenAspectRelativeOffsetOverrides.Length > 0){
            Vector2 aspectRatio = new Vector2(Screen.width, Screen.height);
            Vector2 aspectRatio2 = DisplayMetrics.GetAspectRatio(DisplayMetrics.DisplayMetricsType.Hard, true);
            
            foreach(ScreenAspectRatioRelativeOffsetOverride on in _screenAspectRelativeOffsetOverrides){
                if(on._aspectRatio == aspectRatio2 || on._aspectRatio == aspectRatio){
                    relativeOffset = on._relativeOffset;
                    break;
                }
            }
        }
        if(_uiCamera != null && _expectedCameraResolution != Vector2.zero){
            float factor = (_expectedCameraResolution.x / _expectedCameraResolution.y) / (_uiCamera.pixelWidth / _uiCamera.pixelHeight);
            return relativeOffset * factor;
        }
        return relativeOffset;
    }

    /// <summary>
    /// Sums the relative offsets from the root down to this component, each with its own overrides
    /// and aspect scaling applied.
    /// </summary>
    public Vector2 GetRelativeOffsetUpstream(){
        if(_parent != null && _parent != this){
            return _parent.GetRelativeOffsetUpstream() + GetRelativeOffset();
        }
        return GetRelativeOffset();
    }

    /// <summary>
    /// The side comes from the topmost ancestor, so a whole chain anchors to one camera side.
    /// </summary>
    public Side GetSideUpstream(){
        if(_parent != null && _parent != this){
            return _parent.GetSideUpstream();
        }
        return _side;
    }
}
