/*
 * Wraps a Vector3 so Go can tween it through the Value property. Each Value write adds its step to
 * ValueDelta and runs the update handler, so callers can read accumulated movement. StartNewTween
 * stops any running tween first. Stopping and completion both reset Value and ValueDelta to zero.
 */
using System;
using ZensaLor;
using UnityEngine;
 
public class Vector3TweenWrapper {
    private AbstractGoTween _tween;
    private Vector3 _value;
    private Action _onUpdateHandler;
    
    public void StartNewTween (float duration, Vector3 endValue, GoEaseType? easeType = null, GoUpdateType? updateType = null, int tweenId = Int32.MinValue, Action onUpdateHandler = null, Action onCompleteHandler = null) {
        StopTween();
        
        _onUpdateHandler = onUpdateHandler;
        
        _tween = Go.to(this,duration,new GoTweenConfig().vector3Prop("Value",endValue).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(tweenId).onComplete((AbstractGoTween) => {
            // StopTween runs before onCompleteHandler, so the handler sees IsTweenRunning false
            // and Value and ValueDelta at zero.
            StopTween();
            ActionUtils.TryCall(onCompleteHandler);
        }));
    }
    
    public void StopTween () {
        if (_tween != null) {
            Go.removeTween(_tween);
        }
        
        _tween = null;
        
        // Assigned directly rather than through Value, so the reset neither adds to ValueDelta nor
        // calls the update handler.
        _value = Vector3.zero;
        ValueDelta = Vector3.zero;
    }
    
    #region Properties
    public Vector3 Value {
        get {
            return _value;
        }
        set {
            // Accumulates until a caller resets it; e.g. writes of (1,0,0) then (3,0,0) from zero
            // leave ValueDelta at (3,0,0).
            ValueDelta += value - _value;
            
            _value = value;
            
            ActionUtils.TryCall(_onUpdateHandler);
        }
    }
    
    public Vector3 ValueDelta { get; set; }
    
    public bool IsTweenRunning {
        get {
            return _tween != null;
        }
    }
    
    public int TweenId {
        get {
            // Int32.MinValue with no tween matches the default tweenId of StartNewTween.
            return IsTweenRunning ? _tween.id : Int32.MinValue;
        }
    }
    #endregion
}
