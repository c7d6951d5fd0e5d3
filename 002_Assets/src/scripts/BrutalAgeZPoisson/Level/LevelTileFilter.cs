/*
 * Picks which obstacle spawn points of a compound level tile are actually used, turns them into
 * per-tile arrays of FilteredObstacleSpawnPoint, and rotates baked lightmaps through a fixed ring
 * of slots. Subclasses drive it: PrepareSceneForNewLightmaps before a compound tile's lightmaps
 * are loaded, then ClearQueuedSpawnPoints and QueueSpawnPointsForCompoundLevelTile to fill the
 * per-tile table, from which each tile's points are pulled once through
 * DequeueFilteredObstacleSpawnPointsForLevelTileBinding. Queueing first builds a whitelist of
 * spawn point RuntimeIds with child counts, then expands each whitelisted point, carries points
 * that spill past a tile's depth into the following tile, and finally marks isolated enemies as
 * having a view. All spawn-point tables and the lightmap offset are static, so every filter
 * instance shares them.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class LevelTileFilter
{
    /// <summary>
    /// The lightmap array holds LIGHTMAP_SLOTS slots of LIGHTMAP_SLOT_LENGTH entries each, 15
    /// entries in all, and each call of PrepareSceneForNewLightmaps fills one slot.
    /// </summary>
    private static int LIGHTMAP_SLOT_LENGTH = 5;
    private static int LIGHTMAP_SLOTS = 3;

    /// <summary>
    /// -1 means the lightmap array has not been set up yet; otherwise it is the first index of the
    /// slot filled most recently (0, 5 or 10).
    /// </summary>
    private static int _currentLightmapIndexOffset = -1;

    /// <summary>
    /// Null when the subclass reports no current binding.
    /// </summary>
    public LevelTile CurrentLevelTile()
    {
        LevelTileBinding levelTileBinding = CurrentLevelTileBinding();

        return levelTileBinding == null ? null : levelTileBinding._levelTilePrefab;
    }

    /// <summary>
    /// Returns an empty array rather than null when there is no current binding, so callers can
    /// iterate without a check.
    /// </summary>
    public ObstacleSpawnPointBinding[] CurrentSpawnPoints()
    {
        LevelTileBinding levelTileBinding = CurrentLevelTileBinding();

        return levelTileBinding == null ? new ObstacleSpawnPointBinding[0] : levelTileBinding._obstacleSpawnPointBindings;
    }

    /// <summary>
    /// Frees the next slot of the lightmap ring and starts an asynchronous load of the compound
    /// tile's lightmaps into it.
    /// </summary>
    protected void PrepareSceneForNewLightmaps(CompoundLevelTile compoundLevelTile)
    {
        // Without runtime bake information the offset is pinned to 0, the scene's lightmaps are
        // emptied and nothing is loaded.
        if (!LevelGenerator.instance._useBakeInformationAtRuntime)
        {
            _currentLightmapIndexOffset = 0;

            if (LightmapSettings.lightmaps.Length > 0)
            {
                LightmapSettings.lightmaps = new LightmapData[0];
            }

            return;
        }

        LightmapData[] lightmapsCopy = null;

        // On first use all 15 entries are created as empty LightmapData, so every slot index
        // exists before any slot is written.
        if (_currentLightmapIndexOffset == -1)
        {
            _currentLightmapIndexOffset = 0;
            lightmapsCopy = new LightmapData[LIGHTMAP_SLOT_LENGTH * LIGHTMAP_SLOTS];

            for (int i = 0; i < lightmapsCopy.Length; i++)
            {
                lightmapsCopy[i] = new LightmapData();
            }
        }
        else
        {
            // Advances one slot and wraps to 0: 0 -> 5 -> 10 -> 0, because 10 + 5 >= 15. The
            // reused slot is the one filled three calls earlier, so the lightmaps from the two
            // previous calls stay in place.
            _currentLightmapIndexOffset = (_currentLightmapIndexOffset + LIGHTMAP_SLOT_LENGTH >= (LIGHTMAP_SLOT_LENGTH * LIGHTMAP_SLOTS) ? 0 : _currentLightmapIndexOffset + LIGHTMAP_SLOT_LENGTH);
            // The array is read from LightmapSettings, changed, and then assigned back below so
            // the scene sees the new entries.
            lightmapsCopy = LightmapSettings.lightmaps;

            for (int i = _currentLightmapIndexOffset; i < _currentLightmapIndexOffset + LIGHTMAP_SLOT_LENGTH; i++)
            {
                // Each old entry is swapped for an empty LightmapData before its textures are
                // unloaded, so the array written back never refers to unloaded textures.
                LightmapData unloadedLightmapData = lightmapsCopy[i];
                lightmapsCopy[i] = new LightmapData();

                UnloadLightmapData(unloadedLightmapData);
            }
        }

        Log.Debug(this, "Copying lightmaps into slots {0} to {1}", _currentLightmapIndexOffset, _currentLightmapIndexOffset + LIGHTMAP_SLOT_LENGTH);

        LightmapSettings.lightmaps = lightmapsCopy;

        // The compound tile receives the slot's start index and length; CurrentLightmapIndexOffset
        // exposes the same offset to other code.
        compoundLevelTile.LoadLightmapsIntoSceneAsync(_currentLightmapIndexOffset, LIGHTMAP_SLOT_LENGTH);

    }

    /// <summary>
    /// Releases the far and near textures of one entry through Resources.UnloadAsset; a null entry
    /// or a null texture is skipped.
    /// </summary>
    private void UnloadLightmapData(LightmapData lightmapData)
    {
        if (lightmapData == null)
        {
            return;
        }

        if (lightmapData.lightmapFar != null)
        {
            Resources.UnloadAsset(lightmapData.lightmapFar);
        }

        if (lightmapData.lightmapNear != null)
        {
            Resources.UnloadAsset(lightmapData.lightmapNear);
        }
    }

    /// <summary>
    /// A null prefab gives a null binding instead of an empty one.
    /// </summary>
    protected LevelTileBinding TryNewLevelTileBinding(LevelTile levelTilePrefab)
    {
        if (levelTilePrefab == null)
        {
            return null;
        }

        return new LevelTileBinding { _levelTilePrefab = levelTilePrefab };
    }


    /// <summary>
    /// Maps the RuntimeId of a level tile binding to the points to spawn on that tile. Entries are
    /// added by queueing and removed when dequeued.
    /// </summary>
    private static Dictionary<int, FilteredObstacleSpawnPoint[]> _filteredObstacleSpawnPoints = new Dictionary<int, FilteredObstacleSpawnPoint[]>();
    /// <summary>
    /// Scratch list for the tile being filled; it is copied into _filteredObstacleSpawnPoints and
    /// cleared after each tile.
    /// </summary>
    private static List<FilteredObstacleSpawnPoint> _temporaryFilteredObstacleSpawnPointsForCurrentTile = new List<FilteredObstacleSpawnPoint>();
    /// <summary>
    /// Points whose z lies beyond the tile being filled, with z already made relative to the
    /// following tile; the tile loop moves them into later tiles as it reaches them.
    /// </summary>
    private static List<FilteredObstacleSpawnPoint> _temporaryFilteredObstacleSpawnPointsForNextTile = new List<FilteredObstacleSpawnPoint>();

    /// <summary>
    /// The tables are static, so constructing any filter discards whatever an earlier filter had
    /// queued.
    /// </summary>
    public LevelTileFilter()
    {
        _filteredObstacleSpawnPoints.Clear();
        _temporaryFilteredObstacleSpawnPointsForCurrentTile.Clear();
        _temporaryFilteredObstacleSpawnPointsForNextTile.Clear();
    }

    /// <summary>
    /// Drops carried-over and in-progress points but leaves the per-tile arrays already stored.
    /// </summary>
    protected void ClearQueuedSpawnPoints()
    {
        _temporaryFilteredObstacleSpawnPointsForCurrentTile.Clear();
        _temporaryFilteredObstacleSpawnPointsForNextTile.Clear();
    }

    /// <summary>
    /// Reused result of CompileSpawnPointBindingWhitelist, mapping RuntimeId to the number of
    /// children to spawn. The caller gets this same instance, so it is only valid until the next
    /// compile clears it.
    /// </summary>
    private static Dictionary<int, int> _spawnPointBindingWhitelist = new Dictionary<int, int>();
    private static List<ObstacleSpawnPointBinding> _spawnPointBindings = new List<ObstacleSpawnPointBinding>();
    /// <summary>
    /// Decides which spawn point bindings of the compound tile are used and how many children each
    /// spawns, spending depth-based budgets for enemies, coins and powerups.
    /// </summary>
    private Dictionary<int, int> CompileSpawnPointBindingWhitelist(CompoundLevelTile compoundLevelTile)
    {
        float blockDepth = compoundLevelTile.GetBlockDepth();

        float enemyProbabilityMultiplier = 1f;
        float coinProbabilityMultiplier = 1f;

        // The enemy multiplier doubles for the zombie spawn boost mission tag, or while any
        // powerup other than the magnet is active.
        if (SingletonMonoBehaviour<MissionManager>.instance.MissionTags.Contains(MissionTag.BoostZombieSpawnRate))
        {
            enemyProbabilityMultiplier = 2f;
        }
        else if (PlayerController.PowerupManager.IsUsingPowerup && PlayerController.PowerupManager.CurrentPowerup != ItemType.PowerupMagnet)
        {
            enemyProbabilityMultiplier = 2f;
        }

        // The coin multiplier triples when the mission item tags include coin or magnet pickups,
        // and otherwise doubles while the magnet powerup is active. Any coin multiplier above 1
        // also switches group selection to coin groups further down.
        if (SingletonMonoBehaviour<MissionManager>.instance.ItemTypeTags.Contains(ItemType.PickupCoin) || SingletonMonoBehaviour<MissionManager>.instance.ItemTypeTags.Contains(ItemType.PickupMagnet))
        {
            coinProbabilityMultiplier = 3f;
        }
        else if (PlayerController.PowerupManager.CurrentPowerup == ItemType.PowerupMagnet)
        {
            coinProbabilityMultiplier = 2f;
        }

        // Each rate acts as a budget of children; the loop below subtracts from it and can take it
        // below zero.
        int obstacleSpawnRate = LevelGenerator.instance.ObstacleSpawnRateCalculator.GetSpawnRate(ObstacleType.Enemy, blockDepth, enemyProbabilityMultiplier);
        int coinSpawnRate = LevelGenerator.instance.ObstacleSpawnRateCalculator.GetSpawnRate(ObstacleType.PickupCoin, blockDepth, coinProbabilityMultiplier);
        int powerupSpawnRate = LevelGenerator.instance.ObstacleSpawnRateCalculator.GetSpawnRate(ObstacleType.PickupPowerup, blockDepth);

        _spawnPointBindingWhitelist.Clear();
        _spawnPointBindings.Clear();

        ObstacleSpawnPointFlag missionTagEnemyFlags = ObstacleSpawnPointFlag.None;
        ObstacleSpawnPointFlag missionTagCoinFlags = ObstacleSpawnPointFlag.None;

        int enemySpawnPointChildCount = 0;
        int coinSpawnPointChildCount = 0;
        int powerupSpawnPointChildCount = 0;
        int eligibleEnemySpawnPointBindingCount = 0;

        // True on roughly one call in five (Random.value < 0.2); it changes how Poisson enemy
        // points are sized.
        bool hasHalfProbabilityForEnemies = UnityEngine.Random.value < 0.2f;
        bool isMostlyEmptyCompoundLevelTile = false;

        // Collects every binding whose flags meet their requirements, gathering group flags from
        // all of them and, separately, from the coin bindings.
        foreach (LevelTileBinding lt in compoundLevelTile._levelTileBindings)
        {
            foreach (ObstacleSpawnPointBinding sp in lt._obstacleSpawnPointBindings)
            {
                if (!sp._flags.MeetsRequirements())
                {
                    continue;
                }

                missionTagEnemyFlags |= ObstacleSpawnPointFlag.AllGroups & sp._flags;
                // Overwritten for each eligible binding, so it ends up describing only the last
                // one visited: true when that binding carries no group flag.
                isMostlyEmptyCompoundLevelTile = ((int)ObstacleSpawnPointFlag.AllGroups & (int)sp._flags) == 0;

                sp.PriortyIsDirty = true;
                _spawnPointBindings.Add(sp);

                switch (sp._obstacleSpawnPointPrefab.ObstacleType)
                {
                    case ObstacleType.Enemy:
                        enemySpawnPointChildCount += sp._obstacleSpawnPointPrefab.ChildCount;
                        // Counts enemy bindings rather than children; this is the divisor for
                        // oneOutOfEnemySpawnPointsToSpawn.
                        eligibleEnemySpawnPointBindingCount++;
                        break;
                    case ObstacleType.PickupCoin:
                        missionTagCoinFlags |= ObstacleSpawnPointFlag.AllGroups & sp._flags;
                        coinSpawnPointChildCount += sp._obstacleSpawnPointPrefab.ChildCount;
                        break;
                    case ObstacleType.PickupPowerup:
                        powerupSpawnPointChildCount += sp._obstacleSpawnPointPrefab.ChildCount;
                        break;
                }
            }
        }

        // Shuffling before the sort randomises which bindings of equal priority come first.
        _spawnPointBindings = _spawnPointBindings.OrderRandomly().ToList();

        bool isCoinProbabilityOveridden = coinProbabilityMultiplier > 1f;
        // The candidate groups are the individual flags of the coin group set when coins are
        // boosted, and otherwise of the group set gathered from all eligible bindings.
        ObstacleSpawnPointFlag[] selectionList = (isCoinProbabilityOveridden ? missionTagCoinFlags : missionTagEnemyFlags).GetIndividualFlags().Cast<ObstacleSpawnPointFlag>().ToArray();
        ObstacleSpawnPointFlag selectedGroups = ObstacleSpawnPointFlag.None;

        if (selectionList.Length > 0)
        {
            // When coins are not boosted and the last eligible binding had no group, two extra
            // faces select no group: with 3 groups the roll is 0..4, and a roll of 3 or 4 leaves
            // selectedGroups at None.
            int diceRoll = UnityEngine.Random.Range(0, selectionList.Length + ((isCoinProbabilityOveridden || !isMostlyEmptyCompoundLevelTile) ? 0 : 2 /* Adjust the odds of most empty CompoundLevelTile */));

            if (diceRoll < selectionList.Length)
            {
                selectedGroups = selectionList[diceRoll];
            }
        }

        // Sorts in ascending order of priority against the selected groups, so the budgets are
        // spent on the lowest values first.
        _spawnPointBindings.Sort(delegate(ObstacleSpawnPointBinding x, ObstacleSpawnPointBinding y)
        {
            return x.GetPriority(selectedGroups).CompareTo(y.GetPriority(selectedGroups));
        });

        // Enemy budget per eligible enemy binding, using integer division, raised by one when
        // multiplying it by the total binding count still falls short of the rate. Example: rate 7
        // with 3 enemy bindings and 3 bindings in all gives 7 / 3 = 2, and 2 * 3 = 6 < 7, so the
        // result is 3.
        int oneOutOfEnemySpawnPointsToSpawn = (eligibleEnemySpawnPointBindingCount > 0 ? (obstacleSpawnRate / eligibleEnemySpawnPointBindingCount) : 0);

        if (oneOutOfEnemySpawnPointsToSpawn * _spawnPointBindings.Count < obstacleSpawnRate)
        {
            oneOutOfEnemySpawnPointsToSpawn++;
        }

        int oneOutOf = oneOutOfEnemySpawnPointsToSpawn;
        int currentSpawnPointChildCount = 0;
        // Walks the bindings in priority order and whitelists each while its type's budget lasts;
        // enemy and coin bindings whose priority equals 5 are skipped.
        foreach (ObstacleSpawnPointBinding sp in _spawnPointBindings)
        {

            switch (sp._obstacleSpawnPointPrefab.ObstacleType)
            {
                case ObstacleType.Enemy:
                    if (obstacleSpawnRate <= 0 || sp.GetPriority(selectedGroups) == 5)
                    {
                        break;
                    }

                    // A non-Poisson enemy point always spawns one child and costs one from the
                    // budget; oneOutOf counts down and wraps back to the per-binding value when it
                    // reaches 0.
                    if (!(sp._obstacleSpawnPointPrefab is ObstacleSpawnPointEnemyPoisson))
                    {
                        oneOutOf--;

                        if(oneOutOf == 0)
                        {
                            oneOutOf = oneOutOfEnemySpawnPointsToSpawn;
                        }

                        // Dictionary.Add throws if a RuntimeId is already present, so RuntimeIds
                        // must be unique across the compound tile.
                        _spawnPointBindingWhitelist.Add(sp.RuntimeId, 1);
                        obstacleSpawnRate--;
                    }
                    else if (hasHalfProbabilityForEnemies)
                    {
                        // A Poisson point takes its full child count, capped by what is left of
                        // the enemy budget.
                        currentSpawnPointChildCount = Mathf.Min(sp._obstacleSpawnPointPrefab.ChildCount, obstacleSpawnRate);
                        _spawnPointBindingWhitelist.Add(sp.RuntimeId, currentSpawnPointChildCount);
                        obstacleSpawnRate -= currentSpawnPointChildCount;
                    }
                    else
                    {
                        // Otherwise the point gets the current oneOutOf value; oneOutOf is then
                        // reset, and the budget is reduced by the reset value.
                        _spawnPointBindingWhitelist.Add(sp.RuntimeId, oneOutOf);

                        oneOutOf = oneOutOfEnemySpawnPointsToSpawn;
                        obstacleSpawnRate -= oneOutOf;
                    }
                    break;
                case ObstacleType.PickupCoin:
                    if (coinSpawnRate <= 0 || sp.GetPriority(selectedGroups) == 5)
                    {
                        break;
                    }

                    // A coin binding takes its whole child count even when that exceeds the
                    // remaining budget; only the coin bindings after it are refused.
                    currentSpawnPointChildCount = sp._obstacleSpawnPointPrefab.ChildCount;
                    _spawnPointBindingWhitelist.Add(sp.RuntimeId, currentSpawnPointChildCount);
                    coinSpawnRate -= currentSpawnPointChildCount;
                    break;
                case ObstacleType.PickupPowerup:
                    if (powerupSpawnRate <= 0 || sp.GetPriority(selectedGroups) == 5)
                    {
                        // Points flagged Probability100 are whitelisted even with no budget or a
                        // skip priority, and they do not consume the powerup budget.
                        if (!sp._flags.Contains(ObstacleSpawnPointFlag.Probability100))
                        {
                            break;
                        }
                    }

                    currentSpawnPointChildCount = sp._obstacleSpawnPointPrefab.ChildCount;
                    _spawnPointBindingWhitelist.Add(sp.RuntimeId, currentSpawnPointChildCount);

                    if (!sp._flags.Contains(ObstacleSpawnPointFlag.Probability100))
                    {
                        powerupSpawnRate -= currentSpawnPointChildCount;
                    }
                    break;
            }
        }

        return _spawnPointBindingWhitelist;
    }

    /// <summary>
    /// Fills _filteredObstacleSpawnPoints with one array per level tile binding of the compound
    /// tile, walking the bindings in order so that carry-over between consecutive tiles lines up.
    /// </summary>
    protected void QueueSpawnPointsForCompoundLevelTile(CompoundLevelTile compoundLevelTile)
    {
        // The delegate captures this variable and the loop updates it for each tile, so the
        // delegate always measures against the tile currently being filled.
        float levelTileDepth = 0f;
        Action<FilteredObstacleSpawnPoint> addPointsDelegate = delegate(FilteredObstacleSpawnPoint filteredObstacleSpawnPoint)
        {
            if (filteredObstacleSpawnPoint.ObstacleType != ObstacleType.PickupPowerup)
            {
                // Powerup points are not given a prefab here; every other type gets one chosen
                // from its type, its flags and its view state.
                filteredObstacleSpawnPoint.ObstaclePrefab = LevelGenerator.instance.GetObstaclePrefabForObstacleType(filteredObstacleSpawnPoint.ObstacleType, filteredObstacleSpawnPoint.Flags, filteredObstacleSpawnPoint.HasAView);
            }

            // Points that cannot be spawned are dropped, except powerups, which are always kept.
            if (filteredObstacleSpawnPoint.CanBeSpawned || filteredObstacleSpawnPoint.ObstacleType == ObstacleType.PickupPowerup)
            {
                if (filteredObstacleSpawnPoint.ObstacleType == ObstacleType.Enemy)
                {
                    // Random yaw in the 75 to 285 degree range, taken from
                    // GetBellWeightedRandomRange.
                    filteredObstacleSpawnPoint.Rotation = Quaternion.Euler(new Vector3(0f, EvlanixMath.GetBellWeightedRandomRange(75f, 285f), 0f));
                }

                // A non-coin point beyond the tile's depth belongs to a later tile, so its z is
                // made relative to the next tile and it waits in the carry-over list. Example:
                // with depth 30, z 45 becomes 15 and the point lands on the next tile. Coins
                // always stay on the current tile.
                if (filteredObstacleSpawnPoint.ObstacleType != ObstacleType.PickupCoin && filteredObstacleSpawnPoint.Position.z > levelTileDepth)
                {
                    filteredObstacleSpawnPoint.Position.z -= levelTileDepth;
                    _temporaryFilteredObstacleSpawnPointsForNextTile.Add(filteredObstacleSpawnPoint);
                }
                else
                {
                    _temporaryFilteredObstacleSpawnPointsForCurrentTile.Add(filteredObstacleSpawnPoint);
                }
            }
        };

        int runningEnemySpawns = 0;
        int runningCoinSpawns = 0;
        int runningPowerupSpawns = 0;

        // Must run before the tile loop, because the loop only expands points that appear in this
        // whitelist.
        Dictionary<int, int> spawnPointBindingWhitelist = CompileSpawnPointBindingWhitelist(compoundLevelTile);

        int spawnPointChildCount = 0;

        foreach (LevelTileBinding lt in compoundLevelTile._levelTileBindings)
        {
            // Set before the carry-over check and before any point is expanded, so both use this
            // tile's depth.
            levelTileDepth = lt._levelTilePrefab._blockSize.z * 6f;
            // Drops any array already stored for this RuntimeId, so the Add after the loop does
            // not throw on a duplicate key.
            _filteredObstacleSpawnPoints.Remove(lt.RuntimeId);

            //Check front spawn points for leftovers from previous sequence
            for (int i = 0; i < _temporaryFilteredObstacleSpawnPointsForNextTile.Count; )
            {
                // Carried points that now fall inside this tile move to the current list; the rest
                // are shifted back by this tile's depth for the next tile. Example: a carried z of
                // 40 with depth 30 becomes 10, then moves onto the following 30-deep tile. The
                // index only advances when nothing is removed.
                if (_temporaryFilteredObstacleSpawnPointsForNextTile[i].Position.z < levelTileDepth)
                {
                    _temporaryFilteredObstacleSpawnPointsForCurrentTile.Add(_temporaryFilteredObstacleSpawnPointsForNextTile[i]);
                    _temporaryFilteredObstacleSpawnPointsForNextTile.RemoveAt(i);
                }
                else
                {
                    //Decrement for next cycle
                    _temporaryFilteredObstacleSpawnPointsForNextTile[i].Position.z -= levelTileDepth;
                    i++;
                }
            }

            foreach (ObstacleSpawnPointBinding sp in lt._obstacleSpawnPointBindings)
            {
                // Bindings missing from the whitelist are not expanded; the stored value is the
                // number of children to spawn.
                if (!spawnPointBindingWhitelist.TryGetValue(sp.RuntimeId, out spawnPointChildCount))
                {
                    continue;
                }

                switch (sp._obstacleSpawnPointPrefab.ObstacleType)
                {
                    case ObstacleType.Enemy:
                        runningEnemySpawns += spawnPointChildCount;
                        break;
                    case ObstacleType.PickupCoin:
                        runningCoinSpawns += spawnPointChildCount;
                        break;
                    case ObstacleType.PickupPowerup:
                        runningPowerupSpawns += spawnPointChildCount;
                        break;
                }

                // Poisson enemy points also receive the whitelisted child count and a fresh random
                // value; all other prefabs expand from the binding alone.
                if (sp._obstacleSpawnPointPrefab is ObstacleSpawnPointEnemyPoisson)
                {
                    ((ObstacleSpawnPointEnemyPoisson)sp._obstacleSpawnPointPrefab).GetFilteredObstacleSpawnPoints(addPointsDelegate, sp, spawnPointChildCount, UnityEngine.Random.value);
                }
                else
                {
                    sp._obstacleSpawnPointPrefab.GetFilteredObstacleSpawnPoints(addPointsDelegate, sp);
                }
            }

            // Stores a snapshot of this tile's points; the scratch list is then cleared for the
            // next tile.
            _filteredObstacleSpawnPoints.Add(lt.RuntimeId, _temporaryFilteredObstacleSpawnPointsForCurrentTile.ToArray());
            _temporaryFilteredObstacleSpawnPointsForCurrentTile.Clear();
        }

        // Runs after every tile has its array, because it reads all of them.
        RebindEnemySpawnPointsWithAView(compoundLevelTile);

        // Points still carried after the last tile are logged and then discarded.
        if (_temporaryFilteredObstacleSpawnPointsForNextTile.Count > 0)
        {
            Log.Error(this, "The temp list still contains {0} items but should contain 0", _temporaryFilteredObstacleSpawnPointsForNextTile.Count);
        }

        _temporaryFilteredObstacleSpawnPointsForNextTile.Clear();
    }

    /// <summary>
    /// Marks an enemy point as having a view when no other enemy point of the compound tile lies in
    /// the 6 x 5 x 6 box that ends at its position and extends 6 units towards lower z, then picks
    /// a view-specific prefab for those points.
    /// </summary>
    private void RebindEnemySpawnPointsWithAView(CompoundLevelTile compoundLevelTile)
    {
        Vector3 lastLevelTileEndPosition = Vector3.zero;
        // Enemy points are keyed by position relative to the start of the compound tile;
        // Dictionary.Add throws if two enemy points share a position.
        Dictionary<Vector3, FilteredObstacleSpawnPoint> currentSnapshot = new Dictionary<Vector3, FilteredObstacleSpawnPoint>();

        foreach (LevelTileBinding lt in compoundLevelTile._levelTileBindings)
        {
            foreach (FilteredObstacleSpawnPoint fp in _filteredObstacleSpawnPoints[lt.RuntimeId])
            {
                if (fp.ObstacleType == ObstacleType.Enemy)
                {
                    // Tile-local positions are offset by the end position reached by the tiles
                    // before this one.
                    currentSnapshot.Add(lastLevelTileEndPosition + fp.Position, fp);
                }
            }

            // Chains each tile's end from the previous end through GetLevelTileEndPosition,
            // starting at the origin.
            lastLevelTileEndPosition = lt._levelTilePrefab.GetLevelTileEndPosition(lastLevelTileEndPosition);
        }

        Vector3 viewingDistance = new Vector3(6f, 5f, 6f);
        Bounds viewingArea = new Bounds(Vector3.zero, viewingDistance);

        foreach (var spawnPoint in currentSnapshot)
        {
            spawnPoint.Value.HasAView = true;

            // The box is centred 3 units behind the point, so it spans x +-3, y +-2.5 and z from
            // point.z - 6 up to point.z.
            viewingArea.center = spawnPoint.Key - new Vector3(0f, 0f, viewingDistance.z / 2f);

            foreach (var currentSpawnPoint in currentSnapshot)
            {
                // Compares by key so that a point does not block itself.
                if (currentSpawnPoint.Key == spawnPoint.Key)
                {
                    continue;
                }

                if (viewingArea.Contains(currentSpawnPoint.Key))
                {
                    spawnPoint.Value.HasAView = false;
                    break;
                }
            }

            if (spawnPoint.Value.HasAView)
            {
                Obstacle obstaclePrefabForObstacleType = LevelGenerator.instance.GetObstaclePrefabForObstacleType(spawnPoint.Value.ObstacleType, spawnPoint.Value.Flags, spawnPoint.Value.HasAView);

                // Keeps the earlier prefab when no view-specific prefab is returned.
                if (obstaclePrefabForObstacleType != null)
                {
                    spawnPoint.Value.ObstaclePrefab = obstaclePrefabForObstacleType;
                }
            }
        }
    }

    /// <summary>
    /// Hands out a tile's points once. It returns them as a queue, or null when nothing was stored
    /// or the array is empty, and removes the entry in every case, so a second call for the same
    /// binding returns null.
    /// </summary>
    public Queue<FilteredObstacleSpawnPoint> DequeueFilteredObstacleSpawnPointsForLevelTileBinding(LevelTileBinding levelTileBinding)
    {
        FilteredObstacleSpawnPoint[] levelTileSpawnPoints = null;
        Queue<FilteredObstacleSpawnPoint> spawnPointQueue = null;

        if (_filteredObstacleSpawnPoints.TryGetValue(levelTileBinding.RuntimeId, out levelTileSpawnPoints))
        {
            if (levelTileSpawnPoints.Length > 0)
            {
                spawnPointQueue = new Queue<FilteredObstacleSpawnPoint>(levelTileSpawnPoints);
            }
        }

        _filteredObstacleSpawnPoints.Remove(levelTileBinding.RuntimeId);

        return spawnPointQueue;
    }



    /// <summary>
    /// Defaults for filters without sequences, tutorials or forced warps; subclasses override the
    /// ones they support.
    /// </summary>
    public virtual int CurrentLevelTileSequenceId { get { return -1; } }
    public virtual void RepeatSequence(bool fromLastCompoundLevelTile) { }
    public virtual bool CanRepeatSequence { get { return false; } }

    /// <summary>
    /// First lightmap index of the slot filled most recently: 0 when runtime bake information is
    /// off, and -1 before the first PrepareSceneForNewLightmaps call.
    /// </summary>
    public virtual int CurrentLightmapIndexOffset { get { return _currentLightmapIndexOffset; } }
    public abstract void MoveNext();
    public abstract void Start(LevelTileArea levelTileArea);
    public virtual TutorialController.TutorialType CurrentTutorialType { get { return TutorialController.TutorialType.None; } }
    public virtual bool HasReachedForceWarpTile { get { return false; } }
    public virtual bool HasReachedMissionCompleteForceWarpTile { get { return false; } }

    public abstract System.Collections.Generic.Dictionary<string, object> GetPlayerDeathAnalyticsData(Vector3 playerPosition);

    public abstract LevelTileBinding CurrentLevelTileBinding();
    public abstract LevelTileArea CurrentLevelTileArea { get; }
}
