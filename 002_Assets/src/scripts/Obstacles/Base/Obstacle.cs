/*
 * Base class for pooled obstacles that keeps a static registry of live instances: Awake adds each
 * one, and Hide removes it, raises OnObstacleHidden and returns the object to the pool. Static
 * queries run on that registry or on physics. The targeting searches sort candidates ahead of a
 * source by distance, keep those inside an angle limit and confirm a clear path with a straight
 * linecast or with linecasts along an arc. Layer masks and ids are looked up by layer name and
 * cached, and subclasses extend Initialize, Reset, state saving and the targeting collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using ZensaLor;
using UnityEngine;

public abstract class Obstacle : PoolableObject {
    /// <summary>
    /// Raised at the start of Hide, while the obstacle is still registered.
    /// </summary>
    public static Action<Obstacle> OnObstacleHidden;

    public ObstacleType _obstacleType;

    /// <summary>
    /// Each cached layer value here uses int.MinValue as "not yet looked up", so the name lookup
    /// runs on first read.
    /// </summary>
    private static int LAYER_MASK = int.MinValue;
    public static int LayerMask {
        get {
            if (LAYER_MASK == int.MinValue) {
                LAYER_MASK = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer(ObjectTag.Obstacle.ToString())).value;
            }
            return LAYER_MASK;
        }
    }

    /// <summary>
    /// Combines the Obstacle, ObstacleEnemy and ObstaclePickup layers; used for sphere overlaps and
    /// targeting casts.
    /// </summary>
    private static int LAYER_MASK_TARGETABLE = int.MinValue;
    public static int LayerMaskTargetable {
        get {
            if (LAYER_MASK_TARGETABLE == int.MinValue) {
                LAYER_MASK_TARGETABLE = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer(ObjectTag.Obstacle.ToString()), UnityEngine.LayerMask.NameToLayer(ObjectTag.ObstacleEnemy.ToString()), UnityEngine.LayerMask.NameToLayer(ObjectTag.ObstaclePickup.ToString())).value;
            }
            return LAYER_MASK_TARGETABLE;
        }
    }

    private static int LAYER_MASK_NON_INTERACTIVE = int.MinValue;
    public static int LayerMaskNonInteractive {
        get {
            if (LAYER_MASK_NON_INTERACTIVE == int.MinValue) {
                LAYER_MASK_NON_INTERACTIVE = LayerMaskUtil.NewWithLayers(UnityEngine.LayerMask.NameToLayer(ObjectTag.ObstacleNonInteractive.ToString())).value;
            }
            return LAYER_MASK_NON_INTERACTIVE;
        }
    }

    /// <summary>
    /// Looks up the ObstaclePickup layer id.
    /// </summary>
    private static int LAYER_ID = int.MinValue;
    public static int LayerId {
        get {
            if (LAYER_ID == int.MinValue) {
                LAYER_ID = UnityEngine.LayerMask.NameToLayer(ObjectTag.ObstaclePickup.ToString());
            }
            return LAYER_ID;
        }
    }

    private static int LAYER_ID_NON_INTERACTIVE = int.MinValue;
    public static int LayerIdNonInteractive {
        get {
            if (LAYER_ID_NON_INTERACTIVE == int.MinValue) {
                LAYER_ID_NON_INTERACTIVE = UnityEngine.LayerMask.NameToLayer(ObjectTag.ObstacleNonInteractive.ToString());
            }
            return LAYER_ID_NON_INTERACTIVE;
        }
    }
    
    /// <summary>
    /// Registry of live obstacles: filled in Awake, emptied one at a time in Hide.
    /// </summary>
    private static List<Obstacle> _activeObstacles = new List<Obstacle>();

    /// <summary>
    /// Climbs parents while each object carries an obstacle tag and lacks an Obstacle component,
    /// returning the first one found; reaching an object with another tag, or the root, ends the
    /// climb with null.
    /// </summary>
    public static Obstacle GetObstacleComponentRecursive(GameObject target) {
        if (IsObstacle(ObjectTagHelper.GetObjectTag(target))) {
            var targetObstacle = target.GetComponent<Obstacle>();
            if (targetObstacle == null && target.transform.parent != null) {
               targetObstacle = GetObstacleComponentRecursive(target.transform.parent.gameObject); 
            }
            return targetObstacle;
        }
        return null;
    }

    private static bool IsObstacle(ObjectTag objectTag) {
        return objectTag == ObjectTag.Obstacle || objectTag == ObjectTag.ObstacleEnemy || objectTag == ObjectTag.ObstaclePickup || objectTag == ObjectTag.ObstacleSlide || objectTag == ObjectTag.ObstacleTightRope || objectTag == ObjectTag.ObstacleWallRun;
    } 

    /// <summary>
    /// Default types used by the short TryGetAngleToNearestObstacle overload.
    /// </summary>
    private static System.Type[] TARGETABLE_OBSTACLE_TYPES = {typeof(ObstacleFixedDoor), typeof(ObstaclePickup), typeof(ObstacleEnemy), typeof(ObstacleFixedTargetable)};

    private bool _isInitialized;

    /// <summary>
    /// Iterates over a copy because Hide removes from _activeObstacles, and changing a List during
    /// foreach throws.
    /// </summary>
    public static void HideAll() {
        foreach (var obstacle in _activeObstacles.ToArray()) {
            obstacle.Hide();
        }
    }

    /// <summary>
    /// Each obstacle is added at most once, on the first type it is assignable to, so a base type
    /// also matches its subclasses.
    /// </summary>
    public static List<Obstacle> FindActiveSceneObstaclesOfType(params System.Type[] obstacleTypes) {
        var foundObstacles = new List<Obstacle>();
        
        foreach (Obstacle obstacle in _activeObstacles) {
            foreach (var obstacleType in obstacleTypes) {
                if (obstacleType.IsAssignableFrom(obstacle.GetType())) {
                    foundObstacles.Add(obstacle);
                    break;
                }
            }
        }
        return foundObstacles;
    }

    /// <summary>
    /// Maps each overlapping collider to the Obstacle on it or its parents; an obstacle with
    /// several colliders is listed once.
    /// </summary>
    public static List<Obstacle> GetObstaclesInSphere(Vector3 position, float radius, params System.Type[] obstacleTypes) {
        var colliders = Physics.OverlapSphere(position, radius, LayerMaskTargetable);
        var obstacles = new List<Obstacle>();

        foreach (var collider in colliders) {
            var obstacle = collider.transform.GetComponentInParents<Obstacle>();
            if (obstacle == null) {
                continue;
            }
            foreach (Type obstacleType in obstacleTypes) {
                if (obstacleType.IsAssignableFrom(obstacle.GetType()) && !obstacles.Contains(obstacle)) {
                    obstacles.Add(obstacle);
                    break;
                }
            }
        }
        return obstacles;
    }

    /// <summary>
    /// Short form with no exclusions, the raw angle compared with maxAngle, the line-of-sight check
    /// on and the default targetable types.
    /// </summary>
    public static bool TryGetAngleToNearestObstacle(IAttackHitSender source, bool mustBeInPlayerViewport, float maxAngle, float minDistance, float maxDistance, out float angle) {
        Obstacle target;
        return TryGetAngleToNearestObstacle(source, null, mustBeInPlayerViewport, maxAngle, false, minDistance, maxDistance, true, out angle, out target, TARGETABLE_OBSTACLE_TYPES);
    }

    /// <summary>
    /// Walks candidates nearest first and returns the first that is not the source, not excluded,
    /// inside the angle limit and, when raycastCheck is set, passes CanLinecastTarget; if none
    /// qualifies, angle is 0 and target null.
    /// </summary>
    public static bool TryGetAngleToNearestObstacle(IAttackHitSender source, IEnumerable<Obstacle> excludedObstacles, bool mustBeInPlayerViewport, float maxAngle, bool useSourceLookAngle, float minDistance, float maxDistance, bool raycastCheck, out float angle, out Obstacle target, params Type[] obstacleTypes) {
        var sourceWorldPosition = source.GetWorldCenterPosition();

        var obstacles = GetObstaclesWithDistance(sourceWorldPosition, mustBeInPlayerViewport, minDistance, maxDistance, obstacleTypes);

        foreach (var nearby in obstacles.Values) {
            if (nearby.gameObject == source.gameObject) {
                continue;
            }
            if (excludedObstacles != null && excludedObstacles.Contains(nearby)) {
                continue;
            }

            var targetWorldCenterPosition = nearby.transform.position;
            var targetCollider = nearby.GetTargetingCollider();

            // Aims at the targeting collider's centre when one can be found, else at the
            // transform.
            if (targetCollider != null && !targetCollider.TryGetWorldCenterPosition(out targetWorldCenterPosition)) {
                targetWorldCenterPosition = nearby.transform.position;
            }

            // The angle is taken from the positions projected on the ground plane, z first and x
            // second, and converted to degrees.
            var calculatedAngle = EvlanixMath.GetAngle(new Vector2(sourceWorldPosition.z, sourceWorldPosition.x), new Vector2(targetWorldCenterPosition.z, targetWorldCenterPosition.x)) * Mathf.Rad2Deg;
            
            // With the look angle, the gap to the source's yaw is folded into 0 to 180: yaw 350
            // and angle 10 give 340, folded to 20.
            if (useSourceLookAngle) {
                var angleDifference = Mathf.Abs(source.gameObject.transform.eulerAngles.y - calculatedAngle);

                if (angleDifference > 180) {
                    angleDifference = 360 - angleDifference;
                }
                
                if (angleDifference > maxAngle) {
                    continue;
                }
            } else if (Mathf.Abs(calculatedAngle) > maxAngle) {
                continue;
            }

            if (!raycastCheck || CanLinecastTarget(sourceWorldPosition, targetWorldCenterPosition, LayerMaskTargetable, targetCollider, obstacleTypes)) {
                angle = calculatedAngle;
                target = nearby;
                return true;
            }
        }

        angle = 0f;
        target = null;
        return false;
    }

    /// <summary>
    /// Same filtering as TryGetAngleToNearestObstacle; a candidate is taken on a clear straight
    /// linecast when raycastCheckFirst is set, and otherwise on a clear cast along the arc that
    /// arcCalculator builds from source to target.
    /// </summary>
    public static bool TryGetAngleToNearestObstacleWithArcCast(IAttackHitSender source, IEnumerable<Obstacle> excludedObstacles, bool mustBeInPlayerViewport, float maxAngle, bool useSourceLookAngle, float minDistance, float maxDistance, bool raycastCheckFirst, Func<Vector3, Vector3, GoSpline> arcCalculator, out float angle, out Obstacle target, params Type[] obstacleTypes) {
        var sourceWorldPosition = source.GetWorldCenterPosition();
        var obstacles = GetObstaclesWithDistance(sourceWorldPosition, mustBeInPlayerViewport, minDistance, maxDistance, obstacleTypes);

        foreach (var nearby in obstacles.Values) {
            if (nearby.gameObject == source.gameObject) {
                continue;
            }
            if (excludedObstacles != null && excludedObstacles.Contains(nearby)) {
                continue;
            }

            var targetWorldCenterPosition = nearby.transform.position;
            var targetCollider = nearby.GetTargetingCollider();
            if (targetCollider != null && !targetCollider.TryGetWorldCenterPosition(out targetWorldCenterPosition)) {
                targetWorldCenterPosition = nearby.transform.position;
            }

            var calculatedAngle = EvlanixMath.GetAngle(new Vector2(sourceWorldPosition.z, sourceWorldPosition.x), new Vector2(targetWorldCenterPosition.z, targetWorldCenterPosition.x)) * Mathf.Rad2Deg;
            
            if (useSourceLookAngle) {
                var angleDifference = Mathf.Abs(source.gameObject.transform.eulerAngles.y - calculatedAngle);

                if (angleDifference > 180) {
                    angleDifference = 360 - angleDifference;
                }
                
                if (angleDifference > maxAngle) {
                    continue;
                }
            } else if (Mathf.Abs(calculatedAngle) > maxAngle) {
                continue;
            }

            if (raycastCheckFirst && CanLinecastTarget(sourceWorldPosition, targetWorldCenterPosition, LayerMaskTargetable, targetCollider, obstacleTypes)) {
                angle = calculatedAngle;
                target = nearby;
                return true;
            } else if (CanArcCastTarget(arcCalculator(sourceWorldPosition, targetWorldCenterPosition), LayerMaskTargetable, targetCollider, obstacleTypes)) {
                angle = calculatedAngle;
                target = nearby;
                return true;
            }
        }

        angle = 0f;
        target = null;
        return false;
    }

    /// <summary>
    /// Linecasts consecutive segments 0.2 apart in the arc's path parameter and stops at the first
    /// hit. It succeeds only if that hit is the target collider on a wanted obstacle type, so an
    /// arc that hits nothing fails. Segments are drawn for 5 seconds, green when clear or on
    /// target.
    /// </summary>
    private static bool CanArcCastTarget(GoSpline arc, LayerMask layerMask, Collider target, Type[] obstacleTypes) {
        const float CAST_SPACING = 0.2f;
        var raycastHit = new RaycastHit();
        var hit = false;
        var onTarget = false;

        for (var t = 0f; !hit && t < 1f; t = Mathf.Clamp01(t + CAST_SPACING)) {
            var from = arc.getPointOnPath(t);
            var to = arc.getPointOnPath(Mathf.Clamp01(t + CAST_SPACING));

            hit = Physics.Linecast(from, to, out raycastHit, layerMask);
            onTarget = hit && (raycastHit.collider == target && IsTargetableObstacleType(raycastHit.collider.gameObject, obstacleTypes));

            Debug.DrawRay(from, to - from, !hit || onTarget ? Color.green : Color.red, 5f);
        }
        return onTarget;
    }

    /// <summary>
    /// Succeeds when the first hit between the points is the target collider or any obstacle of a
    /// wanted type; hitting nothing counts as failure.
    /// </summary>
    private static bool CanLinecastTarget(Vector3 start, Vector3 end, LayerMask layerMask, Collider target, Type[] obstacleTypes) {
        var raycastHit = new RaycastHit();
        var hit = Physics.Linecast(start, end, out raycastHit, layerMask);
        
        if (!hit || (raycastHit.collider != target && !IsTargetableObstacleType(raycastHit.collider.gameObject, obstacleTypes))) {
            Debug.DrawRay(start, end - start, Color.red, 5f);
            return false;
        }

        Debug.DrawRay(start, end - start, Color.green, 5f);
        return true;
    }

    /// <summary>
    /// Resolves the hit object through GetObstacleComponentRecursive, so only obstacle-tagged
    /// objects can match.
    /// </summary>
    private static bool IsTargetableObstacleType(GameObject target, Type[] targetableObstacleTypes) {
        var obstacle = GetObstacleComponentRecursive(target);
        if (obstacle != null) {
            foreach (var type in targetableObstacleTypes) {
                if (type.IsAssignableFrom(obstacle.GetType())) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps obstacles of the given types that lie ahead of source in z, within minDistance to
    /// maxDistance inclusive and, if asked, on screen. They are keyed by distance, so iteration
    /// runs nearest first, and a second obstacle at exactly the same distance is dropped.
    /// </summary>
    private static SortedDictionary<float, Obstacle> GetObstaclesWithDistance(Vector3 source, bool mustBeInPlayerViewport, float minDistance, float maxDistance, params Type[] obstacleTypes) {
        var nearbyObstacles = FindActiveSceneObstaclesOfType(obstacleTypes);
        var obstaclesInDistanceRange = new SortedDictionary<float, Obstacle>();
        foreach (var nearby in nearbyObstacles) {
            if (mustBeInPlayerViewport && !nearby.IsInPlayerViewport) {
                continue;
            }
            var squaredAngle = Vector3.Distance(source, nearby.transform.position);
            if (source.z < nearby.transform.position.z && squaredAngle >= minDistance && squaredAngle <= maxDistance && !obstaclesInDistanceRange.ContainsKey(squaredAngle)) {
                obstaclesInDistanceRange.Add(squaredAngle, nearby);
            }
        }
        return obstaclesInDistanceRange;
    }
    
    /// <summary>
    /// Each Awake registers the obstacle, sets both ids to -1 and calls Reset; Initialize runs only
    /// while this instance's _isInitialized is false.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        ObstacleInstanceId = -1;
        ParentLevelTileSequenceId = -1;

        _activeObstacles.Add(this);
        
        if (!_isInitialized) {
            Initialize();
            _isInitialized = true;
        }
        Reset();
    }

    protected virtual void Initialize() {
    }

    public virtual void SetState(Hashtable state) {
    }

    public virtual Hashtable GetState() {
        return null;
    }

    /// <summary>
    /// Clears IsDead on every Awake; an override that skips the base call keeps the old value.
    /// </summary>
    protected virtual void Reset() {
        IsDead = false;
    }

    /// <summary>
    /// Listeners run while the obstacle is still registered; it then leaves the registry and its
    /// tile before the pool takes the object.
    /// </summary>
    public virtual void Hide() {
        OnObstacleHidden.TryCall(this);
        _activeObstacles.Remove(this);

        if (ParentLevelTile != null) {
            ParentLevelTile.RemoveChildObstacleReference(this);
        }
        ObjectPoolController.Destroy(gameObject);
    }

    public virtual void SetInstanceIdentifiers(int obstacleInstanceId, int parentLevelTileInstanceId) {
        ObstacleInstanceId = obstacleInstanceId;
        ParentLevelTileSequenceId = parentLevelTileInstanceId;
    }

    public int ObstacleInstanceId { get; private set; }
    public int ParentLevelTileSequenceId { get; private set; }
    public LevelTile ParentLevelTile { get; set; }
    public bool IsDead { get; set; }

    /// <summary>
    /// Defaults to the Collider on this object; used for the aim point and to match linecast hits.
    /// </summary>
    protected virtual Collider GetTargetingCollider() {
        return GetComponent<Collider>();
    }

    /// <summary>
    /// Tests only the viewport x and y of the transform position against 0 to 1; the viewport z is
    /// not used.
    /// </summary>
    public virtual bool IsInPlayerViewport {
        get {
            var viewportPosition = Camera.main.WorldToViewportPoint(transform.position);
            return EvlanixMath.IsWithinRange(viewportPosition.x, new Vector2(0f, 1f)) && EvlanixMath.IsWithinRange(viewportPosition.y, new Vector2(0f, 1f));
        }
    }
}
