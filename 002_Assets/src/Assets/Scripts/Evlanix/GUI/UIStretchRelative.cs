/*
 * Every frame while a camera and style are set, scales one axis to a fraction of the camera's
 * pixel width or height and derives the other axis from originalDimensions to keep the aspect
 * ratio. With autoDisable in play mode, the component switches off right after the first frame
 * that changes the scale.
 */
using UnityEngine;
using ZensaLor;


/// <summary>
/// Stretches the attached sprite or texture to a size relative to the camera, keeping its aspect ratio.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Stretch (Relative)")]
public class UIStretchRelative : MonoBehaviour
{
    public Camera uiCamera;
    public Vector2 relativeSize        = Vector2.one;
    /// <summary>
    /// Zero means the current x and y scale is captured in Awake.
    /// </summary>
    public Vector2 originalDimensions  = Vector2.zero;

    public Style style = Style.None;
    public bool autoDisable = true;

    Transform mTrans;
    UIRoot mRoot;

    public enum Style
    {
        None,
        Horizontal,
        Vertical
    }
    
    void Awake(){
        if(originalDimensions == Vector2.zero){
            originalDimensions = new Vector2(transform.localScale.x, transform.localScale.y);
        }
    }

    void OnEnable(){ 
        if(uiCamera == null){
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
    }

    void Update(){
        if(uiCamera != null && style != Style.None){
            if(mTrans == null){
                mTrans = transform;
            }

            Rect rect = uiCamera.pixelRect;
            float width = rect.width;
            float height = rect.height;

            // With a manual root, sizes are converted to the root's manual height; the height
            // above 1 test avoids dividing by a zero or tiny height.
            if(mRoot != null && !mRoot.automatic && height > 1f){
                float num = mRoot.manualHeight / height;
                width *= num;
                height *= num;
            }

            Vector3 localScale = mTrans.localScale;

            // Example: Horizontal style, relativeSize.x 0.5, width 640 and original (200, 100)
            // give x 320 and y 100 * 320 / 200 = 160.
            if(style == Style.Horizontal){
                localScale.x = relativeSize.x * width;
                localScale.y = originalDimensions.y * (localScale.x / originalDimensions.x);

            }else if(style == Style.Vertical){
                localScale.y = relativeSize.y * height;
                localScale.x = originalDimensions.x * (localScale.y / originalDimensions.y);
            }
            if(mTrans.localScale != localScale){
                mTrans.localScale = localScale;
                if(Application.isPlaying && autoDisable){
                    enabled = false;
                }
            }
        }
    }
}
