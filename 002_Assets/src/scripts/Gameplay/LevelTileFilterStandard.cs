using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A <see cref="LevelTileFilter"/> implmentataion that is used by regular, random LevelTiles.
/// </summary>
public class LevelTileFilterStandard : LevelTileFilter
{
    #region Private variables

    /// <summary>
    /// Factor by which the chosen tile is given a higher chance of being selected based
    /// upon it's mission tag matching the current mission.
    /// </summary>
    private const float MISSION_TAG_MATCH_PROBABILITY_MULTIPLIER = 4;
    
    /// <summary>
    /// The current type of LevelArea.
    /// </summary>
    private LevelTileArea _currentLevelTileArea;

    /// <summary>
    /// The amount of blocks laid for this sequence.
    /// </summary>
    private int _blocksLaid;

    /// <summary>
    /// The current index within the <see cref="LevelTileBinding"/>.
    /// </summary>
    private int _currentLevelTileBindingIndex;

    /// <summary>
    /// Collection of <see cref="CompoundLevelTile"/> for the current <see cref="LevelTileArea"/>.
    /// </summary>
    private LevelAreaCompoundLevelTiles _levelAreaCompoundLevelTiles;

    /// <summary>
    /// The current <see cref="CompoundLevelTile"/>.
    /// </summary>
    private CompoundLevelTile _currentCompoundLevelTile;

    /// <summary>
    /// The starting <see cref="LevelTileBinding"/>.
    /// </summary>
    private LevelTileBinding _startLevelTileBinding;

    /// <summary>
    /// The current SequenceIdResequenceSkip.
    /// </summary>
    private int _currentLevelTileSequenceIdResequenceSkip;

    /// <summary>
    /// Whether or not the current <see cref="CompoundLevelTile"/> marks the start of the sequence
    /// restart.
    /// This is used to track whether or we are on the first tile to reset
    /// <see cref="_currentLevelTileSequenceId"/>.
    /// </summary>
    private bool _currentCompoundLevelTileIsSequenceRestart;

    /// <summary>
    /// Whether or not we have reached the first force warp <see cref="CompoundLevelTile"/>.
    /// </summary>
    private bool _hasReachedForceWarpTile;

    /// <summary>
    /// Whether or not we have reached the mission complete force warp tile.
    /// </summary>
    private bool _hasReachedMissionCompleteForceWarpTile;

    /// <summary>
    /// The list of <see cref="CompoundLevelTile"/> that have been laid, used by the edit mode to recreate a run.
    /// </summary>
    private List<CompoundLevelTile> _compoundLevelTilesLaid = new List<CompoundLevelTile>();

    /// <summary>
    /// The current index within the List of <see cref="CompoundLevelTile"/>.
    /// -1 until <see cref="RepeatSequence"/> is called.
    /// </summary>
    private int _compoundLevelTilesLaidIndex = -1;

    /// <summary>
    /// The count of <see cref="LevelTileBinding"/> that where laid at the point another resequence is performed (Before <see cref="RepeatSequence"/> is called) to resequence.
    /// This list of <see cref="LevelTileBinding"/> will include all of those laid after the first resequence and therfore includes a shuffled set of <see cref="CompoundLevelTile"/>.
    /// However the sequence of blocks that is in use is fixed to ensure the paths and marker items will be valid and continue to work on the following loop.
    /// </summary>
    private int _compoundLevelTilesLaidCountBeforeResequence = -1;

    /// <summary>
    /// The id of the current <see cref="LevelTileBinding"/>.
    /// -1 until <see cref="Start"/> is called.
    /// </summary>
    private int _currentLevelTileSequenceId = -1;

    /// <summary>
    /// The dictionary of <see cref="CompoundLevelTile"/> against the <see cref="_blocksLaid"/> when they were laid.
    /// </summary>
    private Dictionary<CompoundLevelTile, int> _compoundLevelTileLastLayPoints;

