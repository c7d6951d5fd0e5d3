/*
 * Moves a platform back and forth without end using a ping-pong GoTween, and adds a vertical sine
 * bob each time the tween writes LocalPosition. Awake schedules StartTween after a random 0 to 2
 * second delay and spawns a splash particle. Hide stops the tween and destroys the particle, and
 * the _isDestroyed flag set in OnDestroy makes StartTween and the LocalPosition setter do nothing.
 */
using UnityEngine;
using ZensaLor;

public class ObstacleFixedMovingPlatform : ObstacleFixed {

  public float _bobAmplitude = 2f;
  public float _bobFrequency = 2f;

  public Vector3 _movement;
  public float _duration;
  public GoEaseType _easeType;
  public GoLoopType _loopType;

  public Transform _particleParent;

  private GoTween _tween;

  private float _startTweenTime;

  private bool _isDestroyed;

  private ParticleEffect _raftSplashParticle;

  protected override void Awake() {
    base.Awake();

    if (Application.isPlaying) {
      ActionUtils.CallDelayed(this, Random.Range(0f, 2f), StartTween);

      if (SingletonMonoBehaviour<LevelGenerator>.instance != null) {
        // Lava areas get the lava splash effect; every other area gets the water one.
        string raftSplashParticle = SingletonMonoBehaviour<LevelGenerator>.instance.CurrentLevelTileArea == LevelTileArea.Lava ?
            "RaftSplashLava" : "RaftSplashWater";
        _raftSplashParticle = ParticleEffectManager.Play(raftSplashParticle, _particleParent.transform.position, _particleParent);
        _raftSplashParticle.transform.rotation = transform.rotation;
      }
    }
  }

  private void StartTween() {
    if (!Application.isPlaying || _isDestroyed) {
      return;
    }

    StopTween();

    // The duration jitters by up to 0.1 s either way, e.g. _duration 3 gives 2.9 to 3.1 s per leg;
    // the same offset also shifts the bob phase below.
    float randomDurationRange = 0.1f;
    float randomDurationOffset = Random.Range(-randomDurationRange, randomDurationRange);
    float randomDuration = _duration + randomDurationOffset;

    _startTweenTime = Time.time - randomDurationOffset;

    GoTweenConfig tweenConfig = new GoTweenConfig();
    tweenConfig.vector3Prop("LocalPosition", transform.TransformPoint(_movement)).
        setEaseType(_easeType).
        setIterations(-1, GoLoopType.PingPong);

    // Only one tween exists at a time, because StopTween above destroys any previous one first.
    _tween = new GoTween(this, randomDuration, tweenConfig, null);
    Go.addTween(_tween);
  }

  public new Vector3 LocalPosition {
    get {
      return transform.localPosition;
    }
    set {
      if (!Application.isPlaying || _isDestroyed) {
        return;
      }

      // With _bobAmplitude 2 the sine is divided by 2, so the bob spans 0.5 units up and down;
      // _bobFrequency 2 gives one cycle about every 3.14 s.
      Vector3 bobDelta = Vector3.up * (Mathf.Sin((_startTweenTime - Time.time) * _bobFrequency) / _bobAmplitude);
      transform.localPosition = value + bobDelta;
    }
  }

  private void StopTween() {
    if (_tween != null) {
      _tween.destroy();
    }

    _tween = null;
  }

  public override void Hide() {
    StopTween();

    if (_raftSplashParticle != null) {
      _raftSplashParticle.Destroy();
    }

    _raftSplashParticle = null;

    base.Hide();

    _isDestroyed = false;
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    _isDestroyed = true;
  }

}
