// Stand-in for GoKit's tweens (AbstractGoTween, GoTween, GoTweenChain, GoTweenFlow): timeline with delay, iterations and loops.
using System;
using System.Collections.Generic;

public abstract class AbstractGoTween
{
    public int id;
    public float timeScale = 1f;
    public bool autoRemoveOnComplete = true;
    public GoTweenState state { get; protected set; }
    public float duration { get; protected set; }
    public float totalDuration { get; protected set; }
    public float totalElapsedTime { get; protected set; }
    public int iterations { get; protected set; }
    public GoLoopType loopType { get; protected set; }
    public GoUpdateType updateType { get; protected set; }

    internal AbstractGoTweenCollection parent;
    protected float delay;
    float _elapsedDelay;
    bool _started;
    Action<AbstractGoTween> _onStart;
    Action<AbstractGoTween> _onComplete;

    protected void setup(float duration, int iterations, GoLoopType loopType, GoUpdateType updateType, float delay, int id,
        Action<AbstractGoTween> onStart, Action<AbstractGoTween> onComplete)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        this.updateType = updateType;
        this.delay = delay;
        this.id = id;
        _onStart = onStart;
        _onComplete = onComplete;
        setDuration(duration);
    }

    protected void setDuration(float value)
    {
        duration = value < 0f ? 0f : value;
        totalDuration = iterations < 0 ? float.PositiveInfinity : duration * iterations;
    }

    internal float span { get { return delay + totalDuration; } }
    internal bool hasStarted { get { return _started; } }

    public void setOnStartHandler(Action<AbstractGoTween> onStart) { _onStart = onStart; }
    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { _onComplete = onComplete; }

    public void play()
    {
        if (state == GoTweenState.Destroyed) return;
        state = GoTweenState.Running;
        if (parent == null && !Go.isRegistered(this)) Go.addTween(this);
    }

    public void pause()
    {
        if (state != GoTweenState.Destroyed) state = GoTweenState.Paused;
    }

    public virtual void destroy()
    {
        state = GoTweenState.Destroyed;
        if (parent == null) Go.removeTween(this);
    }

    public void goTo(float time)
    {
        if (state == GoTweenState.Destroyed) return;
        _elapsedDelay = delay;
        moveTo(time);
    }

    public void goToAndPlay(float time)
    {
        goTo(time);
        play();
    }

    internal virtual bool hasDeadTarget() { return false; }
    internal virtual void killTweensWithTarget(object target) { }

    internal void update(float deltaTime)
    {
        if (state != GoTweenState.Running) return;
        deltaTime *= timeScale;
        if (_elapsedDelay < delay)
        {
            _elapsedDelay += deltaTime;
            if (_elapsedDelay < delay) return;
            deltaTime = _elapsedDelay - delay;
        }
        moveTo(totalElapsedTime + deltaTime);
        if (totalElapsedTime >= totalDuration) finish();
    }

    // Driven by a parent collection; time counts from the item's start and includes this tween's delay.
    internal void setFromParent(float time)
    {
        if (state == GoTweenState.Destroyed) return;
        float position = time >= span ? totalDuration : time - delay; // at the item's end exactly, whatever float rounding
        if (position < 0f)
        {
            if (!_started) return;
            position = 0f;
        }
        bool wasAtEnd = _started && totalElapsedTime >= totalDuration;
        moveTo(position);
        if (totalElapsedTime < totalDuration) state = GoTweenState.Running;
        else if (!wasAtEnd) finish();
    }

    void finish()
    {
        state = GoTweenState.Complete;
        if (_onComplete != null) _onComplete(this);
    }

    void moveTo(float position)
    {
        if (position < 0f) position = 0f;
        if (position > totalDuration) position = totalDuration;
        if (!_started)
        {
            _started = true;
            onInit();
            if (_onStart != null) _onStart(this);
        }
        if (duration > 0f && loopType == GoLoopType.RestartFromBeginning && iterationAt(position) > iterationAt(totalElapsedTime))
        {
            applyLocal(duration);
            onRestart();
        }
        totalElapsedTime = position;
        applyLocal(localTimeAt(position));
    }

    int iterationAt(float position)
    {
        int iteration = (int)(position / duration);
        if (iterations > 0 && iteration >= iterations) iteration = iterations - 1;
        return iteration;
    }

    float localTimeAt(float position)
    {
        if (duration <= 0f) return 0f;
        int iteration = iterationAt(position);
        float local = position - iteration * duration;
        if (local > duration) local = duration;
        if (loopType == GoLoopType.PingPong && (iteration & 1) == 1) local = duration - local;
        return local;
    }

    protected virtual void onInit() { }
    protected virtual void onRestart() { }
    protected abstract void applyLocal(float localTime);
}