    /// <summary>
    /// The previous randomly picked tile. It is excluded from the next pick, so a tile never
    /// follows itself.
    /// </summary>
    private CompoundLevelTile _lastCompoundLevelTile;
    
    /// <summary>
    /// Set when a landing tile is laid. While set, each random pick is also recorded as the area's
    /// start tile.
    /// </summary>
    private bool _isNextTileAStartTile;

    /// <summary>
    /// The last compound level tile used at the start of a sequence.
    /// </summary>
    private static Dictionary<LevelTileArea, CompoundLevelTile> _lastStartCompoundLevelTile;

    #endregion

    /// <summary>
    /// Static constructor.
    /// </summary>
    static LevelTileFilterStandard()
    {
        // Static, so the last start tile per area is shared by all filter instances and outlives
        // Start.
        _lastStartCompoundLevelTile = new Dictionary<LevelTileArea, CompoundLevelTile>();

        // Add a null reference against all valid level tile areas
        var levelTileAreas = ((LevelTileArea[])Enum.GetValues(typeof(LevelTileArea))).Where(item => item != LevelTileArea.None);
        foreach (var levelTileArea in levelTileAreas)
        {
            // Seeding every area except None means the indexer in GetNextCompoundLevelTile finds a
            // key for any real area. An area of None would throw KeyNotFoundException there.
            _lastStartCompoundLevelTile.Add(levelTileArea, null);
        }
    }

