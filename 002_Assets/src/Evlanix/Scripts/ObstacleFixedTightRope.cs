/*
 * Lets a character walk along a rope defined by _splineTransforms. TryStartWalk builds a GoSpline
 * from the transforms' world positions and sets a progress value between 0 and 1. GetMoveDelta
 * advances that progress each frame and returns a step toward the matching spline point, and
 * reaching 1 ends the walk. A walk counts as active while _spline is non-null, and Hide clears
 * both the spline and all progress state.
 */
using UnityEngine;

public class ObstacleFixedTightRope : ObstacleFixed {

  private const float MIN_SPLINE_WALK_COMPLETE_DISTANCE = 0.7f;
  private const float MAX_SPLINE_ENGAGEMENT_POSITION = 0.9f;

  public Transform[] _splineTransforms;

  public bool _isLeftTightRope = true;

  private GoSpline _spline;

  private float _splineLength = float.MinValue;
  private float _splinePosition = float.MinValue;

  private float _splineWalkStartPosition = float.MinValue;
  private bool _hasTriggededSplineWalkCompleteStatistic;

  private Vector3 _closestSplinePoint = Vector3.zero;
  private bool _hasCaughtUpToSplinePoint;

  public bool TryStartWalk(Vector3 currentPosition) {
    // Refuses to engage once progress is 0.9 or more; after Reset the float.MinValue sentinel
    // always passes this check.
    if (_splinePosition >= MAX_SPLINE_ENGAGEMENT_POSITION) {
      return false;
    }

    bool wasWalkingBefore = IsWalking;

    Vector3[] splineNodePositions = GetSplineWorldPoints(_splineTransforms);
    _spline = new GoSpline(splineNodePositions);
    _spline.buildPath();

    _hasCaughtUpToSplinePoint = false;

    Vector2 splineStart = _spline.nodes[0].ToVector2(true);
    Vector2 splineEnd = _spline.nodes[_spline.nodes.Count - 1].ToVector2(true);
    // Progress is measured on the straight 2D line between the first and last node, not along the
    // curve: a walker 4 units from the start of a 10-unit rope gets 0.4.
    Vector2 closestPointOnSpline = EvlanixMath.GetClosestPointOnLine(splineStart, splineEnd, currentPosition.ToVector2(true));

    _splineLength = Vector2.Distance(splineStart, splineEnd);
    _splinePosition = Mathf.Clamp01(Vector2.Distance(splineStart, closestPointOnSpline) / _splineLength);

    // Only a fresh walk records its start; re-engaging while already walking keeps the original
    // start for the statistic.
    _splineWalkStartPosition = wasWalkingBefore ? _splineWalkStartPosition : _splinePosition;

    // Pushes the target 0.05 ahead, so 0.4 becomes 0.45 and the first step heads forward.
    _splinePosition = Mathf.Clamp01(_splinePosition + 0.05f);

    if (_splinePosition >= MAX_SPLINE_ENGAGEMENT_POSITION) {
      return false;
    }

    _closestSplinePoint = _spline.getPointOnPath(_splinePosition);
    return true;
  }

  public Vector3 GetMoveDelta(Vector3 currentPosition, float speed) {
    if (_splinePosition == 1f) {
      Log.Warning(this, "Spline has reached end point");
      return currentPosition;
    }

    // Progress advances at half speed while _hasCaughtUpToSplinePoint is false; e.g. speed 4 on a
    // 10-unit rope adds 0.2 per second.
    float currentSpeed = _hasCaughtUpToSplinePoint ? speed : speed / 2f;
    float currentPositionSpeed = currentSpeed / _splineLength;
    _splinePosition = Mathf.Clamp01(_splinePosition + currentPositionSpeed * Time.deltaTime);

    _closestSplinePoint = _spline.getPointOnPath(_splinePosition);

    float edgeFallOffRatio = 0.1f;
    float edgeFallOffStart = 1f - edgeFallOffRatio;
    // In the last 10% of the rope the target's z grows: at 0.95 the strength is 0.5, adding 1
    // unit, and at 1 it adds 2.
    float edgeFallOffStrength = _splinePosition >= edgeFallOffStart ? (_splinePosition - edgeFallOffStart) / edgeFallOffRatio : 0f;
    float fallDownDistance = 2f * edgeFallOffStrength;
    _closestSplinePoint.z += fallDownDistance;

    // The actual step is capped at the full speed times deltaTime, whatever the target distance.
    Vector3 movedPosition = Vector3.MoveTowards(currentPosition, _closestSplinePoint, speed * Time.deltaTime);

    TryAwardSplineWalkCompleteStatistic(_splineWalkStartPosition, _splinePosition, MIN_SPLINE_WALK_COMPLETE_DISTANCE);

    Vector3 moveDelta = movedPosition - currentPosition;

    if (_splinePosition == 1f) {
      StopWalk();
    }

    return moveDelta;
  }

  private void TryAwardSplineWalkCompleteStatistic(float startPosition, float currentPosition, float minDistance) {
    if (_hasTriggededSplineWalkCompleteStatistic) {
      return;
    }

    float walkedDistance = currentPosition - startPosition;
    // Awarded at most once until Reset, as soon as progress is 0.4 past the recorded start.
    if (walkedDistance >= 0.4f) {
      _hasTriggededSplineWalkCompleteStatistic = true;
      Log.Debug(this, "Awarding spline walk complete statistic");
      SingletonMonoBehaviour<StatisticsManager>.instance.UpdateStatistic(StatisticType.TightRopeWalkComplete, 1);
    }
  }

  public void StopWalk() {
    _spline = null;
  }

  public bool IsLeftTightRope {
    get {
      return _isLeftTightRope;
    }
  }

  public bool IsRightTightRope {
    get {
      return !_isLeftTightRope;
    }
  }

  public float SplinePosition {
    get {
      return _splinePosition;
    }
  }

  public bool IsWalking {
    get {
      return _spline != null;
    }
  }

  public float LowestPoint {
    get {
      // LowestPoint sits 1.5 units below the rope's transform.
      return transform.position.y - 1.5f;
    }
  }

  public float HighestPoint {
    get {
      return transform.position.y;
    }
  }

  private Vector3[] GetSplineWorldPoints(Transform[] splineTransforms) {
    Vector3[] points = new Vector3[splineTransforms.Length];
    for (int i = 0; i < splineTransforms.Length; ++i) {
      points[i] = splineTransforms[i].position;
    }

    return points;
  }

  protected override void Reset() {
    base.Reset();

    _splineLength = float.MinValue;
    _splinePosition = float.MinValue;
    _splineWalkStartPosition = float.MinValue;
    _hasTriggededSplineWalkCompleteStatistic = false;
    _closestSplinePoint = Vector3.zero;
    _hasCaughtUpToSplinePoint = false;
  }

  public override void Hide() {
    base.Hide();

    StopWalk();
    Reset();
  }

}
