using System;
using System.Linq;
using UnityEngine;

// The GoAnimator is a concrete class to contain animations. This script can trigger any animation defined in it's collection,
// and be used as a trigger for other actions.
[AddComponentMenu("GoAnimator/GoAnimator")]
[ExecuteInEditMode]
public class GoAnimator : MonoBehaviour, IGoAnimationHost
{
    public string[] _requiredAnimations = new string[0]; // List of animations required to be defined. 

    public GoAnimationConfigurationCollection[] _animations = new GoAnimationConfigurationCollection[0]; // List of animations defined.

    /// <summary>
    /// -1 disables auto play, and Start ignores any index outside _animations.
    /// </summary>
    public int _autoPlayIndex = -1;
    //  Runtime state.

    bool _defaultsSet;

    protected virtual void Awake()
    {
            // ExecuteInEditMode also runs Awake in the editor, but defaults are captured only in
            // play mode and only once.
            if (!_defaultsSet && Application.isPlaying)
                SetDefaults();
    }

        // Plays an animation configuration on OnStart. 
    protected virtual void Start()
    {
        if (Application.isPlaying && _autoPlayIndex > -1 && _autoPlayIndex < _animations.Length)
            TryPlayAnimation(_animations[_autoPlayIndex]._name);
    }

    public virtual void SetDefaults()
    {
        _defaultsSet = true;
        _animations.ForEach(i =>
        {
            i.SetDefaults(this);
        });
    }

        // Prepares the animation target for the animation by updating its state to the animated one or the default.
    public void PrepareTargetPreAnimation(string name, bool animateToDefaults)
    {
        var animation = GetAnimationConfigurationCollection(name);
        if (animation != null)
        {
            animation.PrepareTargetPreAnimation(animateToDefaults);
        }
    }

    // Gets an animation. Automatically starts the animation.
    public virtual AbstractGoTween TryGetAnimation(string name, bool animateToDefaults = false, bool inverseDelays = false)
    {
        var animation = GetAnimationConfigurationCollection(name);
        AbstractGoTween tween = null;
        if (animation != null)
        {
            // The tween starts here. TryPlayAnimation calls play again after attaching its
            // handler.
            tween = animation.GetAnimation(animateToDefaults, inverseDelays);
            if (tween != null)
                tween.play();
        }
        return tween;
    }

    // Plays an animation.
    public virtual bool TryPlayAnimation(string name, bool reverse = false, Action<AbstractGoTween> onCompleteHandler = null)
    {
        // reverse is passed as animateToDefaults, while inverseDelays stays false.
        var tween = TryGetAnimation(name, reverse);
        if (tween != null)
        {
            if (onCompleteHandler != null)
                tween.setOnCompleteHandler(onCompleteHandler);
            tween.play();
        }
        return tween != null;
    }

    // Gets animation duration, if defined.
    public virtual float GetAnimationDuration(string name)
    {
        var animation = GetAnimationConfigurationCollection(name);
        return animation != null ? animation.GetAnimationDuration() : 0;
    }

    // Indicates if there are any running animations for this animator.
    public bool HasActiveAnimations()
    {
        // Only finds tweens whose id is this component's hash code, which the collections assign
        // from their host.
        var tweens = Go.tweensWithId(GetHashCode());
        return tweens != null && tweens.Where(i => i.state == GoTweenState.Running).Count() > 0;
    }

    public void StopAllAnimations()
    {
        var tweens = Go.tweensWithId(GetHashCode());
        if (tweens != null)
            tweens.ForEach(i => i.destroy());
    }

    public void FinishAllAnimationsImmediate()
    {
        var tweens = Go.tweensWithId(GetHashCode());

        if (tweens == null) return;

        // Running tweens with negative iterations are destroyed. Finite ones are sent to their
        // full duration so targets land on end values.
        tweens.Where(i => i.state == GoTweenState.Running && i.iterations < 0).ForEach(i => i.destroy());
        tweens.Where(i => i.state == GoTweenState.Running && i.iterations >= 0).ForEach(i => i.goTo(i.duration));
    }

    protected GoAnimationConfigurationCollection GetAnimationConfigurationCollection(string name)
    {
        return (from i in _animations where i._name == name select i).FirstOrDefault();
    }

    /// <summary>
    /// Explicit implementation maps the interface's transform to Component.transform.
    /// </summary>
    Transform IGoAnimationHost.transform
    {
        get { return this.transform; }
    }
}