    /// <summary>
    /// Gets the next <see cref="CompoundLevelTile"/> and records it in the list of laid tiles.
    /// If <see cref="_blocksLaid"/> is at least the current area length returns
    /// a random force warp tile of <see cref="WarpZoneType.TakeOff"/> or <see cref="WarpZoneType.TakeOffMissionComplete"/>
    /// in preparation for mission completition.
    /// </summary>
    /// <param name="levelAreaCompoundLevelTiles">The chosen <see cref="LevelAreaCompoundLevelTiles"/>.</param>
    /// <param name="isWarpZoneLanding">Whether or not this is the landing tile for a warp zone.</param>
    /// <returns></returns>
    private CompoundLevelTile GetNextCompoundLevelTile(LevelAreaCompoundLevelTiles levelAreaCompoundLevelTiles, bool isWarpZoneLanding)
    {       
        // If we are starting a new sequence due to restart, reset the current sequence id to the base
        // sequence skip
        if (_currentCompoundLevelTileIsSequenceRestart)
        {
            // Only the first tile fetched after RepeatSequence jumps the id to the resequence
            // skip. Later tiles keep counting up from it in MoveNext.
            _currentLevelTileSequenceId = _currentLevelTileSequenceIdResequenceSkip;
            _currentCompoundLevelTileIsSequenceRestart = false;
        }

        // If we are regenerating a route which had moved past the resequence, ensure it leads back to the current run before resequencing
        if (!isWarpZoneLanding && _compoundLevelTilesLaidIndex >= 0 && _compoundLevelTilesLaidIndex + 1 <= _compoundLevelTilesLaidCountBeforeResequence)
        {
            Log.Debug(this, "Replaying compound level tile {0} from index {1} with pre-resequence count of {2}", _compoundLevelTilesLaid[_compoundLevelTilesLaidIndex]._name, _compoundLevelTilesLaidIndex, _compoundLevelTilesLaidCountBeforeResequence);
            // A replayed tile returns early. It is not recorded again, does not queue spawn points
            // and leaves the probability factors untouched.
            return _compoundLevelTilesLaid[_compoundLevelTilesLaidIndex++];
        }       

        CompoundLevelTile nextCompoundLevelTile = null;

        // For the secret levels the area length is 10
        var areaLength = _currentLevelTileArea == LevelTileArea.Secret ? 10 : SingletonMonoBehaviour<MissionManager>.instance.AreaLength;

        // If the distance traveled exceeds our configured length
        if (isWarpZoneLanding || _blocksLaid >= areaLength)
        {
            WarpZoneType warpZoneType = WarpZoneType.Landing;
            if (isWarpZoneLanding)
            {
                warpZoneType = WarpZoneType.Landing;
                _isNextTileAStartTile = true;
            }
            else if (_currentLevelTileArea != LevelTileArea.Secret && SingletonMonoBehaviour<MissionManager>.instance.CurrentMission != null && SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.IsComplete)
            {
                warpZoneType = WarpZoneType.TakeOffMissionComplete;
            }
            else
            {
                warpZoneType = WarpZoneType.TakeOff;
            }

            var warpZoneTiles = levelAreaCompoundLevelTiles._compoundLevelTiles.Where(warpTile => warpTile._warpZoneType == warpZoneType);
            nextCompoundLevelTile = warpZoneTiles.RandomElementByWeight(e => e._probabiltyWeight);

            // With no warp tile of the wanted type, the error is logged and the branch below lays
            // an ordinary tile instead.
            if (nextCompoundLevelTile == null)
            {
                Log.Error(this, "No {0} tiles exist for level tile area {1}", warpZoneType, levelAreaCompoundLevelTiles._levelTileArea);
            }
        }

        if (nextCompoundLevelTile == null)
        {
            // Skill item
            var lastItemPurchased = UpgradableItem.Skill.GetLastItemPurchased();

            // Only non-warp tiles qualify. A tile also needs either no agility requirement or its
            // required skill item available.
            var skillTiles = levelAreaCompoundLevelTiles._compoundLevelTiles
                .Where(skillTile => (skillTile._minimumAgility == ItemType.None || UpgradableItem.Skill.IsItemAvailable(skillTile._minimumAgility)) && skillTile._warpZoneType == WarpZoneType.None);

            Log.Debug(this, "Skill tiles: {0}", skillTiles.Count());

            // Difficulty
            var currentDifficulty = SingletonMonoBehaviour<GameStatus>.instance.Difficulty;
            // Tiles above the current difficulty are dropped.
            var difficultyTiles = skillTiles.Where(difficultyTile => difficultyTile._difficulty <= currentDifficulty);

            Log.Debug(this, "Difficulty tiles: {0}", difficultyTiles.Count());

            // Repeat tiles of the same type as last go
            var repeatTiles = difficultyTiles.Where(repeatTile => _lastCompoundLevelTile != repeatTile && _lastStartCompoundLevelTile[levelAreaCompoundLevelTiles._levelTileArea] != repeatTile);

            // Mission tags are read when each weight is evaluated, so the current mission's tags
            // apply.
            Func<CompoundLevelTile, float> probabilityWeightFunc = compoundLevelTile => GetTagFactoredProbabilityWeight(compoundLevelTile, SingletonMonoBehaviour<MissionManager>.instance.MissionTags);

            nextCompoundLevelTile = repeatTiles.RandomElementByWeight(probabilityWeightFunc);

            _lastCompoundLevelTile = nextCompoundLevelTile;

            if (_isNextTileAStartTile)
                _lastStartCompoundLevelTile[levelAreaCompoundLevelTiles._levelTileArea] = nextCompoundLevelTile;

            Log.Debug(this, "Laying next compound level tile tile {0}", nextCompoundLevelTile._name);

            // Record the last lay point for the next compound level tile
            _compoundLevelTileLastLayPoints[nextCompoundLevelTile] = _blocksLaid;

            // Ensure that other tiles are more likely to be chosen
            levelAreaCompoundLevelTiles.IncrementCompoundLevelTileProbabilityFactors(0.2f);

            // Ensure the selected tile cannot be chosen for a while
            nextCompoundLevelTile.ZeroProbabilityFactor();
        }

        // Every newly chosen tile, warp tiles included, is appended. RepeatSequence and the death
        // analytics walk this list.
        _compoundLevelTilesLaid.Add(nextCompoundLevelTile);
        Log.Debug(this, "Recorded compound level tile lay for {0} at index {1}", nextCompoundLevelTile._name, _compoundLevelTilesLaid.Count - 1);

        // Determine spawn points for the tile
        QueueSpawnPointsForCompoundLevelTile(nextCompoundLevelTile);

        return nextCompoundLevelTile;
    }

