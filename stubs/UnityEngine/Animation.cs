// Stand-in for the legacy UnityEngine.Animation: clip states whose time follows Time.time; nothing is posed.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        public bool animatePhysics;

        public AnimationState this[string name] { get { return Find(name); } }
        public bool isPlaying { get { foreach (AnimationState s in _states) if (s.IsRunning) return true; return false; } }
        public IEnumerator GetEnumerator() { return new List<AnimationState>(_states).GetEnumerator(); }
        public int GetClipCount() { return _states.Count; }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in _states) if (s.name == name) return s;
            return null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            AnimationState s = Find(newName);
            if (s == null) { s = new AnimationState(); _states.Add(s); }
            s._owner = this; s.name = newName; s.clip = clip; s.wrapMode = clip.wrapMode;
            if (this.clip == null) this.clip = clip;
        }
        /// <summary>
        /// The frame range is ignored and the whole clip is added under the new name, whereas Unity
        /// makes a clip of only those frames.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public AnimationClip GetClip(string name) { AnimationState s = Find(name); return s == null ? null : s.clip; }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null)
            {
                if (clip != null && clip.name == animation) { AddClip(clip, animation); s = Find(animation); }
                else { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            }
            foreach (AnimationState o in _states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.StopState();
            if (!s.IsRunning) s.StartState();
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// fadeLength is ignored, so there is no blend as in Unity: the state starts at once and
        /// the others on its layer stop.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public void Stop() { foreach (AnimationState s in _states) s.StopState(); }
        public void Stop(string name) { AnimationState s = Find(name); if (s != null) s.StopState(); }
        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.IsRunning; }
    }

    public sealed class AnimationState
    {
        internal Animation _owner;
        public string name;
        public AnimationClip clip;
        public float weight;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        bool _enabled;
        float _speed = 1f, _anchorTime, _anchorLocal;

        public bool enabled { get { return _enabled; } set { float t = Raw; _enabled = value; time = t; } }
        public float speed { get { return _speed; } set { float t = Raw; _speed = value; time = t; } }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time
        {
            get { return _enabled && Finished ? 0f : Raw; }
            set { _anchorLocal = value; _anchorTime = Time.time; }
        }
        public float normalizedTime { get { float l = length; return l > 0f ? time / l : 0f; } set { time = value * length; } }

        float Raw { get { return _enabled ? _anchorLocal + (Time.time - _anchorTime) * _speed : _anchorLocal; } }
        bool Finished
        {
            get
            {
                WrapMode w = wrapMode != WrapMode.Default ? wrapMode : (_owner != null ? _owner.wrapMode : WrapMode.Default);
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return false;
                return _speed >= 0f ? Raw >= length : Raw <= 0f;
            }
        }
        internal bool IsRunning { get { return _enabled && (_owner == null || _owner.enabled) && !Finished; } }
        internal void StartState() { _enabled = true; weight = 1f; time = _speed >= 0f ? 0f : length; }
        internal void StopState() { _enabled = false; weight = 0f; time = 0f; }
    }

    public sealed class AnimationClip : Object
    {
        float _length = 1f;
        public float frameRate = 30f;
        public WrapMode wrapMode;
        public float length { get { return _length; } set { _length = value; } }
    }

    // The stand-in's current state is the last state Play()ed; its tag is its name; clips last 1 s.
    public struct AnimatorStateInfo
    {
        readonly string _name;
        readonly float _time;
        public AnimatorStateInfo(string name, float time) { _name = name; _time = time; }
        public bool IsName(string name) { return _name != null && _name == name; }
        public bool IsTag(string tag) { return _name != null && _name == tag; }
        public float normalizedTime { get { return _time; } }
        public float length { get { return 1f; } }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        public float speed = 1f;
        public bool applyRootMotion;
        internal string _playedState;
        internal float _lookAtWeight;
        internal Vector3 _lookAtPosition;


        T Get<T>(string name) { object v; return _params.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetBool(string name, bool value) { _params[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetFloat(string name, float value) { _params[name] = value; }
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once, whereas Unity moves it
        /// gradually toward the target.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { _params[name] = value; }
        public void SetInteger(string name, int value) { _params[name] = value; }
        internal float _playedAt;
        public void Play(string stateName) { _playedState = stateName; _playedAt = Time.time; }
        public void Play(string stateName, int layer) { Play(stateName); }
        /// <summary>
        /// layerIndex is ignored, and normalizedTime is the seconds since the last Play, not a
        /// fraction of a real state's length.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(_playedState, Time.time - _playedAt); }
        public void SetLookAtWeight(float weight) { _lookAtWeight = weight; }
        public void SetLookAtWeight(float weight, float bodyWeight) { _lookAtWeight = weight; }
        /// <summary>
        /// bodyWeight and headWeight are ignored here. Only the overall weight is kept.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) { _lookAtWeight = weight; }
        public void SetLookAtPosition(Vector3 lookAtPosition) { _lookAtPosition = lookAtPosition; }
    }
}
