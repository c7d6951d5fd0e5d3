// Stand-in for GoKit's GoTweenConfig, GoTweenCollectionConfig and tween properties (by name through reflection, or known ones).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
    internal int id;
    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal GoEaseType easeType = Go.defaultEaseType;
    internal GoUpdateType updateType = Go.defaultUpdateType;
    internal Action<AbstractGoTween> onStartHandler;
    internal Action<AbstractGoTween> onCompleteHandler;

    GoTweenConfig add(GoTweenProperty property)
    {
        properties.Add(property);
        return this;
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<float>(propertyName, false, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<int>(propertyName, false, endValue, isRelative, (a, b) => a + b, (a, b, t) => (int)Math.Round(a + (b - a) * t)));
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<Color>(propertyName, false, endValue, isRelative, GoTweenUtils.add, GoTweenUtils.lerp));
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<Vector2>(propertyName, false, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<Vector3>(propertyName, false, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    public GoTweenConfig vector4Prop(string propertyName, Vector4 endValue, bool isRelative = false)
    {
        return add(new GoMemberProperty<Vector4>(propertyName, false, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    GoTweenConfig transformProp(string propertyName, Vector3 endValue, bool isRelative)
    {
        return add(new GoMemberProperty<Vector3>(propertyName, true, endValue, isRelative, (a, b) => a + b, (a, b, t) => a + (b - a) * t));
    }

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return transformProp("position", endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return transformProp("localPosition", endValue, isRelative); }
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return transformProp("localScale", endValue, isRelative); }
    public GoTweenConfig eulerAngles(Vector3 endValue, bool isRelative = false) { return transformProp("eulerAngles", endValue, isRelative); }
    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return transformProp("localEulerAngles", endValue, isRelative); }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false, GoLookAtType lookAtType = GoLookAtType.None, Transform lookTarget = null)
    {
        return add(new GoPathProperty(path, isRelative, lookAtType, lookTarget));
    }

    public GoTweenConfig materialColor(Color endValue, string propertyName = "_Color", bool isRelative = false)
    {
        return add(new GoMaterialColorProperty(propertyName, endValue, isRelative));
    }

    internal GoTweenConfig shake(Vector3 magnitude, int frameMod, bool useLocalProperties)
    {
        return add(new GoShakeProperty(magnitude, frameMod, useLocalProperties));
    }

    public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }
    public GoTweenConfig setUpdateType(GoUpdateType updateType) { this.updateType = updateType; return this; }
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType) { this.iterations = iterations; this.loopType = loopType; return this; }
    public GoTweenConfig setId(int id) { this.id = id; return this; }
    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
    public GoTweenConfig onStart(Action<AbstractGoTween> handler) { onStartHandler = handler; return this; }
    public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

public class GoTweenCollectionConfig
{
    internal int id;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal GoUpdateType updateType = Go.defaultUpdateType;
    internal Action<AbstractGoTween> onStartHandler;
    internal Action<AbstractGoTween> onCompleteHandler;

    public GoTweenCollectionConfig setUpdateType(GoUpdateType updateType) { this.updateType = updateType; return this; }
    public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType) { this.iterations = iterations; this.loopType = loopType; return this; }
    public GoTweenCollectionConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

internal abstract class GoTweenProperty
{
    internal abstract bool init(object target);
    internal abstract void apply(float t);

    /// <summary>
    /// Properties accept a Transform, any Component or a GameObject and use its Transform. GoKit's
    /// transform properties accept only a Transform target.
    /// </summary>
    protected static Transform transformOf(object target)
    {
        var transform = target as Transform;
        if (transform != null) return transform;
        var component = target as Component;
        if (component != null) return component.transform;
        var gameObject = target as GameObject;
        return gameObject != null ? gameObject.transform : null;
    }
}

internal sealed class GoMemberProperty<T> : GoTweenProperty
{
    readonly string _name;
    readonly bool _onTransform;
    readonly T _value;
    readonly bool _isRelative;
    readonly Func<T, T, T> _add;
    readonly Func<T, T, float, T> _lerp;
    object _owner;
    PropertyInfo _property;
    FieldInfo _field;
    T _start, _end;

    public GoMemberProperty(string name, bool onTransform, T value, bool isRelative, Func<T, T, T> add, Func<T, T, float, T> lerp)
    {
        _name = name; _onTransform = onTransform; _value = value; _isRelative = isRelative; _add = add; _lerp = lerp;
    }