    /// <summary>
    /// Gets a probabilty wieight for the given <see cref="CompoundLevelTile"/>.
    /// </summary>
    /// <param name="compoundLevelTile">The <see cref="CompoundLevelTile"/> to get the weight for.</param>
    /// <param name="missionTags">The <see cref="MissionTag"/>s for the active <see cref="Mission"/>.</param>
    /// <returns></returns>
    private float GetTagFactoredProbabilityWeight(CompoundLevelTile compoundLevelTile, MissionTag missionTags)
    {
        // A match needs the tile to carry tags and share at least one flag with the mission.
        // Matching tiles use the raw weight times 4 (weight 2.5 gives 10), not
        // FactoredProbabilityWeight.
        if (compoundLevelTile._missionTags != MissionTag.None && (missionTags & compoundLevelTile._missionTags) != MissionTag.None)
        {
            return compoundLevelTile._probabiltyWeight * MISSION_TAG_MATCH_PROBABILITY_MULTIPLIER;
        }

        return compoundLevelTile.FactoredProbabilityWeight;
    }

    /// <summary>
    /// Gets the current <see cref="LevelTileBinding"/>.
    /// </summary>
    /// <returns></returns>
    public override LevelTileBinding CurrentLevelTileBinding()
    {
        // Once a take-off tile has ended, no further bindings are handed out.
        if (HasReachedForceWarpTile)
        {
            return null;
        }

        // A tile without bindings or an index of -1 yields null rather than indexing.
        if (_currentCompoundLevelTile._levelTileBindings.Length == 0 ||
            _currentLevelTileBindingIndex == -1)
        {
            return null;
        }

        return _currentCompoundLevelTile._levelTileBindings[_currentLevelTileBindingIndex];
    }