public class GoTween : AbstractGoTween
{
    public object target { get; private set; }
    readonly GoEaseType _easeType;
    readonly List<GoTweenProperty> _properties;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        _easeType = config.easeType;
        _properties = new List<GoTweenProperty>(config.properties);
        setup(duration, config.iterations, config.loopType, config.updateType, config.delay, config.id,
            config.onStartHandler, onComplete ?? config.onCompleteHandler);
    }

    internal override bool hasDeadTarget()
    {
        var unityObject = target as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) && unityObject == null;
    }

    internal override void killTweensWithTarget(object target)
    {
        if (ReferenceEquals(this.target, target)) destroy();
    }

    protected override void onInit()
    {
        foreach (var property in _properties.ToArray())
            if (!property.init(target)) _properties.Remove(property);
    }

    protected override void applyLocal(float localTime)
    {
        float t = GoTweenUtils.ease(_easeType, duration > 0f ? localTime / duration : 1f);
        foreach (var property in _properties) property.apply(t);
    }
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    class Item
    {
        public float start;
        public AbstractGoTween tween;
        public float last = -1f;
    }

    readonly List<Item> _items = new List<Item>();
    float _lastLocal;

    protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
    {
        setup(0f, config.iterations, config.loopType, config.updateType, 0f, config.id, config.onStartHandler, config.onCompleteHandler);
        state = GoTweenState.Paused;
        Go.addTween(this);
    }

    protected void addItem(float start, AbstractGoTween tween)
    {
        float end = start;
        if (tween != null)
        {
            Go.removeTween(tween);
            tween.parent = this;
            tween.play();
            var item = new Item { start = start, tween = tween };
            int index = _items.Count;
            while (index > 0 && _items[index - 1].start > start) index--;
            _items.Insert(index, item);
            end += tween.span;
        }
        if (end > duration) setDuration(end);
    }

    public override void destroy()
    {
        base.destroy();
        foreach (var item in _items) item.tween.destroy();
    }

    internal override void killTweensWithTarget(object target)
    {
        foreach (var item in _items) item.tween.killTweensWithTarget(target);
    }

    protected override void onRestart()
    {
        foreach (var item in _items) if (item.last > 0f) item.last = 0f;
        _lastLocal = 0f;
    }

    protected override void applyLocal(float localTime)
    {
        bool backwards = localTime < _lastLocal;
        _lastLocal = localTime;
        for (int i = 0; i < _items.Count; i++)
        {
            var item = _items[backwards ? _items.Count - 1 - i : i];
            var tween = item.tween;
            if (tween.state == GoTweenState.Destroyed) continue;
            if (tween.hasDeadTarget()) { tween.destroy(); continue; }
            if (!tween.hasStarted && localTime < item.start) continue;
            float time = localTime >= item.start + tween.span ? tween.span : Math.Max(localTime - item.start, 0f); // 1.5 - 1.2 < 0.3
            if (time == item.last) continue;
            item.last = time;
            tween.setFromParent(time);
        }
    }
}

public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain() : this(new GoTweenCollectionConfig()) { }
    public GoTweenChain(GoTweenCollectionConfig config) : base(config) { }

    public GoTweenChain append(AbstractGoTween tween)
    {
        addItem(duration, tween);
        return this;
    }

    public GoTweenChain appendDelay(float delay)
    {
        setDuration(duration + delay);
        return this;
    }
}

public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow() : this(new GoTweenCollectionConfig()) { }
    public GoTweenFlow(GoTweenCollectionConfig config) : base(config) { }

    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        addItem(startTime, tween);
        return this;
    }
}
