/*
 * Groups named configurations and turns them into Go tweens that run either toward the configured
 * values or back toward the defaults captured in SetDefault. SetDefaults must run first: it
 * attaches the host, whose GetHashCode becomes the id of each tween or flow built here, and it
 * creates the wrappers the value properties depend on. GetAnimation stops the last tween of each
 * direction and builds either one tween or a GoTweenFlow. When an opposite-direction tween exists,
 * it scales the new tween's time so the new tween takes the same share of its duration that the
 * opposite one had run. PrepareTargetPreAnimation snaps targets to a start state without tweening.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
    public class GoAnimationConfigurationCollection
    {
        public string _name; // The name of this collection is used by the GoAnimator to trigger the animation. 

        public GoAnimationConfiguration[] _configurations = new GoAnimationConfiguration[0]; // One collection can have multiple configurations

        public IGoAnimationHost _host; // The owner of the configuration. 

        /// <summary>
        /// _tweenForward holds the tween built with animateToDefaults true, and _tweenBackward the
        /// one built with false. Each call treats the other field as the tween it is reversing.
        /// </summary>
        AbstractGoTween _tweenForward; // Forward and backward tween helps when playing partial forward animation and reversing it.

        AbstractGoTween _tweenBackward;

        /// <summary>
        /// This form leaves the host null, so SetDefaults must supply it before GetAnimation, which
        /// reads _host without a null check.
        /// </summary>
        public GoAnimationConfigurationCollection() : this("New Animation", null)
        {
        }

        public GoAnimationConfigurationCollection(string name, IGoAnimationHost host)
        {
            _name = name;
            _host = host;

            LocalPositionScale = Vector3.one;
        }

        // Scalar that is used when the designer defines a local position with a direction only, and the magnitude is determined by target size
        public Vector3 LocalPositionScale
        {
            get;
            set;
        }

        // Sets the default of all animation configurations.
        public void SetDefaults(IGoAnimationHost host)
        {
            _host = host;
            _configurations.ForEach(i => i.SetDefault());
        }

        // Prepares any animation configuration for animation, so that it starts from default or animated state.
        public void PrepareTargetPreAnimation(bool animateToDefaults)
        {
            if (animateToDefaults)
            {
            // When animating toward defaults, targets are first set to the configured values;
            // otherwise they are set to the defaults, so the tween starts from the opposite end.
            // Scaled local positions match what GetLocalPositionAnimationTween targets.
            foreach (var config in _configurations)
                    if (config._animationType == GoAnimationType.LocalPosition) 
                        config.VectorValue = config._scaledLocalPosition ? GetDirectionLocalPosition(config._vector) : (Vector3)config._vector;
                    else
                    {
                        // Both setters run for every non-LocalPosition configuration; the kind of
                        // wrapper a configuration lacks simply ignores the write.
                        config.VectorValue = config._vector;
                        config.ColorValue = config._color;
                    }
            }
            else
            {
                foreach (var config in _configurations)
                {
                    config.VectorValue = config._defaultData;
                    config.ColorValue = config._defaultColor;
                }
            }
        }

        /// <summary>
        /// Pauses the tween and unregisters it from Go, ignoring null. The field still holds the
        /// tween, so its elapsed time stays readable.
        /// </summary>
        void StopTween(AbstractGoTween tween)
        {
            if (tween == null) return;
            tween.pause();
            Go.removeTween(tween);
        }

    // Play the animation defined in this collection. The animation will be assigned with the GetHashCode() of the Host.
    public AbstractGoTween GetAnimation(bool animateToDefaults)
        {
            // Ties inverseDelays to animateToDefaults, so a run back to the defaults mirrors the
            // delay order of the forward run.
            return GetAnimation(animateToDefaults, animateToDefaults);
        }

    public AbstractGoTween GetAnimation(bool animateToDefaults, bool inverseDelays)
    {
        // Both previous tweens are stopped so that at most one direction from this collection
        // keeps running. The opposite tween is still read below for its elapsed time.
        StopTween(_tweenForward);
        StopTween(_tweenBackward);

        AbstractGoTween tween = null;
        AbstractGoTween reverseTween = !animateToDefaults ? _tweenForward : _tweenBackward;

            // An empty collection returns null after both stored tweens have already been stopped,
            // and neither field is replaced.
            if (_configurations.Length == 0) return null;

            if (_configurations.Length == 1)
            {
                tween = GetAnimationTween(_configurations[0], animateToDefaults);
                tween.id = _host.GetHashCode();
                Go.addTween(tween);
            }
            else
            {
                // Example: A (delay 0, duration 0.3) and B (delay 0.2, duration 0.5) give a total
                // of 0.7. Normally A starts at 0 and B at 0.2. With inverseDelays, A starts at 0.7
                // - 0.3 = 0.4 and B at 0, so the configuration that ended last now starts first.
                var totalDuration = GetAnimationDuration();
                // Use a flow for multiple animation configurations
                var flow = new GoTweenFlow();
                flow.id = _host.GetHashCode();
                flow.autoRemoveOnComplete = true;
                _configurations.ForEach(i => flow.insert(inverseDelays ? totalDuration - (i._duration + i._delay) : i._delay, GetAnimationTween(i, animateToDefaults)));
                tween = flow;
            }

        // if the reverse tween is running and had a longer durationet the new tween is playing on a scaled time, that the new tween duration is 
        // equal to the remaining duration of the running tween being reversed by the GoAnimator script.
        if (reverseTween != null)
        {
            // For elapsed time e within the opposite tween's duration d, this reduces to d / e.
            // Example: d = 1 and e = 0.25 give 4, so the new tween finishes in a quarter of its
            // duration. Once e reaches d the scale is 1; at e = 0 the float division yields
            // infinity.
            var scale = reverseTween.duration / (reverseTween.duration - Mathf.Clamp(reverseTween.duration - reverseTween.totalElapsedTime, 0, reverseTween.duration));
            tween.timeScale = scale;
        }

        if (animateToDefaults)
            return _tweenForward = tween;
        return _tweenBackward = tween;
    }

        // Get an instance of the goTween representing this particular configuration.
        AbstractGoTween GetAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            AbstractGoTween tween = null;
            switch (configuration._animationType)
            {
                case GoAnimationType.ColorProperty:
                case GoAnimationType.ColorAlphaProperty:
                    tween = GetColorPropertyAnimationTween(configuration, animateToDefaults);
                    break;

                case GoAnimationType.FloatProperty:
                    tween = GetFloatPropertyAnimationTween(configuration, animateToDefaults);
                    break;

                case GoAnimationType.LocalPosition:
                    tween = GetLocalPositionAnimationTween(configuration, animateToDefaults);
                    break;

                case GoAnimationType.LocalScale:
                case GoAnimationType.LocalEulerAngles:
                case GoAnimationType.Position:
                case GoAnimationType.EulerAngles:
                case GoAnimationType.Vector3Property:
                case GoAnimationType.Vector3RotationProperty:
                    tween = GetVector3PropertyAnimationTween(configuration, animateToDefaults);
                    break;
                    
                case GoAnimationType.Vector2Property:
                    tween = GetVector2PropertyAnimationTween(configuration, animateToDefaults);
                    break;

                case GoAnimationType.Vector4Property:
                    tween = GetVector4PropertyAnimationTween(configuration, animateToDefaults);
                    break;
                case GoAnimationType.IntProperty:
                    tween = GetIntPropertyAnimationTween(configuration, animateToDefaults);
                    break;
                default:
                    return null;
            }

            // Turned off so a completed tween is not removed automatically; StopTween removes it
            // on the next GetAnimation call.
            tween.autoRemoveOnComplete = false;
            return tween;
        }

        AbstractGoTween GetIntPropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            // IntProperty is wrapped only for Material targets, because IsWrappedTarget's type
            // checks do not include it. A wrapped tween drives IntValue, which forwards to SetInt.
            var target = animateToDefaults ? configuration._defaultInt : configuration._int;
            return Go.to(configuration.IsWrappedTarget ? configuration : (object)configuration._propertyTarget, configuration._duration,
                                                    new GoTweenConfig().intProp(configuration.IsWrappedTarget ? "IntValue" : configuration._propertyName, target, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetColorPropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            // ColorAlphaProperty is always wrapped, so its tween drives ColorValue and only the
            // alpha reaches the target; ColorProperty is wrapped only for materials.
            var target = animateToDefaults ? configuration._defaultColor : configuration._color;
            return Go.to(configuration.IsWrappedTarget ? configuration : (object)configuration._propertyTarget,
                configuration._duration,
                new GoTweenConfig().colorProp(configuration.IsWrappedTarget ? "ColorValue" : configuration._propertyName, target, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetFloatPropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            var target = animateToDefaults ? configuration._defaultData : configuration._vector;

            // A wrapped float, which means a Material target, is tweened as a Vector4 on
            // VectorValue with the float in x; otherwise only target.x is used.
            if (configuration.IsWrappedTarget)
                return Go.to(configuration, configuration._duration, new GoTweenConfig().vector4Prop("VectorValue", target, false).setEaseType(configuration._easeType));

            return Go.to(configuration._propertyTarget, configuration._duration, new GoTweenConfig().floatProp(configuration._propertyName, target.x, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetVector2PropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            // Vector2 and Vector4 tweens always address the named property on the target directly,
            // even for materials. The conversion here keeps only x and y.
            Vector2 target = animateToDefaults ? configuration._defaultData : configuration._vector;
            return Go.to(configuration._propertyTarget,
                configuration._duration,
                new GoTweenConfig().vector2Prop(configuration._propertyName, target, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetLocalPositionAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            Vector3 target = animateToDefaults ? configuration._defaultData : configuration._vector;
            // Scaling applies only toward configured values; defaults were captured as actual
            // positions and are used as they are.
            target = configuration._scaledLocalPosition && !animateToDefaults ? GetDirectionLocalPosition(target) : target; 

            return Go.to(configuration._propertyTarget, configuration._duration, new GoTweenConfig().localPosition(target, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetVector3PropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            // Rotation types and Material targets are wrapped, so they pass through their wrapper;
            // all others tween the named Vector3 on the target directly.
            Vector3 target = animateToDefaults ? configuration._defaultData : configuration._vector;
            
            if (configuration.IsWrappedTarget) // If the target is wrapped, animate VectorValue indirectly by animating x, y and z components of a Vector4
                return Go.to(configuration, configuration._duration, new GoTweenConfig().vector4Prop("VectorValue", target, false).setEaseType(configuration._easeType));
                
            return Go.to(configuration._propertyTarget, configuration._duration, new GoTweenConfig().vector3Prop(configuration._propertyName, target, false).setEaseType(configuration._easeType));
        }

        AbstractGoTween GetVector4PropertyAnimationTween(GoAnimationConfiguration configuration, bool animateToDefaults)
        {
            Vector4 target = animateToDefaults ? configuration._defaultData : configuration._vector;
            return Go.to(configuration._propertyTarget, configuration._duration, new GoTweenConfig().vector4Prop(configuration._propertyName, target, false).setEaseType(configuration._easeType));
        }

        Vector3 GetDirectionLocalPosition(Vector3 direction)
        {
            // Makes it easier to animate a object out or each the boundaries of the parent
            return direction.Multiply(LocalPositionScale);
        }

        // Gets the duration for a complex animation spanning more than one configuration. 
        public virtual float GetAnimationDuration()
        {
            // Returns the latest end time, which is the largest delay plus duration; for the
            // example above that is 0.7. The running maximum starts at 0, so the result is never
            // below 0.
            if (_configurations.Length == 0) return 0;
            var duration = 0f;

            for (var i = 0; i < _configurations.Length; i++)
                if (_configurations[i]._delay + _configurations[i]._duration > duration)
                    duration = _configurations[i]._delay + _configurations[i]._duration;

            return duration;
        }
    }