    /// <summary>
    /// Repeats the sequence of <see cref="CompoundLevelTile"/> so far. If <paramref name="fromLastCompoundLevelTile"/>
    /// is true will only replay the sequence from 2 <see cref="CompoundLevelTile"/> prior to the current one and therfore not repeate all
    /// previous blocks, but one level up, this is designed to offer a double loop in edit mode.
    /// </summary>
    /// <param name="fromLastCompoundLevelTile">Whether or not to repeat only from the prior <see cref="CompoundLevelTile"/>.
    /// Otherwise, the whole current sequence length will be replayed.</param>
    public override void RepeatSequence(bool fromLastCompoundLevelTile)
    {
        // The issue with playing from the last tile is that the sequence isnt laid out at the right position
        // since the repeat distance of the iterator is the whole sequence
        // We need to play from 2 back, and ignore all previous blocks (down to the last start point)
        if (fromLastCompoundLevelTile)
        {
            Log.Debug(this, "Replaying sequence from last compound level tile");

            // Reset the force warp flags in case they have been set since we reached the start of this sequence
            _hasReachedForceWarpTile = false;
            _hasReachedMissionCompleteForceWarpTile = false;

            // Work out how many laid tiles are needed to cover the blocks to travel back
            int blocksToTravelBack = _blocksLaid - SingletonMonoBehaviour<LevelGenerator>.instance._generateToBlockDistance + 5;

            int laidIndex = 0;
            // Subtracts each recorded tile's binding depths in lay order. laidIndex ends at the
            // tile where the total reaches 0, or at Count if it never does. With depth-10 tiles
            // and 35: 25, 15, 5, then -5, so laidIndex is 3.
            for (int i = 0; i < _compoundLevelTilesLaid.Count; i++)
            {
                foreach (var binding in _compoundLevelTilesLaid[i]._levelTileBindings)
                {
                    blocksToTravelBack -= (int)binding._levelTilePrefab._blockSize.z;
                }

                if (blocksToTravelBack <= 0)
                {
                    break;
                }

                laidIndex++;
            }

            _blocksLaid = 0;
            _currentLevelTileSequenceIdResequenceSkip = 0;

            // Guard against wrapping back beyond 0, always take the tile before where we overshot
            int sequenceIndex = Mathf.Clamp(_compoundLevelTilesLaid.Count - laidIndex, 1, _compoundLevelTilesLaid.Count - 1);
            // At least tile 0 is included, so the skip below counts its bindings.
            laidIndex = Mathf.Max(1, laidIndex);

            for (int i = 0; i < Mathf.Max(1, laidIndex); i++)
            {
                // Tile 0 is left out of _blocksLaid, matching Start, which does not count the
                // landing tile's first binding. Three depth-10 tiles give 20.
                if (i > 0)
                {
                    _blocksLaid += (int)_compoundLevelTilesLaid[i].GetBlockDepth();
                }

                // The skip counts bindings of tiles 0 to laidIndex - 1. Three tiles of 2 bindings
                // give 6, reduced to 5 below and never below 0.
                _currentLevelTileSequenceIdResequenceSkip += _compoundLevelTilesLaid[i]._levelTileBindings.Length;
            }

            _currentLevelTileSequenceIdResequenceSkip = Mathf.Max(0, _currentLevelTileSequenceIdResequenceSkip - 1);

            _compoundLevelTilesLaidIndex = Mathf.Max(0, _compoundLevelTilesLaid.Count - sequenceIndex);
        }
        else
        {
            Log.Debug(this, "Replaying sequence of {0} compound level tiles", _compoundLevelTilesLaid.Count);

			// Reset the force warp flags in case they have been set since we reached the start of this sequence
			_hasReachedForceWarpTile = false;
			_hasReachedMissionCompleteForceWarpTile = false;

            // Reset the blocks laid counter
            _blocksLaid = 0;

            // Reset the compound level tile lay list index
            _compoundLevelTilesLaidIndex = 0;

            // Reset the current level tile sequence id resequence skip
            _currentLevelTileSequenceIdResequenceSkip = 0;
        }

        // Reset the current compound level tile
        _currentCompoundLevelTile = _compoundLevelTilesLaid[0];

        // Prepare for new lightmaps the new start tile
        PrepareSceneForNewLightmaps(_currentCompoundLevelTile);

        // Reset the current level tile sequence id
        _currentLevelTileSequenceId = 0;

        // Reset the current level tile index
        _currentLevelTileBindingIndex = 0;

        // Mark this as the restart, so that when we query the sequence id this tile is zero
        _currentCompoundLevelTileIsSequenceRestart = true;

        // Mark the resequence point
        _compoundLevelTilesLaidCountBeforeResequence = _compoundLevelTilesLaid.Count();
    }