    internal override bool init(object target)
    {
        _owner = _onTransform ? transformOf(target) : target;
        if (_owner == null || !GoTweenUtils.findMember(_owner.GetType(), _name, out _property, out _field)
            || (_property != null ? _property.PropertyType : _field.FieldType) != typeof(T))
        {
            Debug.LogError("GoKit: no " + typeof(T).Name + " property or field '" + _name + "' on " + (target == null ? "null" : target.GetType().Name));
            return false;
        }
        _start = (T)(_property != null ? _property.GetValue(_owner, null) : _field.GetValue(_owner));
        _end = _isRelative ? _add(_start, _value) : _value;
        return true;
    }

    internal override void apply(float t)
    {
        object value = _lerp(_start, _end, t);
        if (_property != null) _property.SetValue(_owner, value, null);
        else _field.SetValue(_owner, value);
    }
}

internal sealed class GoMaterialColorProperty : GoTweenProperty
{
    readonly string _name;
    readonly Color _value;
    readonly bool _isRelative;
    Material _material;
    Color _start, _end;

    public GoMaterialColorProperty(string name, Color value, bool isRelative) { _name = name; _value = value; _isRelative = isRelative; }

    internal override bool init(object target)
    {
        _material = target as Material;
        if (_material == null)
        {
            Debug.LogError("GoKit: materialColor needs a Material target");
            return false;
        }
        _start = _material.GetColor(_name);
        _end = _isRelative ? GoTweenUtils.add(_start, _value) : _value;
        return true;
    }

    internal override void apply(float t) { _material.SetColor(_name, GoTweenUtils.lerp(_start, _end, t)); }
}

internal sealed class GoPathProperty : GoTweenProperty
{
    readonly GoSpline _path;
    readonly bool _isRelative;
    readonly GoLookAtType _lookAtType;
    readonly Transform _lookTarget;
    Transform _transform;
    Vector3 _start;

    public GoPathProperty(GoSpline path, bool isRelative, GoLookAtType lookAtType, Transform lookTarget)
    {
        _path = path; _isRelative = isRelative; _lookAtType = lookAtType; _lookTarget = lookTarget;
    }

    internal override bool init(object target)
    {
        _transform = transformOf(target);
        if (_transform == null || _path == null) return false;
        _start = _transform.position;
        return true;
    }

    Vector3 pointAt(float t) { return _isRelative ? _start + _path.getPointOnPath(t) : _path.getPointOnPath(t); }

    internal override void apply(float t)
    {
        var point = pointAt(t);
        _transform.position = point;
        if (_lookAtType == GoLookAtType.NextPathNode)
        {
            var ahead = pointAt(Math.Min(1f, t + 0.01f));
            if (ahead != point) _transform.LookAt(ahead);
        }
        else if (_lookAtType == GoLookAtType.TargetTransform && _lookTarget != null)
        {
            _transform.LookAt(_lookTarget);
        }
    }
}

internal sealed class GoShakeProperty : GoTweenProperty
{
    readonly Vector3 _magnitude;
    readonly int _frameMod;
    readonly bool _local;
    Transform _transform;
    Vector3 _origin;
    int _frame;

    public GoShakeProperty(Vector3 magnitude, int frameMod, bool local) { _magnitude = magnitude; _frameMod = frameMod; _local = local; }

    internal override bool init(object target)
    {
        _transform = transformOf(target);
        if (_transform == null) return false;
        _origin = _local ? _transform.localPosition : _transform.position;
        return true;
    }

    internal override void apply(float t)
    {
        var position = _origin;
        if (t < 1f)
        {
            if (_frameMod > 1 && _frame++ % _frameMod != 0) return;
            var m = _magnitude * (1f - t);
            position += new Vector3(UnityEngine.Random.Range(-m.x, m.x), UnityEngine.Random.Range(-m.y, m.y), UnityEngine.Random.Range(-m.z, m.z));
        }
        if (_local) _transform.localPosition = position;
        else _transform.position = position;
    }
}

public static class GoKitTweenExtensions
{
    /// <summary>
    /// The shakeType argument is ignored, so this always shakes position, whereas GoKit can also
    /// shake scale or rotation.
    /// </summary>
    public static GoTween shake(this Transform self, float duration, Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        return Go.to(self, duration, new GoTweenConfig().shake(shakeMagnitude, frameMod, useLocalProperties));
    }
}
