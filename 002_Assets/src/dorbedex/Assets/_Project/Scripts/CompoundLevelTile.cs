/*
 * Describes serializable level-generation data: a compound tile made of a sequence of level tile
 * bindings, each carrying obstacle spawn-point bindings, fixed-obstacle bindings and baked
 * renderer lightmap references. Tiles and obstacle type bindings expose a weight that scales a
 * base weight by a factor, which callers reset, zero or raise toward 1. Lightmap loading is handed
 * to the LevelGenerator singleton, and the bundle path and asset names are built from the tile
 * identifier and the lightmap index.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CompoundLevelTile
{
    public CompoundLevelTile(string identifier)
    {
        _identifier = identifier;
    }

    public string _identifier;
    public string _name = "New Compound Level Tile";
    public TutorialController.TutorialType _tutorialType;
    public float _probabiltyWeight = 1f;
    /// <summary>
    /// Runtime multiplier on _probabiltyWeight, hidden in the Inspector; the reset and zero methods
    /// set it to 1 and 0, and IncrementProbabilityFactor never raises it past 1.
    /// </summary>
    [UnityEngine.HideInInspector] public float _probabiltyFactor = 1f;
    public float _difficulty;
    public ItemType _minimumAgility;
    public WarpZoneType _warpZoneType;
    public MissionTag _missionTags;
    public LevelTileBinding[] _levelTileBindings = new LevelTileBinding[0];
    public int _lightmapCount;

    public void LoadLightmapsIntoSceneAsync(int startIndex, int maxLightmaps)
    {
        // Passes this tile, the start index and the lightmap cap on to the LevelGenerator
        // singleton.
        SingletonMonoBehaviour<LevelGenerator>.instance.LoadLightmapsAsync(this, startIndex, maxLightmaps);
    }

    public float GetBlockDepth()
    {
        // Sums the z size of each bound prefab's _blockSize; with no bindings the depth is 0, and
        // prefabs of depth 2 and 3 give 5.
        float depth = 0f;

        foreach (LevelTileBinding levelTileBinding in _levelTileBindings)
            depth += levelTileBinding._levelTilePrefab._blockSize.z;

        return depth;
    }

    public void ResetProbabilityFactor()
    {
        _probabiltyFactor = 1f;
    }

    public void ZeroProbabilityFactor()
    {
        _probabiltyFactor = 0f;
    }

    public void IncrementProbabilityFactor(float increment)
    {
        // Raises the factor but caps it at 1, so 0.8 plus 0.5 gives 1 rather than 1.3.
        _probabiltyFactor = Mathf.Min(_probabiltyFactor + increment, 1f);
    }

    /// <summary>
    /// A zeroed tile gets weight 0 here; weight 2 at factor 0.25 gives 0.5.
    /// </summary>
    public float FactoredProbabilityWeight { get { return _probabiltyWeight * _probabiltyFactor; } }

    public string GetLightmapAssetBundlePath()
    {
        // The bundle sits under the streaming assets folder and is named from _identifier, so
        // identifier A gives Lightmaps-A.unity3d.
        string bundlePath = System.IO.Path.Combine(Application.streamingAssetsPath, string.Format("Lightmaps-{0}.unity3d", _identifier));

        return bundlePath;
    }

    public string GetLightmapAssetName(int lightmapIndex)
    {
        // Only a far lightmap name is built; index 3 gives LightmapFar-3.
        return string.Format("LightmapFar-{0}", lightmapIndex);
    }
}

[System.Serializable]
public class CompoundLevelTileLightmapData
{
    /// <summary>
    /// Copies the far and near texture references into serialized fields, and ToLightmapData builds
    /// a new LightmapData from them.
    /// </summary>
    public CompoundLevelTileLightmapData(LightmapData source)
    {
        _lightmapFar = source.lightmapFar;
        _lightmapNear = source.lightmapNear;
    }

    public UnityEngine.Texture2D _lightmapFar;
    public UnityEngine.Texture2D _lightmapNear;

    public LightmapData ToLightmapData()
    {
        LightmapData data = new LightmapData { lightmapFar = _lightmapFar, lightmapNear = _lightmapNear };
        return data;
    }
}

[System.Serializable]
public class LevelTileBinding
{
    public LevelTile _levelTilePrefab;
    public ObstacleSpawnPointBinding[] _obstacleSpawnPointBindings = new ObstacleSpawnPointBinding[0];
    public ObstacleFixedBinding[] _obstacleFixedBindings = new ObstacleFixedBinding[0];

    public SerializableRendererBakeReferenceDictionay _rendererBakeReferenceDictionay = new SerializableRendererBakeReferenceDictionay();

    private static int _nextRuntimeId = 0;
    /// <summary>
    /// Each new instance takes the next value of a static counter shared by every LevelTileBinding,
    /// so ids follow creation order starting at 0.
    /// </summary>
    private int _runtimeId = _nextRuntimeId++;
    public int RuntimeId { get { return _runtimeId; } }
}

[System.Serializable]
public class RendererBakeReference
{
    public RendererBakeReference() { }
    /// <summary>
    /// Captures the renderer's baked lightmap slot and its tiling and offset; the empty constructor
    /// leaves LightmapIndex at 0 and the vector at zero.
    /// </summary>
    public RendererBakeReference(Renderer renderer)
    {
        LightmapIndex = renderer.lightmapIndex;
        LightmapTilingOffset = renderer.lightmapTilingOffset;
    }
    public int LightmapIndex;
    public Vector4 LightmapTilingOffset;
}

[System.Serializable]
public class ObstacleSpawnPointBinding
{
    public const int PRIORITY_GROUP_INCLUDE = 1;
    public const int PRIORITY_REQUIRED = 2;
    public const int PRIORITY_MISSION_TAG_MATCH = 3;
    public const int PRIORITY_DEFAULT = 4;
    public const int PRIORITY_GROUP_EXCLUDE = 5;

    public ObstacleSpawnPointFlag _flags;
    public ObstacleSpawnPoint _obstacleSpawnPointPrefab;
    public Vector3 _localPosition = Vector3.zero;
    public Quaternion _rotation = Quaternion.identity;
    private int _priority;

    private static int _nextRuntimeId = 0;
    /// <summary>
    /// Uses its own creation counter, separate from the one in LevelTileBinding.
    /// </summary>
    private int _runtimeId = _nextRuntimeId++;
    public int RuntimeId { get { return _runtimeId; } }
    public bool PriortyIsDirty { get; set; }
    /// <summary>
    /// Returns the cached priority and recomputes it from _flags and currentGroups only while
    /// PriortyIsDirty is set, then clears the flag, so a call made while the flag is clear ignores
    /// currentGroups; the cache starts at 0 and the flag starts false.
    /// </summary>
    public int GetPriority(ObstacleSpawnPointFlag currentGroups)
    {
        if (PriortyIsDirty)
        {
            _priority = _flags.CalculatePriority(currentGroups);
            PriortyIsDirty = false;
        }

        return _priority;
    }
}

[System.Serializable]
public class ObstacleFixedBinding
{
    public ObstacleFixed _obstacleFixedPrefab;
    public Vector3 _localPosition = Vector3.zero;
    public Quaternion _rotation = Quaternion.identity;

    public SerializableRendererBakeReferenceDictionay _rendererBakeReferenceDictionay = new SerializableRendererBakeReferenceDictionay();
}

[System.Serializable]
public class ObstacleTypeToPrefabBinding
{
    public ObstacleType _obstacleType;
    public float _minimumDifficulty;
    public bool _multiplyProbabilityByDifficulty;
    public bool _requireManaToSpawn;
    public bool _isSecretAreaItem;
    public bool _requiresAView;

    public Obstacle _obstaclePrefab;
    public float _probabilityWeight = 1f;
    [UnityEngine.HideInInspector] public float _probabiltyFactor = 1f;
    public bool _canSpawnDuringPowerupUse = true;
    public bool _canSpawnWithFullMana = true;

    public void ResetProbabilityFactor()
    {
        _probabiltyFactor = 1f;
    }

    public void ZeroProbabilityFactor()
    {
        // Unlike CompoundLevelTile, zeroing keeps a tiny factor, so a base weight of 1 still
        // yields 0.001 instead of 0.
        _probabiltyFactor = .001f;
    }

    public void IncrementProbabilityFactor(float increment)
    {
        _probabiltyFactor = Mathf.Min(_probabiltyFactor + increment, 1f);
    }

    private bool ShouldIncreaseProbabilityForCurrentMission()
    {
        // True only for pickup prefabs whose pickup type appears in the current mission's item
        // type tags; with no current mission it is false.
        if (_obstaclePrefab is ObstaclePickup &&
            SingletonMonoBehaviour<MissionManager>.instance.CurrentMission != null &&
            SingletonMonoBehaviour<MissionManager>.instance.CurrentMission.ItemTypeTags.Contains(((ObstaclePickup)(object)_obstaclePrefab)._pickupType) == true)
            return true;

        return false;
    }

    public float FactoredProbabilityWeight
    {
        get
        {
            // Mission-matching pickups get three times their weight, so weight 1 at factor 0.5
            // gives 1.5 instead of 0.5.
            if (ShouldIncreaseProbabilityForCurrentMission())
                return _probabilityWeight * 3f * _probabiltyFactor;
            else
                return _probabilityWeight * _probabiltyFactor;
        }
    }
}

[System.Serializable]
public class PoolableObjectPreloadBinding
{
    public PoolableObjectPreloadBinding(PoolableObject poolableObject, int instanceCount, bool submitMeshData)
    {
        _poolableObjectPrefab = poolableObject;
        _instanceCount = instanceCount;
        _submitMeshData = submitMeshData;
    }

    public PoolableObject _poolableObjectPrefab;
    public int _instanceCount;
    public bool _submitMeshData;
}