    /// <summary>
    /// Starts the <see cref="LevelTileBinding"/> for the specified <paramref name="levelTileArea"/>.
    /// </summary>
    /// <param name="levelTileArea">The current <see cref="LevelTileArea"/> to start at.</param>
    public override void Start(LevelTileArea levelTileArea)
    {
        Log.Debug(this, "Started new at area {0}", levelTileArea);

        _currentLevelTileArea = levelTileArea;

		// Reset the force level tile reached flag
		_hasReachedForceWarpTile = false;

		// Reset the mission complete force warp level tile reached flag
		_hasReachedMissionCompleteForceWarpTile = false;

        // Clear the blocks laid counter
        _blocksLaid = 0;

        // Clear the is sequence restart flag
        _currentCompoundLevelTileIsSequenceRestart = false;

        // Reset the compound level tile lay list index
        _compoundLevelTilesLaidIndex = -1;

        // Reset the resequence skip
        _currentLevelTileSequenceIdResequenceSkip = 0;

        // Reset the marked resequence point
        _compoundLevelTilesLaidCountBeforeResequence = -1;

        // Reset the list of laid compound level tiles
        _compoundLevelTilesLaid.Clear();

        // This runs after the counters reset and the list is cleared. GetNextCompoundLevelTile
        // reads _blocksLaid and the replay index (-1 disables replay) and appends to the list.
        _levelAreaCompoundLevelTiles = SingletonMonoBehaviour<LevelGenerator>.instance.GetLevelAreaCompoundLevelTilesForLevelTileArea(_currentLevelTileArea);
        // Lay points are rebuilt for the new area with 0 for each of its tiles.
        _compoundLevelTileLastLayPoints = _levelAreaCompoundLevelTiles._compoundLevelTiles.ToDictionary(k => k, v => 0);

        // Gets the next compound level tile as the current one for this filter
        _currentCompoundLevelTile = GetNextCompoundLevelTile(_levelAreaCompoundLevelTiles, true);

        // Prepare for new lightmaps
        PrepareSceneForNewLightmaps(_currentCompoundLevelTile);

        // Reset the current level tile sequence id
        _currentLevelTileSequenceId = 0;

        // Reset the current level tile index
        _currentLevelTileBindingIndex = 0;
    }

    /// <summary>
    /// Moves to the next <see cref="LevelTileBinding"/>
    /// </summary>
    public override void MoveNext()
    {
        // If we have reached a force warp tile, do nothing until the last segment has ended
        if (HasReachedForceWarpTile)
        {
            return;
        }

        // One step per binding. Index and the force-warp flag decide when a new tile is fetched.
        _currentLevelTileBindingIndex = _currentLevelTileBindingIndex + 1;

        // Move to next TileLevel if necessary
        if (_currentLevelTileBindingIndex >= _currentCompoundLevelTile._levelTileBindings.Length)
        {
            // If we are about to move to a fixed, non-random level tile, after we have run the sequence
            if (_currentCompoundLevelTile._warpZoneType == WarpZoneType.TakeOff ||
                _currentCompoundLevelTile._warpZoneType == WarpZoneType.TakeOffMissionComplete)
            {
                // Both MoveNext and CurrentLevelTileBinding stay inert from here until Start or
                // RepeatSequence clears the flag.
                _hasReachedForceWarpTile = true;

                // This is a sub flag, set only alongside _hasReachedForceWarpTile.
                _hasReachedMissionCompleteForceWarpTile = _currentCompoundLevelTile._warpZoneType == WarpZoneType.TakeOffMissionComplete;
            }
            else
            {
                // The index must be 0 before the depth read below, which uses it.
                _currentLevelTileBindingIndex = 0;
                _currentCompoundLevelTile = GetNextCompoundLevelTile(_levelAreaCompoundLevelTiles, false);
                PrepareSceneForNewLightmaps(_currentCompoundLevelTile);
                // The new tile's first binding is counted as it is entered, so _blocksLaid grows
                // by one binding depth per MoveNext.
                _blocksLaid +=(int)_currentCompoundLevelTile._levelTileBindings[_currentLevelTileBindingIndex]._levelTilePrefab._blockSize.z;
                // The sequence id advances once per binding, including the first binding of each
                // new tile.
                _currentLevelTileSequenceId +=1;
            }
        }
        else
        {
            _blocksLaid += (int)_currentCompoundLevelTile._levelTileBindings[_currentLevelTileBindingIndex]._levelTilePrefab._blockSize.z;
            _currentLevelTileSequenceId += 1;
        }
    }

    /// <summary>
    /// Gets a flag indicating if the filter has reached the force warp point for a segment.
    /// </summary>
    public override bool HasReachedForceWarpTile
    {
        get { return _hasReachedForceWarpTile; }
    }

