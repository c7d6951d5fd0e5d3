/*
 * Extension methods that find the Go tweens whose id is the host's GetHashCode, the id the
 * configuration collections assign, and then report, destroy or finish them. A null host yields
 * false or does nothing.
 */
using System;
using System.Linq;
using UnityEngine;

public static class IGoAnimationHostExtensions
{
    // Indicates if there are any active animations for this animator.
    public static bool HasActiveAnimations(this IGoAnimationHost host)
    {
        if (host == null) 
            return false;
        var tweens = Go.tweensWithId(host.GetHashCode());
        return tweens != null && tweens.Where(i => i.state == GoTweenState.Running).Count() > 0;
    }

    // Stops all animations.
    public static void StopAllAnimations(this IGoAnimationHost host)
    {
        if (host == null) 
            return;
        var tweens = Go.tweensWithId(host.GetHashCode());
        if (tweens != null)
            tweens.ForEach(i => i.destroy());
    }

    // Finishes all animations, breaking out from any looping animations
    public static void FinishAllAnimationsImmediate(this IGoAnimationHost host)
    {
        if (host == null) 
            return;
        var tweens = Go.tweensWithId(host.GetHashCode());

        if (tweens == null) return;

        // Because && binds tighter than ||, this destroys running looping tweens and every tween
        // not running. The next line jumps the remaining finite running tweens to their end.
        tweens.Where(i => i.state == GoTweenState.Running && i.iterations < 0 || !(i.state == GoTweenState.Running)).ForEach(i => i.destroy());
        tweens.Where(i => i.state == GoTweenState.Running && i.iterations >= 0).ForEach(i => i.goTo(i.duration));
    }
}
