/*
 * Extension methods that build GoKit tweens for Transforms and NGUI widgets, panels, sprites and
 * aligns. Null ease or update arguments fall back to Go's defaults. Most tweens are tagged with
 * the target GameObject's instance ID, and each is added to Go unless autoPlay is false. The built
 * tween is returned so callers can chain the handler helpers below. DestroyAllTweens relies on
 * that ID tagging to find and destroy a GameObject's tweens.
 */
using System;
using UnityEngine;
using ZensaLor;
 
public static class GoTweenExtensions {
    static Action<AbstractGoTween> ts;
	public static AbstractGoTween PlaySoundOnComplete (this AbstractGoTween target, string soundName) {
		// Goes through SetOnCompleteHandler so the sound plays when the tween completes and the
		// tween comes back for chaining.
		return SetOnCompleteHandler(target,(a) => {
			AudioController.Play(soundName);
		});
	}
	
	public static AbstractGoTween PlaySoundOnStart (this AbstractGoTween target, string soundName) {
		return SetOnStartHandler(target,(a) => {
			AudioController.Play(soundName);
		});
	}
    
    #region UIWidget
    /// <summary>
    /// Scales the localScale up by factor once and then back down during duration (this disregards animation curve, or it seems to at least).
    /// </summary>
	public static GoTween PunchWidgetLocalScaleCentered (this UIWidget target, float duration, float punchFactor, bool autoPlay = true, GoUpdateType? updateType = null) {
		// Each of the two PingPong iterations gets half the duration, so out and back together
		// take the full duration; e.g. duration 0.4 with a localScale of 1 and punchFactor 1.2
		// runs 0.2s toward 1.2 and 0.2s back. No id is set, so DestroyAllTweens does not find this
		// tween.
		var tween = new GoTween(target.transform,duration / 2,new GoTweenConfig().scale(target.transform.localScale * punchFactor,false).setEaseType(GoEaseType.Punch).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setIterations(2,GoLoopType.PingPong));
 
        // A non-centred pivot would make the widget grow from an edge, so the pivot and position
        // are captured here and put back when the tween completes.
        if (target.pivot != UIWidget.Pivot.Center) {
            var originalLocalPosition = target.transform.localPosition;
            var originalPivot = target.pivot;
            
		    // The pivot is switched only when the tween actually starts, so a tween built with
		    // autoPlay false leaves the widget untouched until it is played.
		    tween.setOnStartHandler((AbstractGoTween tweeen) => {
                NGUIExtensions.ChangePivotAndMaintainRelativePosition(target,UIWidget.Pivot.Center);
		    });
		    tween.setOnCompleteHandler((AbstractGoTween tweeen) => {
                target.pivot = originalPivot;
                target.transform.localPosition = originalLocalPosition;
            });
        }
		
		// With autoPlay false the caller must pass the returned tween to Go.addTween for it to
		// run.
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
	#endregion
	
	public static GoTween PunchLocalScale (this Transform target, float duration, float punchFactor, bool autoPlay = true, GoUpdateType? updateType = null) {
		// Same half-duration PingPong punch as the widget version, but tagged with the
		// GameObject's instance ID so DestroyAllTweens can find it.
		var tween = new GoTween(target,duration / 2,new GoTweenConfig().scale(target.localScale * punchFactor,false).setEaseType(GoEaseType.Punch).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setIterations(2,GoLoopType.PingPong).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
	
	public static GoTween LocalEulerAnglesTo (this Transform target, float duration, Vector3 endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Tweens local Euler angles to endValue as an absolute target.
		var tween = new GoTween(target,duration,new GoTweenConfig().localEulerAngles(endValue,false).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
        
    public static GoTween EulerAnglesTo (this Transform target, float duration, Vector3 endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Same as LocalEulerAnglesTo but drives world-space Euler angles.
		var tween = new GoTween(target,duration,new GoTweenConfig().eulerAngles(endValue,false).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
    public static GoTween LocalScaleTo (this Transform target, float duration, Vector3 endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Scales to endValue as an absolute local scale.
		var tween = new GoTween(target,duration,new GoTweenConfig().scale(endValue,false).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
    public static GoTween LocalPositionTo (this Transform target, float duration, Vector3 endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Moves to endValue as an absolute local position.
		var tween = new GoTween(target,duration,new GoTweenConfig().localPosition(endValue,false).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
	
	public static GoTween AlphaTo (this UIWidget target, float duration, float endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Tweens the widget's "alpha" property by name; isRelative is passed through to floatProp.
		var tween = new GoTween(target,duration,new GoTweenConfig().floatProp("alpha",endValue,isRelative).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
	public static GoTween AlphaTo (this UIPanel target, float duration, float endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		var tween = new GoTween(target,duration,new GoTweenConfig().floatProp("alpha",endValue,isRelative).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
	public static GoTween AlphaTo (this UIWidgetAlphaList target, float duration, float endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Uses the capitalised "Alpha" property and the object's hash code as id, so
		// DestroyAllTweens on a GameObject does not reach this tween.
		var tween = new GoTween(target,duration,new GoTweenConfig().floatProp("Alpha",endValue,isRelative).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.GetHashCode()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
    public static GoTween ColorTo (this UIWidget target, float duration, Color endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Tweens the widget's "color" property toward endValue.
		var tween = new GoTween(target,duration,new GoTweenConfig().colorProp("color",endValue,isRelative).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
	
    public static GoTween FillAmountTo (this UISprite target, float duration, float endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// fillAmount is always tweened to endValue as an absolute value.
		var tween = new GoTween(target,duration,new GoTweenConfig().floatProp("fillAmount",endValue,false).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
    
    public static GoTween RelativeOffsetTo (this UIAlign target, float duration, Vector2 endValue, bool isRelative = false, bool autoPlay = true, GoEaseType? easeType = null, GoUpdateType? updateType = null) {
		// Tweens the align's "RelativeOffset" Vector2 property.
		var tween = new GoTween(target,duration,new GoTweenConfig().vector2Prop("RelativeOffset",endValue,isRelative).setEaseType(easeType != null ? (GoEaseType)easeType : Go.defaultEaseType).setUpdateType(updateType != null ? (GoUpdateType)updateType : Go.defaultUpdateType).setId(target.gameObject.GetInstanceID()));
		
		if (autoPlay) {
			Go.addTween(tween);
		}
			
		return tween;
	}
	
	/// <summary>
	/// Returns the same tween so handler setup can be chained onto an extension call.
	/// </summary>
	public static AbstractGoTween SetOnStartHandler (this AbstractGoTween tween, Action<AbstractGoTween> onStart) {
		tween.setOnStartHandler(onStart);
		return tween;
	}
	
	public static AbstractGoTween SetOnCompleteHandler (this AbstractGoTween tween, Action<AbstractGoTween> onComplete) {
		tween.setOnCompleteHandler(onComplete);
		return tween;
	}
	
	/// <summary>
	/// Jumps to totalDuration, which covers every iteration, and plays from there so the tween
	/// finishes at its end state.
	/// </summary>
	public static void FastForwardToEnd (this AbstractGoTween tween) {
		tween.goToAndPlay(tween.totalDuration);
	}
    
    /// <summary>
    /// Finds only tweens whose id equals this GameObject's instance ID, as set by the helpers
    /// above.
    /// </summary>
    public static void DestroyAllTweens (this GameObject target) {
		DestroyAllTweensWithId(target.GetInstanceID());
    }
    
    public static void DestroyAllTweensWithId (int id) {
		// tweensWithId can return null, which the check below skips.
		var tweens = Go.tweensWithId(id);
		
		if (tweens != null) {
			tweens.ForEach((t) => {
				t.destroy();
			});
		}
    }
}
