using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A <see cref="LevelTileFilter"/> implmentataion that is used by Tutorial LevelTiles.
/// </summary>
public class LevelTileFilterTutorial : LevelTileFilter
{
    /// <summary>
    /// The current index within the bindings of <see cref="_currentCompoundLevelTile"/>.
    /// </summary>
    private int _currentLevelTileBindingIndex;
	
	/// <summary>
	/// Collection of <see cref="CompoundLevelTile"/> for the tutorial <see cref="LevelTileArea"/>.
	/// </summary>
	private LevelAreaCompoundLevelTiles _tutorialLevelAreaCompoundLevelTiles;

    /// <summary>
    /// Current <see cref="CompoundLevelTile"/>.
    /// </summary>
    private CompoundLevelTile _currentCompoundLevelTile;

	/// <summary>
	/// Whether or not we have reached the first force warp <see cref="CompoundLevelTile"/>.
	/// </summary>
	private bool _hasReachedForceWarpLevelTile;

	/// <summary>
	/// Constructor.
	/// </summary>
    public LevelTileFilterTutorial()
    {
        // The tile set is fetched once at construction, so the LevelGenerator singleton must exist
        // before this filter is built.
        _tutorialLevelAreaCompoundLevelTiles = SingletonMonoBehaviour<LevelGenerator>.instance.GetLevelAreaCompoundLevelTilesForLevelTileArea(LevelTileArea.Tutorial);
    }

    /// <summary>
    /// Gets the current <see cref="LevelTileBinding"/>.
    /// </summary>
    /// <returns></returns>
    public override LevelTileBinding CurrentLevelTileBinding()
    {
        if (_currentCompoundLevelTile._levelTileBindings.Length == 0 ||
            _currentLevelTileBindingIndex == -1)
        {
            return null;
        }

        return _currentCompoundLevelTile._levelTileBindings[_currentLevelTileBindingIndex];
    }
	
	/// <summary>
	/// Gets the next <see cref="CompoundLevelTile"/>.
	/// </summary>
	/// <returns></returns>
	private CompoundLevelTile GetNextCompoundLevelTile(bool isWarpZoneLanding)
    {
        CompoundLevelTile nextCompoundLevelTile = null;

        // Are we dealing with a landing tile?
        if (isWarpZoneLanding)
        {
            // A missing landing tile is logged, and the take-off fallback below is used instead.
            nextCompoundLevelTile = GetWarpZoneCompoundLevelTile(WarpZoneType.Landing);

            if (nextCompoundLevelTile == null)
            {
                Log.Error(this, "No WarpZoneLanding tiles exist for level tile area {0}", LevelTileArea.Tutorial);
            }
        }
        else
        {
            Log.Debug(this, "Trying to find compound level tile for tutorial {0}", SingletonMonoBehaviour<TutorialController>.instance.TutorialTypeCurrent);

            var attemptCounter = 0;

            // Each failed lookup skips the current tutorial, which moves TutorialTypeCurrent on.
            // The loop ends on a match, when tutorials are disabled or exhausted, or when the type
            // is None. attemptCounter only feeds the log.
            while (nextCompoundLevelTile == null &&
                SingletonMonoBehaviour<TutorialController>.instance.IsEnabled && 
                SingletonMonoBehaviour<TutorialController>.instance.HasRemainingTutorials && 
                SingletonMonoBehaviour<TutorialController>.instance.TutorialTypeCurrent != TutorialController.TutorialType.None)
            {
                nextCompoundLevelTile = GetCompoundLevelTileForTutorial(SingletonMonoBehaviour<TutorialController>.instance.TutorialTypeCurrent);
                attemptCounter++;

                if (nextCompoundLevelTile == null)
                {
                    Log.Warning(this, "No compound level tile is defined for the {0} tutorial, skipping it... {1}", SingletonMonoBehaviour<TutorialController>.instance.TutorialTypeCurrent, attemptCounter);
                    SingletonMonoBehaviour<TutorialController>.instance.SkipCurrentTutorial();
                }
            }
        }

        // If tutorials are not enabled take off from the tutorial area immediately
        if (nextCompoundLevelTile == null)
        {
            // With no tutorial tile, whether tutorials are off or all were skipped, the run takes
            // off at once.
            nextCompoundLevelTile = GetWarpZoneCompoundLevelTile(WarpZoneType.TakeOff);
        }

        // Update the spawn points for the tile
        ClearQueuedSpawnPoints();
        // Queued spawn points are cleared first, so only the new tile's points are pending.
        QueueSpawnPointsForCompoundLevelTile(nextCompoundLevelTile);
        
        return nextCompoundLevelTile;
    }

    /// <summary>
    /// Gets the player death analytics data to send for the given <paramref name="playerPosition"/>.
    /// </summary>
    /// <param name="playerPosition">The <see cref="Player"/> position.</param>
    /// <returns>A <see cref="Dictionary{TKey,TValue}"/> of analytics data.</returns>
    public override Dictionary<string, object> GetPlayerDeathAnalyticsData(Vector3 playerPosition)
    {
        // Only the area is reported, with no tile id or position.
        return new Dictionary<string, object>()
        {
            { "DeathLevelArea", LevelTileArea.Tutorial.ToString() },
        };
    }
    
