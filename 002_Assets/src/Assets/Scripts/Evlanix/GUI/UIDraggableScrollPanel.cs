/*
 * A draggable panel that picks its drag effect from the direction before each drag or scroll step.
 * A downward drag or positive scroll delta uses momentum only, the opposite direction adds spring,
 * and zero leaves the current effect unchanged. After the base drag, it calls SetLocalPosition and
 * then invokes the OnDrag action.
 */
using UnityEngine;
using ZensaLor;
using System;

public class UIDraggableScrollPanel : UIDraggablePanel {

    public Action OnDrag;

    public override void Drag(){
        //Enable bounce after momentum
        if(UICamera.currentTouch.totalDelta.y < 0f){
            dragEffect = DragEffect.Momentum;
        }else if(UICamera.currentTouch.totalDelta.y > 0f){
            dragEffect = DragEffect.MomentumAndSpring;
        }
        base.Drag();
        
        transform.SetLocalPosition(float.PositiveInfinity, float.PositiveInfinity, 0f);

        OnDrag.TryCall();
    }

    public override void Scroll ( float delta ){
        //Enable bounce after momentum
        if(delta > 0f){
            dragEffect = DragEffect.Momentum;
        }else if(delta < 0f){
            dragEffect = DragEffect.MomentumAndSpring;
        }
        base.Scroll(delta);
    }
}
