/*
 * Quick play filter that plays a landing compound tile of the same area once, if one exists, and
 * then loops the quick play compound tile indefinitely. Start and MoveNext walk an index through
 * the current tile's bindings. Each wrap of that index requeues spawn points, and on leaving the
 * landing tile the quick play tile's lightmaps are loaded.
 */
using System.Linq;
using UnityEngine;

public class LevelTileFilterQuickPlay : LevelTileFilter
{
    private int _currentLevelTileBindingIndex;
    private CompoundLevelTile _compoundLevelTileCurrent;

    private CompoundLevelTile _compoundLevelTileQuickPlay;
    private CompoundLevelTile _compoundLevelTileStart;

    public LevelTileFilterQuickPlay(CompoundLevelTile compoundLevelTile)
    {
        _compoundLevelTileQuickPlay = compoundLevelTile;
        // Null when the area has no landing compound tile; Start then begins directly on the quick
        // play tile.
        _compoundLevelTileStart = GetFirstWarpZoneTakeLandingCompoundLevelTile();
    }

    private CompoundLevelTile GetFirstWarpZoneTakeLandingCompoundLevelTile()
    {
        LevelTileArea levelTileArea = LevelGenerator.instance.GetLevelTileAreaForCompoundLevelTile(_compoundLevelTileQuickPlay);
        var landings = LevelGenerator.instance.GetLevelAreaCompoundLevelTilesForLevelTileArea(levelTileArea)._compoundLevelTiles.Where(t => t._warpZoneType == WarpZoneType.Landing);
        CompoundLevelTile landing = landings.FirstOrDefault();

        return landing;
    }

    public override LevelTileBinding CurrentLevelTileBinding()
    {
        // Returns null for a compound tile without bindings. It dereferences
        // _compoundLevelTileCurrent, so Start must have run first.
        if (_compoundLevelTileCurrent._levelTileBindings.Length == 0 || _currentLevelTileBindingIndex == -1)
        {
            return null;
        }

        return _compoundLevelTileCurrent._levelTileBindings[_currentLevelTileBindingIndex];
    }

    public override void Start(LevelTileArea levelTileArea)
    {
        _currentLevelTileBindingIndex = 0;
        _compoundLevelTileCurrent = _compoundLevelTileStart != null ? _compoundLevelTileStart : _compoundLevelTileQuickPlay;

        PrepareSceneForNewLightmaps(_compoundLevelTileCurrent);

        ClearQueuedSpawnPoints();
        // Spawn points are always queued from the quick play tile, even while the landing tile is
        // current.
        QueueSpawnPointsForCompoundLevelTile(_compoundLevelTileQuickPlay);
    }

    public override void MoveNext()
    {
        _currentLevelTileBindingIndex++;

        if (_currentLevelTileBindingIndex >= _compoundLevelTileCurrent._levelTileBindings.Length)
        {
            _currentLevelTileBindingIndex = 0;
            ClearQueuedSpawnPoints();
            QueueSpawnPointsForCompoundLevelTile(_compoundLevelTileQuickPlay);

            // This switch happens only once; afterwards the current tile is the quick play tile,
            // and every later wrap only requeues spawn points.
            if (_compoundLevelTileCurrent == _compoundLevelTileStart)
            {
                _compoundLevelTileCurrent = _compoundLevelTileQuickPlay;
                PrepareSceneForNewLightmaps(_compoundLevelTileCurrent);
            }
        }
    }

    public override LevelTileArea CurrentLevelTileArea
    {
        get { return LevelTileArea.None; }
    }

    public override System.Collections.Generic.Dictionary<string, object> GetPlayerDeathAnalyticsData(Vector3 playerPosition)
    {
        return null; // no-call for quickplay
    }
}
