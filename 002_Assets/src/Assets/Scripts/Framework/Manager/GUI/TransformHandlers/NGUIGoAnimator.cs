/*
 * Plays GoAnimator animations in response to NGUI's click, press and hover messages, which NGUI
 * delivers by method name. On wake it lists the seven hook names it may play. In play mode it sets
 * each animation's LocalPositionScale to the screen size measured in UI units.
 */
using UnityEngine;

[AddComponentMenu("GoAnimator/NGUI GoAnimator")]
[ExecuteInEditMode]
public class NGUIGoAnimator: GoAnimator
{
    protected override void Awake()
    {
        //These names match the names of the methods in unity
        _requiredAnimations = new string[] {"OnClick", "OnPress", "OnPressDown", "OnPressUp", "OnHover", "OnHoverOver", "OnHoverOut"};
        base.Awake();
        
        //Get the scalled screen demensions
        Vector3 scaledScreenDimensions = GetScaledScreenDimensions();
        
        //We do our initialization hacks in play mode only because changes in editor mode are persistent
        if (Application.isPlaying)
        {
            _animations.ForEach((i) => i.LocalPositionScale = scaledScreenDimensions);
        }
    }
    
    protected Vector3 GetScaledScreenDimensions()
    {
        UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);

        Vector2 viewSize = new Vector2(camera.pixelWidth, camera.pixelHeight);

        // When the UIRoot adjusts pixel size, camera pixels are converted to UI units. For
        // example, a 1920x1080 view with activeHeight 720 is multiplied by 720/1080, giving
        // 1280x720. The Vector2 result becomes a Vector3 with z zero.
        if (uiRoot.pixelSizeAdjustment != 1.0f)
        {
            viewSize *= (float)uiRoot.activeHeight / camera.pixelHeight;
        }
        return viewSize;
    }
    
    #region NGUI Hook Methods
    private void OnClick()
    {
        TryPlayAnimation("OnClick");
    }
    
    private void OnPress(bool isDown)
    {
        // If the combined OnPress animation does not play, this falls back to the
        // direction-specific OnPressDown or OnPressUp.
        if (!TryPlayAnimation("OnPress", !isDown)) {
            TryPlayAnimation(isDown ? "OnPressDown" : "OnPressUp");
        }
    }
    
    private void OnHover(bool isOver)
    {
        if (!TryPlayAnimation("OnHover", !isOver)) {
            TryPlayAnimation(isOver ? "OnHoverOver" : "OnHoverOut");
        }
    }
    #endregion
}
