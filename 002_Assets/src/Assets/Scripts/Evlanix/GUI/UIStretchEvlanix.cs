/*
 * Resizes the transform from the UI camera's pixel rect, but only when Stretch is called. Awake
 * records the starting x and y scale as the reference size unless a size was already serialized.
 * OnEnable supplies a camera for the object's layer if none is set and finds the UIRoot among the
 * ancestors, both of which Stretch depends on.
 */
using UnityEngine;
using ZensaLor;

/// <summary>
/// Stretches the attached sprite or texture so that it fills the specified panel.
/// </summary>

[ExecuteInEditMode, AddComponentMenu("NGUI/UI/Stretch Evlanix")]
public class UIStretchEvlanix : MonoBehaviour
{
    public Camera uiCamera;
    public Style style = Style.None;
    
    public enum Style
    {
        None,
        Horizontal,
        Vertical,
        Both,
        HorizontalRelative,
        VerticalRelative
    }

    /// <summary>
    /// Reference size for the relative styles; zero means the scale at Awake is used.
    /// </summary>
    public Vector2 _originalSize;

    private UIRoot _uiRoot;

    void Awake(){
        if(_originalSize == Vector2.zero){
            _originalSize = new Vector2(transform.localScale.x, transform.localScale.y);
        }
    }

    void OnEnable(){ 
        if(uiCamera == null){
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        _uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
    }

    public void Stretch(){
        if(uiCamera != null && style != Style.None){

            Rect rect = uiCamera.pixelRect;
            float width = rect.width;
            float height = rect.height;
            // When the root adjusts pixel size, both dimensions are converted to the root's active
            // height. For example, a camera 1536 pixels tall with an active height of 960
            // multiplies both by 0.625.
            if(_uiRoot != null && _uiRoot.pixelSizeAdjustment != 1f) {	
                float num = _uiRoot.activeHeight / height;
                width *= num;
                height *= num;
            }
            
            Vector3 localScale = transform.localScale;

            // The relative styles keep the aspect ratio: original (100, 50) under VerticalRelative
            // on height 960 gives (1920, 960). Horizontal, Vertical and Both copy the width or
            // height directly and leave the other axis unchanged.
            if(style == Style.VerticalRelative){
                float scaleFactor = height / _originalSize.y;
                localScale.x = _originalSize.x * scaleFactor;
                localScale.y = _originalSize.y * scaleFactor;
            }else if(style == Style.HorizontalRelative){
                float scaleFactor = width / _originalSize.x;
                localScale.x = _originalSize.x * scaleFactor;
                localScale.y = _originalSize.y * scaleFactor;
            }else{
                if(style == Style.Both || style == Style.Horizontal){
                    localScale.x = width;
                }
                if(style == Style.Both || style == Style.Vertical){
                    localScale.y = height;
                }
            }

            if(transform.localScale != localScale){
                transform.localScale = localScale;
            }
        }
    }
}