    public override LevelTileArea CurrentLevelTileArea
    {
        get { return LevelTileArea.Tutorial; }
    }

    public override void RepeatSequence(bool fromLastCompoundLevelTile)
    {
        base.RepeatSequence(fromLastCompoundLevelTile);
        // Start ignores its argument and always picks a fresh landing tile. A tutorial repeat
        // therefore restarts from landing instead of replaying recorded tiles.
        Start(LevelTileArea.Tutorial);
    }

    /// <summary>
    /// Starts the <see cref="LevelTileFilter"/> at the specified <paramref name="levelTileArea"/>.
    /// </summary>
    /// <param name="levelTileArea">The current <see cref="LevelTileArea"/> to start at.</param>
    public override void Start(LevelTileArea levelTileArea)
    {
        // Gets the next compound level tile as the current one for this filter
        _currentCompoundLevelTile = GetNextCompoundLevelTile(true);

        // Reset the force level tile reached flag
        _hasReachedForceWarpLevelTile = false;

        // Reset the current level tile index
        _currentLevelTileBindingIndex = 0;

        // Prepare for new lightmaps the new start tile
        PrepareSceneForNewLightmaps(_currentCompoundLevelTile);
    }
	
	/// <summary>
	/// Gets the <see cref="CompoundLevelTile"/> for the given <paramref name="warpZoneType"/>.
	/// </summary>
	/// <param name="warpZoneType">The forced warp tile to generate and take off from.</param>
	/// <returns>A random <see cref="CompoundLevelTile"/>.</returns>
	private CompoundLevelTile GetWarpZoneCompoundLevelTile(WarpZoneType warpZoneType)
	{
		var warpZoneTiles = _tutorialLevelAreaCompoundLevelTiles._compoundLevelTiles.Where(compoundLevelTile => compoundLevelTile._warpZoneType == warpZoneType);
		return warpZoneTiles.RandomElementByWeight(e => e._probabiltyWeight);
	}

    /// <summary>
    /// Gets the <see cref="CompoundLevelTile"/> for the given <paramref name="tutorialType"/>.
    /// </summary>
    /// <param name="tutorialType">The <see cref="TutorialController.TutorialType"/>.</param>
    /// <returns>A <see cref="CompoundLevelTile"/>.</returns>
    private CompoundLevelTile GetCompoundLevelTileForTutorial(TutorialController.TutorialType tutorialType)
    {
        // ASSET MAPPING: Mana is not a seperate area of the tutorial, it is part for the attack section
        if (tutorialType == TutorialController.TutorialType.Mana)
        {
            // Mana uses the Attack tile.
            tutorialType = TutorialController.TutorialType.Attack;
        }

        // The first tile with the type wins. Probability weights play no part here.
        return _tutorialLevelAreaCompoundLevelTiles._compoundLevelTiles.Where(i => i._tutorialType == tutorialType).FirstOrDefault();
    }

    /// <summary>
    /// Moves the current <see cref="LevelTileBinding"/> to the next.
    /// </summary>
    public override void MoveNext()
    {
        // If we have reached a force warp tile, do nothing until the last segment has ended
        if (_hasReachedForceWarpLevelTile)
        {
            return;
        }

        _currentLevelTileBindingIndex = _currentLevelTileBindingIndex + 1;

        // Move to the next level tile if necessary.
        if (_currentLevelTileBindingIndex >= _currentCompoundLevelTile._levelTileBindings.Length)
        {
            // If we are about to move to a fixed, non-random level tile (i.e. TakeOff) as a result, after we have run the sequence
            if (_currentCompoundLevelTile._warpZoneType == WarpZoneType.TakeOff ||
                _currentCompoundLevelTile._warpZoneType == WarpZoneType.TakeOffMissionComplete)
            {
                // No mission-complete sub flag is tracked here. Any take-off tile ending stops
                // MoveNext.
                _hasReachedForceWarpLevelTile = true;
            }
            else
            {
                _currentCompoundLevelTile = GetNextCompoundLevelTile(false);

                // The index is reset after the fetch. Order does not matter here because
                // GetNextCompoundLevelTile does not read it.
                _currentLevelTileBindingIndex = 0;
                PrepareSceneForNewLightmaps(_currentCompoundLevelTile);
            }
        }
    }

    /// <summary>
    /// Gets a flag indicating if the filter has reached the force warp percentage for a mission.
    /// </summary>
    public override bool HasReachedForceWarpTile
    {
        get { return _hasReachedForceWarpLevelTile; }
    }

	/// <summary>
	/// Gets the current tutorial <see cref="TutorialController.TutorialType"/> being displayed.
	/// </summary>
	public override TutorialController.TutorialType CurrentTutorialType
	{
		// Landing and take-off tiles report whatever _tutorialType they carry.
		get { return _currentCompoundLevelTile._tutorialType; }
	}
}