    /// <summary>
    /// Gets a flag indicating if the filter has reached the mission complete force warp tile.
    /// This is a sub flag of <see cref="HasReachedForceWarpTile"/>.
    /// </summary>
    public override bool HasReachedMissionCompleteForceWarpTile
    {
        get { return _hasReachedMissionCompleteForceWarpTile; }
    }

    /// <summary>
    /// Gets a flag indicating whether this level tile filter supports repeating its tile sequence.
    /// If return false, the current <see cref="LevelTileArea"/> for this filter cannot be repeated, for
    /// example in edit mode.
    /// </summary>
    public override bool CanRepeatSequence
    {
        get { return true; }
    }

    /// <summary>
    /// Gets the current sequence id. This is incremented when <see cref="MoveNext"/> is called and reset to 0 
    /// when <see cref="Start"/> is called.
    /// </summary>
    public override int CurrentLevelTileSequenceId
    {
        get { return _currentLevelTileSequenceId; }
    }

    /// <summary>
    /// Gets the type of the current <see cref="LevelTileArea"/>.
    /// </summary>
    public override LevelTileArea CurrentLevelTileArea
    {
        get { return _currentLevelTileArea; }
    }

    /// <summary>
    /// Gets the player death analytics data to send for the given <paramref name="playerPosition"/>.
    /// </summary>
    /// <param name="playerPosition">The <see cref="Player"/> position.</param>
    /// <returns>A <see cref="Dictionary{TKey,TValue}"/> of analytics data.</returns>
    public override Dictionary<string, object> GetPlayerDeathAnalyticsData(Vector3 playerPosition)
    {
        Dictionary<string, object> analyticsData = null;
        var compoundLevelTilePosition = Vector3.zero;
        var playerPositionLocal = Vector3.zero;
        CompoundLevelTile compoundLevelTile = null;

        // Tile ends are accumulated from Vector3.zero in lay order, so the player position must be
        // in the frame where the run starts at the origin.
        foreach (var compoundLevelTileLaid in _compoundLevelTilesLaid)
        {
            var nextCompoundLevelTileEndPosition = GetCompoundLevelTileEndPosition(compoundLevelTileLaid);
            // Only z is compared. The first tile whose end lies beyond the player is taken.
            if ((compoundLevelTilePosition + nextCompoundLevelTileEndPosition).z > playerPosition.z)
            {
                // The position is made local to that tile's start and rounded to whole units.
                playerPositionLocal = EvlanixMath.RoundToInt(playerPosition - compoundLevelTilePosition);
                compoundLevelTile = compoundLevelTileLaid;
                break;
            }

            compoundLevelTilePosition += nextCompoundLevelTileEndPosition;
        }

        if (compoundLevelTile != null)
        {
            Log.Debug(this, "The player died in area {0} on tile {1} at {2}", _currentLevelTileArea, compoundLevelTile._name, playerPositionLocal);

            analyticsData = new Dictionary<string, object>();
            analyticsData.Add("DeathLevelArea", _currentLevelTileArea.ToString());
            analyticsData.Add("DeathTileId", compoundLevelTile._identifier);
            analyticsData.Add("DeathPosition", playerPositionLocal.ToLongString());
        }
        else
        {
            Log.Error(this, "Unable to find current compound level tile for player position of {0}", playerPosition.ToLongString());
        }

        // Null if the player is beyond every recorded tile.
        return analyticsData;
    }

    private Vector3 GetCompoundLevelTileEndPosition(CompoundLevelTile compoundLevelTile)
    {
        var endPosition = Vector3.zero;
        foreach (var levelTileBinding in compoundLevelTile._levelTileBindings)
        {
            // Each binding's end offset is measured from zero and summed, giving the tile's total
            // extent.
            endPosition += levelTileBinding._levelTilePrefab.GetLevelTileEndPosition(Vector3.zero);
        }

        return endPosition;
    }
}
