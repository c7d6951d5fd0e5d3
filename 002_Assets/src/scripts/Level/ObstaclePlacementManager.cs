/*
 * Spawns each level tile's obstacles in coroutines, fixed obstacles first and then the rest, and
 * remembers per tile sequence id what it spawned so a repeated sequence can recreate the same
 * obstacles in their last saved state. Two histories are kept: spawn points keyed by obstacle
 * instance id, and fixed-obstacle state keyed by fixed instance id, both updated as obstacles
 * raise the static hidden event. Spawning is throttled across frames and stopped through a shared
 * abort flag when active obstacles are hidden. It also tracks live powerups, swapping them when a
 * mana change makes them invalid, and counts coins and enemies spawned and collected per sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObstaclePlacementManager : MonoBehaviour
{
    /// <summary>
    /// Next id for a newly spawned non-fixed obstacle; it grows until ClearSequenceHistory and
    /// doubles as the key into the per-sequence spawn-point dictionary.
    /// </summary>
    private int _obstacleInstanceId;

    /// <summary>
    /// Next id for fixed obstacles; RepeatSequence resets it to 0 so a replayed tile hands out the
    /// same ids in the same binding order and finds its saved state.
    /// </summary>
    private int _obstacleFixedInstanceId;

    /// <summary>
    /// Checked by every spawn loop after its frame wait; HideActiveObstacles sets it and
    /// InstantiateObstacles clears it.
    /// </summary>
    private bool _abortCoroutines;

    /// <summary>
    /// Sequence id to (obstacle instance id to the spawn point it came from); entries are removed
    /// when the obstacle dies and otherwise carry its last state.
    /// </summary>
    private Dictionary<int, Dictionary<int, FilteredObstacleSpawnPoint>> _obstacleSpawnPointHistory = new Dictionary<int, Dictionary<int, FilteredObstacleSpawnPoint>>();

    /// <summary>
    /// Sequence id to (fixed instance id to the last state captured when that fixed obstacle was
    /// hidden).
    /// </summary>
    private Dictionary<int, Dictionary<int, Hashtable>> _obstacleFixedStateHistory = new Dictionary<int, Dictionary<int, Hashtable>>();

    /// <summary>
    /// Live powerup pickups, re-checked whenever the player's mana percent changes.
    /// </summary>
    private List<Obstacle> _powerupInstances = new List<Obstacle>();

    /// <summary>
    /// The event subscriptions happen in the constructor, which runs when AddComponent creates the
    /// component.
    /// </summary>
    private ObstaclePlacementManager()
    {
        Obstacle.OnObstacleHidden += Obstacle_OnObstacleHidden;
        PlayerController.OnManaPercentChanged += PlayerController_OnManaPercentChanged;
    }

    public static int CoinsSpawnedThisSequence
    {
        get;
        private set;
    }

    public static int CoinsPickedUpThisSequence
    {
        get;
        private set;
    }

    public static int EnemiesSpawnedThisSequence
    {
        get;
        private set;
    }

    public static int EnemiesKilledThisSequence
    {
        get;
        private set;
    }

    /// <summary>
    /// Creates a new GameObject named after this type under the given parent and adds this
    /// component to it.
    /// </summary>
    public static ObstaclePlacementManager CreateInstance(Transform parent)
    {
        return new GameObject(typeof(ObstaclePlacementManager).Name) { transform = { parent = parent } }.AddComponent<ObstaclePlacementManager>();
    }

    public void HideActiveObstacles()
    {
        // Raising the flag first makes any loop paused between frames stop at its next check;
        // StopAllCoroutines then ends those coroutines outright.
        _abortCoroutines = true;
        _powerupInstances.Clear();
        Obstacle.HideAll();
        this.StopAllCoroutines();
    }

    public void InstantiateObstacles(LevelTileFilter levelTileFilter, LevelTileBinding currentLevelTileBinding, LevelTile currentLevelTileInstance)
    {
        // Cleared here so spawning after an earlier HideActiveObstacles is not cut short.
        _abortCoroutines = false;

        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary = null;
        // Replays only when history exists and the filter allows repeating. If history exists but
        // repeating is not allowed, the TryGetValue result is still kept, so the new-sequence path
        // adds its entries to that existing dictionary.
        if (_obstacleSpawnPointHistory.TryGetValue(levelTileFilter.CurrentLevelTileSequenceId, out thisTilesObstacleDictionary) && levelTileFilter.CanRepeatSequence)
        {
            this.StartCoroutine(InstantiateObstaclesForExistingSequence(
                levelTileFilter,
                currentLevelTileBinding, 
                currentLevelTileInstance, 
                levelTileFilter.CurrentLevelTileSequenceId, 
                thisTilesObstacleDictionary));
        }
        else
        {
            Queue<FilteredObstacleSpawnPoint> obstacleSpawnPointsQueue = levelTileFilter.DequeueFilteredObstacleSpawnPointsForLevelTileBinding(currentLevelTileBinding);
            // A dictionary is created only when there is something to spawn; with a null or empty
            // queue it can stay null, because SpawnObstaclesForNewSequence is then skipped.
            if (obstacleSpawnPointsQueue != null && obstacleSpawnPointsQueue.Count > 0 && thisTilesObstacleDictionary == null)
            {
                thisTilesObstacleDictionary = new Dictionary<int, FilteredObstacleSpawnPoint>();
                _obstacleSpawnPointHistory.Add(levelTileFilter.CurrentLevelTileSequenceId, thisTilesObstacleDictionary);
            }

            this.StartCoroutine(InstantiateObstaclesForNewSequence(
                levelTileFilter,
                currentLevelTileBinding, 
                currentLevelTileInstance, 
                levelTileFilter.CurrentLevelTileSequenceId, 
                thisTilesObstacleDictionary, 
                obstacleSpawnPointsQueue));
        }
    }

    private IEnumerator InstantiateObstaclesForExistingSequence(
        LevelTileFilter levelTileFilter,
        LevelTileBinding currentLevelTileBinding, 
        LevelTile currentLevelTileInstance, 
        int currentLevelTileSequenceId, 
        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary)
    {
        // Instantiate fixed obstacles first as FixedObstacle update methods have been constrained to
        // happen before other other obstacle updates, since I removed the layer collision between
        // fixed obstacles and other obstacles.
        yield return this.StartCoroutine(InstantiateFixedObstaclesForLevelTile(levelTileFilter, currentLevelTileBinding, currentLevelTileInstance, currentLevelTileSequenceId, levelTileFilter.CurrentLightmapIndexOffset));

        yield return this.StartCoroutine(SpawnObstaclesForExistingSequence(
            levelTileFilter,
            thisTilesObstacleDictionary,
            currentLevelTileInstance,
            currentLevelTileSequenceId));
    }

    private IEnumerator InstantiateObstaclesForNewSequence(
        LevelTileFilter levelTileFilter,
        LevelTileBinding currentLevelTileBinding,
        LevelTile currentLevelTileInstance, 
        int currentLevelTileSequenceId, 
        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary, 
        Queue<FilteredObstacleSpawnPoint> obstacleSpawnPointsQueue)
    {
        Log.Debug(this, "Instantiating {0} existing obstacles for {1} on level tile sequence id {2}", 
            (obstacleSpawnPointsQueue != null) ? obstacleSpawnPointsQueue.Count.ToString() : "null", 
            currentLevelTileInstance.name, 
            currentLevelTileSequenceId);

        // Instantiate fixed obstacles first as FixedObstacle update methods have been constrained to
        // happen before other other obstacle updates, since I removed the layer collision between
        // fixed obstacles and other obstacles.
        yield return this.StartCoroutine(InstantiateFixedObstaclesForLevelTile(levelTileFilter, currentLevelTileBinding, currentLevelTileInstance, currentLevelTileSequenceId, levelTileFilter.CurrentLightmapIndexOffset));

        // With a null or empty queue only fixed obstacles are placed.
        if (obstacleSpawnPointsQueue != null && obstacleSpawnPointsQueue.Count > 0)
        {
            yield return this.StartCoroutine(SpawnObstaclesForNewSequence(
                thisTilesObstacleDictionary,
                obstacleSpawnPointsQueue,
                currentLevelTileInstance,
                currentLevelTileSequenceId));
        }
    }

    private IEnumerator InstantiateFixedObstaclesForLevelTile(LevelTileFilter levelTileFilter, LevelTileBinding levelTileBinding, LevelTile levelTileInstance, int currentLevelTileSequenceId, int lightmapIndexOffset)
    {
        Dictionary<int, Hashtable> thisTilesObstacleFixedDictionary = null;
        // We only want restore state of fixed obstacles if we repeat the sequence.
        if (levelTileFilter.CanRepeatSequence)
        {
            _obstacleFixedStateHistory.TryGetValue(levelTileFilter.CurrentLevelTileSequenceId, out thisTilesObstacleFixedDictionary);
        }

        bool isFirstLoop = true;
        int maxSpawnsPerFrame = 1;
        int spawnsLeftThisFrame = maxSpawnsPerFrame;
        foreach (ObstacleFixedBinding obstacleFixedBinding in levelTileBinding._obstacleFixedBindings)
        {
            // Same throttle as the spawn loops. The first item never waits, and with
            // maxSpawnsPerFrame 1 the counter drops from 1 to 0 on the second item and triggers an
            // end-of-frame wait on the third. Items therefore come in pairs: 1-2, wait, 3-4, wait,
            // and so on.
            if (!isFirstLoop && spawnsLeftThisFrame-- <= 0)
            {
                yield return new WaitForEndOfFrame();
                spawnsLeftThisFrame = maxSpawnsPerFrame;
            }

            // Checked after the wait so a hide during the pause stops further spawning.
            if (_abortCoroutines)
            {
                break;
            }

            isFirstLoop = false;

            // A missing prefab is skipped without consuming a fixed instance id, so ids stay
            // aligned with the bindings that do spawn.
            if (obstacleFixedBinding._obstacleFixedPrefab == null)
            {
                Log.Error(this, "Unable to instantiate null prefab, ignoring... Check for deleted obstacle prefabs!!");
                continue;
            }

            GameObject obstacleFixedGameObjectInstance = ObjectPoolController.Instantiate(obstacleFixedBinding._obstacleFixedPrefab.gameObject, levelTileInstance.transform.position + obstacleFixedBinding._localPosition, obstacleFixedBinding._rotation);
            if (obstacleFixedGameObjectInstance != null)
            {
                ObstacleFixed obstacleFixedInstance = obstacleFixedGameObjectInstance.GetComponent<ObstacleFixed>();

                // This id pair lets OnObstacleFixedHiddenInternal file the obstacle's state under
                // the right sequence and id later.
                obstacleFixedInstance.SetInstanceIdentifiers(_obstacleFixedInstanceId, currentLevelTileSequenceId);
                levelTileInstance.AddChildObstacleReference(obstacleFixedInstance);

                // If it's a repeat, restore the state.
                if (thisTilesObstacleFixedDictionary != null)
                {
                    Hashtable state = null;
                    // No saved state for this id means the obstacle was never hidden with a
                    // non-null state, so it keeps its default state.
                    if (thisTilesObstacleFixedDictionary.TryGetValue(_obstacleFixedInstanceId, out state))
                    {
                        obstacleFixedInstance.SetState(state);
                        Log.Debug(this, "Instantiated and applied state for obstacle fixed instance id {0} for {1} on level tile sequence id {2}", obstacleFixedInstance.ObstacleInstanceId, obstacleFixedInstance.name, obstacleFixedInstance.ParentLevelTileSequenceId);
                    }
                }
                else
                {
                    Log.Debug(this, "Instantiated obstacle fixed instance id {0} for {1} on level tile sequence id {2}", obstacleFixedInstance.ObstacleInstanceId, obstacleFixedInstance.name, obstacleFixedInstance.ParentLevelTileSequenceId);
                }

                // Applies baked lightmap data to the instance's renderers, shifted by the tile's
                // lightmap index offset.
                if (LevelGenerator.instance._useBakeInformationAtRuntime)
                {
                    obstacleFixedInstance.RendererBakeReferenceStore.UpdateRenderers(
                        obstacleFixedBinding._rendererBakeReferenceDictionay,
                        lightmapIndexOffset);
                }

                // Incremented only on success, so a replay after RepeatSequence reproduces the
                // same id for the same binding.
                _obstacleFixedInstanceId++;
            }
            else
            {
                Log.Warning(this, "Obstacle prefab of {0} was not instantiated", obstacleFixedBinding._obstacleFixedPrefab.name);
            }
        }
    }

    public void ClearSequenceHistory()
    {
        // Full reset for a new sequence: the four counters, both id counters and both histories.
        CoinsSpawnedThisSequence = 0;
        CoinsPickedUpThisSequence = 0;
        EnemiesSpawnedThisSequence = 0;
        EnemiesKilledThisSequence = 0;
        _obstacleInstanceId = 0;
        _obstacleSpawnPointHistory.Clear();
        _obstacleFixedInstanceId = 0;
        _obstacleFixedStateHistory.Clear();
    }

    public void RepeatSequence()
    {
        // Only the fixed id counter is rewound; non-fixed obstacles replay with the ids already
        // stored as keys in the spawn-point history.
        _obstacleFixedInstanceId = 0;
    }

    private void Obstacle_OnObstacleHidden(Obstacle obstacle)
    {
        // ObstacleFixed instances save their state into the fixed history; all other obstacles
        // update or drop their spawn-point entry.
        if (obstacle is ObstacleFixed)
        {
            OnObstacleFixedHiddenInternal(obstacle);
        }
        else
        {
            OnObstacleHiddenInternal(obstacle);
        }
    }

    private void PlayerController_OnManaPercentChanged(float manaPercent, PlayerController.ManaPercentChangeReason manaPercentChangeReason)
    {
        // Mana at or above 1.0 counts as full, and each tracked powerup is checked against that.
        bool isManaPercentFull = manaPercent >= 1.0f;
        // Iterates a snapshot, so changes to _powerupInstances during the loop do not break
        // enumeration.
        foreach (ObstaclePickup powerupInstance in _powerupInstances.ToArray())
        {
            // The per-iteration copy gives each tween callback its own pickup reference.
            ObstaclePickup instance = powerupInstance;
            if (!LevelGenerator.instance.IsPickupValidInScene(instance, isManaPercentFull))
            {
                Vector3 obstacePosition = instance.transform.position;
                Vector3 hideOriginalScale = instance.transform.localScale;
                // An invalid pickup shrinks to zero over 0.3 seconds, independent of time scale,
                // and is then replaced.
                GoTweenExtensions.LocalScaleTo(instance.transform, 0.3f, Vector3.zero, false, true, GoEaseType.BackIn, GoUpdateType.TimeScaleIndependentUpdate).setOnCompleteHandler((tween) => {
                    // Scale is restored before hiding so the object is not left at zero scale.
                    instance.transform.localScale = hideOriginalScale;
                    // If the pickup was deactivated during the tween, no replacement is made.
                    if (!instance.gameObject.activeSelf)
                    {
                        return;
                    }

                    instance.Hide();   // We dont want to trigger State logic
                    // A new PickupPowerup prefab is chosen with no flags; it is placed at the old
                    // position but keeps the prefab's own rotation.
                    Obstacle obstacleInstancePrefab = LevelGenerator.instance.GetObstaclePrefabForObstacleType(ObstacleType.PickupPowerup, ObstacleSpawnPointFlag.None, false);
                    if (obstacleInstancePrefab == null)
                    {
                        return;
                    }

                    GameObject newInstance = ObjectPoolController.Instantiate(obstacleInstancePrefab.gameObject, obstacePosition, obstacleInstancePrefab.transform.rotation);
                    if (newInstance == null)
                    {
                        return;
                    }
                    Vector3 originalScale = newInstance.transform.localScale;
                    // The replacement starts at zero scale and grows back to its prefab scale over
                    // 0.3 seconds.
                    newInstance.transform.localScale = Vector3.zero;
                    GoTweenExtensions.LocalScaleTo(newInstance.transform, 0.3f, originalScale, false, true, GoEaseType.BackOut, GoUpdateType.TimeScaleIndependentUpdate);
                });
            }
        }
    }

    private void OnObstacleFixedHiddenInternal(Obstacle obstacle)
    {
        // A null state means nothing to save; otherwise the state overwrites any earlier entry for
        // the same sequence and id.
        Hashtable state = obstacle.GetState();
        if (state != null)
        {
            Dictionary<int, Hashtable> thisTilesObstacleFixedDictionary = null;
            if (!_obstacleFixedStateHistory.TryGetValue(obstacle.ParentLevelTileSequenceId, out thisTilesObstacleFixedDictionary))
            {
                thisTilesObstacleFixedDictionary = new Dictionary<int, Hashtable>(1);
                _obstacleFixedStateHistory.Add(obstacle.ParentLevelTileSequenceId, thisTilesObstacleFixedDictionary);
            }

            Log.Debug(this, "Saved state for obstacle fixed instance id {0} for {1} on level tile sequence id {2}", obstacle.ObstacleInstanceId, obstacle.name, obstacle.ParentLevelTileSequenceId);
            thisTilesObstacleFixedDictionary[obstacle.ObstacleInstanceId] = state;
        }
    }
    
    private void OnObstacleHiddenInternal(Obstacle obstacle)
    {
        // Hidden powerups stop being tracked for mana checks.
        if (obstacle._obstacleType == ObstacleType.PickupPowerup)
        {
            _powerupInstances.Remove(obstacle);
        }

        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary = null;
        // Counting and state saving below happen only for sequences that have a history entry.
        if (_obstacleSpawnPointHistory.TryGetValue(obstacle.ParentLevelTileSequenceId, out thisTilesObstacleDictionary))
        {
            // Remove dead null instance, everything else store last state
            if (obstacle.IsDead)
            {
                // Dropping a dead obstacle's entry stops it from being recreated when the sequence
                // repeats.
                bool success = thisTilesObstacleDictionary.Remove(obstacle.ObstacleInstanceId);
                Log.Debug(this, "Removed obstacle instance id {0} for {1} on level tile sequence id {2} = {3}", obstacle.ObstacleInstanceId, obstacle.name, obstacle.ParentLevelTileSequenceId, success);

                // Coins need an exact type match, so subclasses of ObstaclePickupCoin are not
                // counted; enemies match with is, so their subclasses count.
                if (obstacle.GetType() == typeof(ObstaclePickupCoin))
                {
                    CoinsPickedUpThisSequence++;
                }
                else if (obstacle is ObstacleEnemy)
                {
                    EnemiesKilledThisSequence++;
                }
            }
            else
            {
                FilteredObstacleSpawnPoint filteredObstacleSpawnPoint = null;
                if (thisTilesObstacleDictionary.TryGetValue(obstacle.ObstacleInstanceId, out filteredObstacleSpawnPoint))
                {
                    // A surviving obstacle keeps its latest state on the spawn point, which
                    // SpawnObstaclesForExistingSequence reapplies.
                    filteredObstacleSpawnPoint.State = obstacle.GetState();
                    Log.Debug(this, "Updated state for obstacle instance id {0} for {1} on level tile sequence id {2}", obstacle.ObstacleInstanceId, obstacle.name, obstacle.ParentLevelTileSequenceId);
                }
            }
        }
    }

    private IEnumerator SpawnObstaclesForExistingSequence(
        LevelTileFilter levelTileFilter,
        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary, 
        LevelTile currentLevelTileInstance,
        int currentLevelTileSequenceId)
    {
        bool isFirstLoop = true;
        int maxSpawnsPerFrame = 1;
        int spawnsLeftThisFrame = maxSpawnsPerFrame;
        // Enumerates a copy because obstacles hidden during the frame waits remove entries from
        // this dictionary, and changing a dictionary while enumerating it throws.
        foreach (KeyValuePair<int, FilteredObstacleSpawnPoint> kvp in new List<KeyValuePair<int, FilteredObstacleSpawnPoint>>(thisTilesObstacleDictionary))
        {
            if (!isFirstLoop && spawnsLeftThisFrame-- <= 0)
            {
                yield return new WaitForEndOfFrame();
                spawnsLeftThisFrame = maxSpawnsPerFrame;
            }

            if (_abortCoroutines)
            {
                break;
            }

            isFirstLoop = false;
            Obstacle obstacle = null;
            // Every entry's prefab is looked up again from its type, flags and HasAView.
            kvp.Value.ObstaclePrefab = LevelGenerator.instance.GetObstaclePrefabForObstacleType(
                kvp.Value.ObstacleType,
                kvp.Value.Flags,
                kvp.Value.HasAView);

            // A failed instantiation leaves its entry in place, so it is tried again on the next
            // repeat.
            if (TryInstantiateObstacle(kvp.Value, currentLevelTileInstance, out obstacle))
            {
                Log.Debug(this, "Instantiated existing obstacle instance id {0} for {1} on level tile sequence id {2}, has state = {3}", kvp.Key, obstacle.name, currentLevelTileSequenceId, (kvp.Value.State != null));

                // The stored key is reused as the instance id, so a later hide updates or removes
                // this same entry.
                obstacle.SetInstanceIdentifiers(kvp.Key, currentLevelTileSequenceId);
                // Only pickups are registered on the tile here.
                if (obstacle is ObstaclePickup) currentLevelTileInstance.AddChildObstacleReference(obstacle);

                if (kvp.Value.State != null)
                {
                    // We dont have to wait end of frame, as state is applied before update(), instead of SetActive(bool).
                    obstacle.SetState(kvp.Value.State);
                }

                if (obstacle._obstacleType == ObstacleType.PickupPowerup)
                {
                    _powerupInstances.Add(obstacle as ObstaclePickup);
                }

                // Adds an end-of-frame wait after every successful spawn, on top of the throttle
                // above.
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private IEnumerator SpawnObstaclesForNewSequence(
        Dictionary<int, FilteredObstacleSpawnPoint> thisTilesObstacleDictionary,
        Queue<FilteredObstacleSpawnPoint> obstacleSpawnPointsQueue,
        LevelTile currentLevelTileInstance,
        int currentLevelTileSequenceId)
    {
        bool isFirstLoop = true;
        int maxSpawnsPerFrame = 1;
        int spawnsLeftThisFrame = maxSpawnsPerFrame;
        // Consumes the queue; if the loop is aborted, the remaining points stay in it and are not
        // spawned by this call.
        while (obstacleSpawnPointsQueue.Count > 0)
        {
            if (!isFirstLoop && spawnsLeftThisFrame-- <= 0)
            {
                yield return new WaitForEndOfFrame();
                spawnsLeftThisFrame = maxSpawnsPerFrame;
            }

            if (_abortCoroutines)
            {
                break;
            }

            isFirstLoop = false;
            FilteredObstacleSpawnPoint filteredObstacleSpawnPoint = obstacleSpawnPointsQueue.Dequeue();
            Obstacle obstacle = null;
            // Only powerups get their prefab resolved here; other types use the prefab already set
            // on the spawn point.
            if (filteredObstacleSpawnPoint.ObstacleType == ObstacleType.PickupPowerup)
            {
                filteredObstacleSpawnPoint.ObstaclePrefab = LevelGenerator.instance.GetObstaclePrefabForObstacleType(
                    filteredObstacleSpawnPoint.ObstacleType,
                    filteredObstacleSpawnPoint.Flags,
                    filteredObstacleSpawnPoint.HasAView);
            }

            if (TryInstantiateObstacle(filteredObstacleSpawnPoint, currentLevelTileInstance, out obstacle))
            {
                // Classification uses the object's tag, not its type.
                switch (ObjectTagHelper.GetObjectTag(obstacle))
                {
                    case ObjectTag.ObstaclePickup:
                        currentLevelTileInstance.AddChildObstacleReference(obstacle);

                        // These are counted twice because they are per level group, so instantiation occurs once per level group not the entire sequence - cheap hax
                        if ((obstacle as ObstaclePickup)._pickupType == ItemType.PickupCoin)
                        {
                            CoinsSpawnedThisSequence++;
                        }

                        if (obstacle._obstacleType == ObstacleType.PickupPowerup)
                        {
                            _powerupInstances.Add(obstacle as ObstaclePickup);
                        }
                        break;
                    case ObjectTag.ObstacleEnemy:
                        EnemiesSpawnedThisSequence++;
                        break;
                }

                Log.Debug(this, "Instantiated new obstacle instance id {0} for {1} on level tile sequence id {2}", _obstacleInstanceId, obstacle.name, currentLevelTileSequenceId);
                // The id is assigned whether or not the point is stored below.
                obstacle.SetInstanceIdentifiers(_obstacleInstanceId, currentLevelTileSequenceId);

                // Not stored since we wont be reloading this sequence again
                if (currentLevelTileSequenceId != -1)
                {
                    // Stored under the same id, so a repeat recreates it with this id.
                    thisTilesObstacleDictionary.Add(_obstacleInstanceId, filteredObstacleSpawnPoint);
                }
                
                // Advanced only on success.
                _obstacleInstanceId++;
            }
        }
    }

    private bool TryInstantiateObstacle(
        FilteredObstacleSpawnPoint filteredObstacleSpawnPoint,
        LevelTile levelTile,
        out Obstacle obstacleInstance)
    {
        obstacleInstance = null;
        // A point with no prefab, or one not allowed to spawn, yields false with a null instance.
        if (filteredObstacleSpawnPoint.ObstaclePrefab == null
            || !filteredObstacleSpawnPoint.CanBeSpawned)
        {
            return false;
        }

        // Coins and powerups use the prefab's own position offset and rotation; other obstacles
        // use the spawn point's rotation and no prefab offset. Example: point (1,0,5), prefab at
        // (0,1,0) and tile at (0,0,100) put a coin at (1,1,105) but another obstacle at (1,0,105).
        bool shouldHaveParent = filteredObstacleSpawnPoint.ObstaclePrefab._obstacleType == ObstacleType.PickupCoin || filteredObstacleSpawnPoint.ObstaclePrefab._obstacleType == ObstacleType.PickupPowerup;
        GameObject gameObjectInstance = null;
        if (shouldHaveParent)
        {
            /**
             * Make sure your prefab spawning uses the local rotation, rather than setting the rotation for example:
             *                                    this.transform.rotation = globalRotation * spawnPrefab.transform.localRotation;
             */
            gameObjectInstance = ObjectPoolController.Instantiate(filteredObstacleSpawnPoint.ObstaclePrefab.gameObject, filteredObstacleSpawnPoint.Position + filteredObstacleSpawnPoint.ObstaclePrefab.transform.position + levelTile.transform.position, filteredObstacleSpawnPoint.ObstaclePrefab.transform.rotation);
        }
        else
        {
            gameObjectInstance = ObjectPoolController.Instantiate(filteredObstacleSpawnPoint.ObstaclePrefab.gameObject, filteredObstacleSpawnPoint.Position + levelTile.transform.position, filteredObstacleSpawnPoint.Rotation);
        }

        if (gameObjectInstance != null)
        {
            // True means the pool returned an object; the Obstacle component is read from it.
            obstacleInstance = gameObjectInstance.GetComponent<Obstacle>();
            return true;
        }

        return false;
    }
}
