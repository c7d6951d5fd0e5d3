// Stand-in for GoKit's Go: a self-creating MonoBehaviour that advances the registered tweens every frame.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only these ease types exist in this stub, while GoKit's GoEaseType has many more, such as QuadIn
/// and BounceOut, and its GoShakeType also has Scale and Eulers.
/// </summary>
public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, QuartOut, ExpoIn, ExpoOut, CircIn, CircOut, BackIn, BackOut, ElasticOut, Punch }
public enum GoLoopType { RestartFromBeginning, PingPong }
public enum GoUpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }
public enum GoTweenState { Running, Paused, Complete, Destroyed }
public enum GoShakeType { Position = 1 }
public enum GoLookAtType { None, NextPathNode, TargetTransform }

public class Go : MonoBehaviour
{
    public static GoEaseType defaultEaseType = GoEaseType.Linear;
    public static GoUpdateType defaultUpdateType = GoUpdateType.Update;

    static Go _instance;
    readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    int _lastFrame = -1;

    static Go instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GoKit");
                _instance = go.AddComponent<Go>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (tween == null || tween.parent != null || tween.state == GoTweenState.Destroyed) return;
        var list = instance._tweens;
        if (!list.Contains(tween)) list.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        if (tween == null || _instance == null) return false;
        return _instance._tweens.Remove(tween);
    }

    internal static bool isRegistered(AbstractGoTween tween)
    {
        return _instance != null && _instance._tweens.Contains(tween);
    }

    public static List<AbstractGoTween> tweensWithId(int id)
    {
        var result = new List<AbstractGoTween>();
        if (_instance == null) return result;
        foreach (var tween in _instance._tweens)
            if (tween.id == id && tween.state != GoTweenState.Destroyed) result.Add(tween);
        return result;
    }

    public static void killAllTweensWithTarget(object target)
    {
        if (_instance == null || target == null) return;
        foreach (var tween in _instance._tweens.ToArray())
            tween.killTweensWithTarget(target);
    }

    void Update()
    {
        tick(GoUpdateType.Update, Time.deltaTime);
        // Unscaled tweens advance one unscaled engine frame step per frame passed, whatever Time.timeScale is.
        int frames = _lastFrame < 0 ? 1 : Time.frameCount - _lastFrame;
        _lastFrame = Time.frameCount;
        tick(GoUpdateType.TimeScaleIndependentUpdate, Mathf.Clamp(frames * Time.unscaledDeltaTime, 0f, 1f / 3f));
    }

    void LateUpdate()
    {
        tick(GoUpdateType.LateUpdate, Time.deltaTime);
    }

    void FixedUpdate()
    {
        tick(GoUpdateType.FixedUpdate, Time.fixedDeltaTime);
    }

    void tick(GoUpdateType updateType, float deltaTime)
    {
        if (_tweens.Count == 0) return;
        foreach (var tween in _tweens.ToArray())
        {
            if (tween.updateType != updateType || !_tweens.Contains(tween)) continue;
            if (tween.state == GoTweenState.Destroyed) { _tweens.Remove(tween); continue; }
            if (tween.hasDeadTarget()) { tween.destroy(); continue; }
            tween.update(deltaTime);
            if (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete) _tweens.Remove(tween);
        }
    }
}
