/*
 * After localizing, sizes a background sprite to the widget plus twice the padding on each axis.
 * The widget size is a sprite's local scale, or otherwise the label's scaled size. For example,
 * padding (4, 2) adds (8, 4) to x and y.
 */
using UnityEngine;
using ZensaLor;

[AddComponentMenu("NGUI/UI/Localize And Scale With Background (Evlanix)")]
public class UILocalizeAndScaleWithBackground : UILocalizeAndScale
{
    public UISprite _background;
    public Vector2 _padding;

    public override void Localize(){
        base.Localize();

        UILabel label = Widget as UILabel;
        UISprite sprite = Widget as UISprite;

        Vector3 paddingVec = _padding * 2f;
        if(sprite != null){ 
            _background.transform.localScale = sprite.transform.localScale + paddingVec;
        }else{
            _background.transform.localScale = (Vector3)label.CalculateScaledRelativeSize() + paddingVec;
        }
    }
    
}
