/*
 * Streams an endless run of level tiles ahead of the player along z and recycles the tiles that
 * fall behind. It also picks obstacle prefabs by weighted random choice, switches lighting, fog
 * and music per level area, and preloads pooled objects and lightmaps. A level tile filter chosen
 * in Reset decides which tile binding comes next. LateUpdate asks the filter for tiles while the
 * gap ahead is under the generate distance, places them end to end, and then advances the filter.
 * Reset must run before StartGenerating or LateUpdate, because both read the filter; warp-zone
 * callbacks later replace the filter with one for a new area.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class LevelGenerator : SingletonMonoBehaviour<LevelGenerator>
{
	/// <summary>
	/// Raised by the lightmap coroutine with the tile whose bundle failed to download.
	/// </summary>
	public static System.Action<CompoundLevelTile> OnLightmapsLoadFailure;
	/// <summary>
	/// Raised after the tile's lightmaps have been written into the scene lightmap slots.
	/// </summary>
	public static System.Action<CompoundLevelTile> OnLightmapsLoadSuccess = null;

	public int _lastBuildTargetGroupUsedForLightmapAssetBundles;
	public LevelAreaCompoundLevelTiles[] _levelAreaCompoundLevelTiles = new LevelAreaCompoundLevelTiles[0];
	/// <summary>
	/// Measured in blocks of 6 world units; new tiles are requested while the next tile start is
	/// fewer than this many blocks ahead of the player.
	/// </summary>
	public int _generateToBlockDistance = 6;
	/// <summary>
	/// A tile is removed once the player is at least this many blocks past its end. At -2 that
	/// means once its end is less than 12 units ahead of the player.
	/// </summary>
	public int _removePastBlockDistance = -2;
	public bool _useBakeInformationAtRuntime = true;
	public ObstacleTypeToPrefabBinding[] _obstacleTypeToPrefabBindings = new ObstacleTypeToPrefabBinding[0];
	public PoolableObjectPreloadBinding[] _poolableObjectPreloadBindings = new PoolableObjectPreloadBinding[0];
	public TextAsset _defaultSpawnRateConfiguration;

	/// <summary>
	/// Only honoured in the editor, where a non-empty quick-play tile overrides tutorial and
	/// standard generation.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private CompoundLevelTile _quickPlayCompoundLevelTile = null;
	
	/// <summary>
	/// Tiles spawned by LateUpdate that are still visible; it is also searched by the position
	/// queries.
	/// </summary>
	private List<LevelTile> _levelTilesInstanceActive = new List<LevelTile>();
	private Vector3 _nextTileStartPosition = Vector3.zero;
	private LevelTileArea _startLevelTileArea = LevelTileArea.Castle; // This gets set when Reset is called
	private LevelTileFilter _levelTileFilter = null;
	private TutorialController.TutorialType _currentTutorialType = TutorialController.TutorialType.None;
	/// <summary>
	/// Tutorial types waiting to start, each mapped to the z position at which it becomes current.
	/// </summary>
	private Dictionary<TutorialController.TutorialType, float> _tutorialTypeTriggerPositions = new Dictionary<TutorialController.TutorialType, float>();
	private ObstaclePlacementManager _obstaclePlacementManager = null;
	/// <summary>
	/// Starts at float.MinValue so the first warp take-off is never debounced.
	/// </summary>
	private float _onWarpZoneTakeOffEnterLastCallTime = float.MinValue;
	/// <summary>
	/// Set when the warp zone fades the music out, so the next take-off restarts the track even if
	/// its name is unchanged.
	/// </summary>
	private bool _forceResetMusicTrack = false;
	private ObstacleSpawnRateCalculator _obstacleSpawnRateCalculator = null;
	/// <summary>
	/// Static, so the object preload runs at most once even if the component is created again.
	/// </summary>
	private static bool _hasPreloadedObstaclePrefabs = false;
	private bool _hasCalledStart = false;
	private LevelTileArea _lastLevelTileArea = LevelTileArea.None;

	public Light PrimaryAreaLight
	{
		get;
		private set;
	}
	/// <summary>
	/// Preload progress from 0 to 1, updated in batches by PreloadObjects.
	/// </summary>
	public static float ObjectPreloadProgress
	{
		get;
		private set;
	}

    /// <summary>
    /// Created lazily on first use when neither the settings callback nor the preload has built it
    /// yet.
    /// </summary>
    public ObstacleSpawnRateCalculator ObstacleSpawnRateCalculator
    {
        get
        {
            if (_obstacleSpawnRateCalculator == null)
            {
                InstantiateObstacleSpawnRateCalculator();
            }
            return _obstacleSpawnRateCalculator;
        }
    }

    public void SetQuickPlayCompoundLevelTile(CompoundLevelTile compoundLevelTile)
    {
	    _quickPlayCompoundLevelTile = compoundLevelTile;
	    
	    if (_quickPlayCompoundLevelTile == null)
	    {
	    	Log.Debug(this, "Set quick play compound level tile to null");
	    }
	    else
	    {
		    Log.Debug(this, "Set quick play compound level tile to '{0}'", compoundLevelTile._name);
		}
    }

	/// <summary>
	/// Subscribes to both settings outcomes so the spawn-rate calculator is rebuilt whether or not
	/// a settings refresh arrives.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		_obstaclePlacementManager = ObstaclePlacementManager.CreateInstance(transform);
		
		PlayerController.OnWarpZoneLightsOutEnter += PlayerController_OnWarpZoneLightsOutEnter;
		SettingsUpdateManager.OnSettingsUpdated += SettingsUpdateManager_OnSettingsUpdated;
		SettingsUpdateManager.OnSettingsNotUpdated += SettingsUpdateManager_OnSettingsUpdated;
	}

	/// <summary>
	/// Kicks off the one-time preload and leaves the component disabled, so LateUpdate does nothing
	/// until StartGenerating.
	/// </summary>
	private void Start() {
		if (_hasCalledStart) {
			return;
		}
		
		_hasCalledStart = true;

		if (!_hasPreloadedObstaclePrefabs)
		{
			_hasPreloadedObstaclePrefabs = true;
			ZensaLor.CoroutineManager.StartCoroutine(this, PreloadObjects());
		}
		
		// Temporarily disable the component, until generation is started
		enabled = false;
	}

	/// <summary>
	/// Requires a filter from Reset. The direct LateUpdate call places the first tile this frame
	/// instead of waiting a frame.
	/// </summary>
	public void StartGenerating()
	{
		if (!enabled)
		{
			enabled = true;
			
			PlayMusicForLevelTileArea(_levelTileFilter.CurrentLevelTileArea, false);
			LateUpdate(); // Force an update now in case anything is waiting on the first block position being filled in 
		}
	}

	public void StopGenerating()
	{
		enabled = false;
	}

	/// <summary>
	/// Clears probability factors and tiles, picks a start area (random unless the mission fixes
	/// one) and builds a fresh filter. A null filter leaves generation disabled.
	/// </summary>
	public void Reset()
	{
		StopGenerating();
		ResetProbabilityFactors();
		ResetInternal();
		
		_startLevelTileArea = GetConfiguredStartLevelTileArea();
		_levelTileFilter = GetLevelTileFilter(null, _startLevelTileArea);
		_obstaclePlacementManager.ClearSequenceHistory();
		
		if (_levelTileFilter == null)
		{
			enabled = false;
			Log.Error(this, "Unable to generate LevelTileFilter, can't play game :-(");
		}
	}
	
	/// <summary>
	/// A random pick excludes the previous start area whenever more than one area is available.
	/// </summary>
	private LevelTileArea GetConfiguredStartLevelTileArea() {
		if(MissionManager.instance.StartArea == LevelTileArea.None) {
			return GetRandomLevelTileArea(_startLevelTileArea);
		}
		
		return MissionManager.instance.StartArea;
	}

	/// <summary>
	/// Replays the filter's sequence and the obstacle sequence so the same tiles and obstacles come
	/// back.
	/// </summary>
	public void ResetToLastCompoundLevelTile()
	{
		StopGenerating();
		ResetInternal();
		_levelTileFilter.RepeatSequence(true);
		_obstaclePlacementManager.RepeatSequence();
	}

	/// <summary>
	/// The mission decides between replaying the tile sequence and building a new filter for the
	/// current area with cleared obstacle history.
	/// </summary>
	public void ResetToLastCheckpoint()
	{
		StopGenerating();
		ResetInternal();

		if (MissionManager.instance.ResequenceTilesOnPlayerDeath)
		{
			_levelTileFilter.RepeatSequence(false);
			_obstaclePlacementManager.RepeatSequence();
		}
		else
		{
			_levelTileFilter = GetLevelTileFilter(null, CurrentLevelTileArea);
			_obstaclePlacementManager.ClearSequenceHistory();
		}
	}

	/// <summary>
	/// Returns every area's tile probability factors and every obstacle binding's factor to their
	/// starting values.
	/// </summary>
	private void ResetProbabilityFactors()
	{
		var levelAreaCompoundLevelTilesCount = _levelAreaCompoundLevelTiles.Length;
		for (int index = 0; index < levelAreaCompoundLevelTilesCount; index++)
		{
			var levelAreaCompoundLevelTiles = _levelAreaCompoundLevelTiles[index];
			levelAreaCompoundLevelTiles.ResetCompoundLevelTileProbabilityFactors();
		}
		var obstacleTypeToPrefabBindingsCount = _obstacleTypeToPrefabBindings.Length;
		for (int index2 = 0; index2 < obstacleTypeToPrefabBindingsCount; index2++)
		{
			var obstacleTypeToPrefabBinding = _obstacleTypeToPrefabBindings[index2];
			obstacleTypeToPrefabBinding.ResetProbabilityFactor();
		}
	}

	/// <summary>
	/// Hides pooled tiles and obstacles, rewinds the spawn position to the origin and clears
	/// tutorial triggers and the pending music-reset flag. The filter itself is left untouched.
	/// </summary>
	private void ResetInternal()
	{
		TransformRotationManager.instance.RemoveAllRotationTargets();
		EnpoolActiveLevelTiles();
		_obstaclePlacementManager.HideActiveObstacles();
		_nextTileStartPosition = Vector3.zero;
		_tutorialTypeTriggerPositions.Clear();
		_currentTutorialType = TutorialController.TutorialType.None;
		_lastLevelTileArea = LevelTileArea.None;
		_forceResetMusicTrack = false;
	}

	/// <summary>
	/// Precedence is editor quick play, then remaining tutorials, then standard. An existing filter
	/// of the matching type is reused, and the quick-play and tutorial branches replace the
	/// requested area. The spawn-rate configuration and render settings then follow the final area.
	/// </summary>
	private LevelTileFilter GetLevelTileFilter(LevelTileFilter currentLevelTileFilter, LevelTileArea levelTileArea)
	{
		Log.Debug(this, "Attempting to create level tile filter for area: {0}", levelTileArea);
		
		LevelTileFilter levelTileFilter = null;

		Log.Debug(this, "_quickPlayCompoundLevelTile == null: {0}, _quickPlayCompoundLevelTile._levelTileBindings.Length: {1}, _quickPlayCompoundLevelTile._name: {2}", _quickPlayCompoundLevelTile == null, _quickPlayCompoundLevelTile != null ? _quickPlayCompoundLevelTile._levelTileBindings.Length : -1, _quickPlayCompoundLevelTile != null ? _quickPlayCompoundLevelTile._name : string.Empty);
		if (Application.isEditor && _quickPlayCompoundLevelTile != null && _quickPlayCompoundLevelTile._levelTileBindings.Length > 0)
		{
			levelTileArea = GetLevelTileAreaForCompoundLevelTile(_quickPlayCompoundLevelTile);
			levelTileFilter = new LevelTileFilterQuickPlay(_quickPlayCompoundLevelTile);
		}
		else if (TutorialController.instance.IsEnabled && TutorialController.instance.HasRemainingTutorials)
		{
			levelTileFilter = currentLevelTileFilter != null && currentLevelTileFilter is LevelTileFilterTutorial ? currentLevelTileFilter : new LevelTileFilterTutorial();
			levelTileArea = LevelTileArea.Tutorial;
		}
		else
		{
			levelTileFilter = currentLevelTileFilter != null && currentLevelTileFilter is LevelTileFilterStandard ? currentLevelTileFilter : new LevelTileFilterStandard();
		}
		
		Log.Debug(this, "Generated new level tile filter of type {0} and area of {1}", levelTileFilter, levelTileArea);
		
		if (levelTileFilter != null)
		{
			ObstacleSpawnRateCalculator.SelectConfiguration(levelTileArea);
			levelTileFilter.Start(levelTileArea);
		}

		SwitchToLevelAreaRenderSettings(levelTileArea);

		return levelTileFilter;
	}

	/// <summary>
	/// Every area's light group is switched off first, so at most one group stays active
	/// afterwards. An area with no configured entry leaves all lights off, keeps RenderSettings as
	/// they were and returns null.
	/// </summary>
	public LevelAreaRenderSettings SwitchToLevelAreaRenderSettings(LevelTileArea levelTileArea)
	{
		Log.Debug(this, "Using level area render settings for: {0}", levelTileArea.ToString());

		// Reset the primary area light
		PrimaryAreaLight = null;

		// Disable all the lights
		foreach (GameObject lights in _levelAreaCompoundLevelTiles.Where(item => item._renderSettings._lights != null).Select(item => item._renderSettings._lights))
		{
			lights.SetActive(false);
		}

		// If None is specified then shutoff all visuals
		if (levelTileArea == LevelTileArea.None)
		{
			RenderSettings.fog = false;
			RenderSettings.ambientLight = Color.black;
			RenderSettings.fogColor = Color.black;
			RenderSettings.skybox = null;

			if (CameraFollow.instance != null)
			{
				CameraFollow.instance.SetCameraBackgroundColor(Color.black);
			}

			return null;
		}

		LevelAreaRenderSettings renderSettings = _levelAreaCompoundLevelTiles
			.Where(item => item._levelTileArea == levelTileArea)
			.Select(item => item._renderSettings)
			.FirstOrDefault();
		if (renderSettings != null)
		{
			// Fog only while playing, so edit-mode previews stay fog-free.
			RenderSettings.fog = Application.isPlaying;
			RenderSettings.ambientLight = renderSettings._ambientLight;
			RenderSettings.fogColor = renderSettings._fogColor;
			RenderSettings.skybox = renderSettings._skybox;

			if (CameraFollow.instance != null)
			{
				CameraFollow.instance.SetCameraBackgroundColor(renderSettings._fogColor);
			}

			if (renderSettings._lights != null)
			{
				renderSettings._lights.SetActive(true);

				// Find the primary area light, used for shadows
				PrimaryAreaLight = renderSettings._lights.GetComponentInChildren<Light>();
			}
		}
		return renderSettings;
	}

	/// <summary>
	/// The track restarts only when forced or when a different track is playing, so moving between
	/// areas that share a track keeps it running. It is always unpaused and set to full volume.
	/// </summary>
	private void PlayMusicForLevelTileArea(LevelTileArea levelTileArea, bool forceResetMusicTrack)
	{
		string musicTrackName = GetMusicTrackNameForLevelTileArea(levelTileArea);
		if (forceResetMusicTrack || !AudioController.IsPlaying(musicTrackName))
		{
			Log.Debug(this, "Changing to music track {0}", musicTrackName);

			AudioController.StopMusic();
			AudioController.PlayMusic(musicTrackName);
		}

		AudioController.UnpauseMusic();
		AudioController.SetCategoryVolume("Music", 1.0f);
	}

	/// <summary>
	/// Fades the music out before a warp, except when the next area will use the same track. That
	/// is a tutorial whose track matches the start area's, or a mission that allows only the
	/// current area.
	/// </summary>
	private void PlayerController_OnWarpZoneLightsOutEnter()
	{
		if (_levelTileFilter.CurrentLevelTileArea == LevelTileArea.Tutorial)
		{
			var tutorialsAreTheMainLevelArea = GetMusicTrackNameForLevelTileArea(LevelTileArea.Tutorial) == GetMusicTrackNameForLevelTileArea(_startLevelTileArea);
			if (tutorialsAreTheMainLevelArea)
			{
				return;
			}
		}
		else if (MissionManager.instance.AllowedLevelTileAreas.Count == 1 && MissionManager.instance.AllowedLevelTileAreas.Contains(_levelTileFilter.CurrentLevelTileArea))
		{
			return;
		}

		Log.Debug(this, "Fading out current music track");
		AudioController.StopMusic(0.3f);
		_forceResetMusicTrack = true;
	}

	/// <summary>
	/// Order matters: the force flag is read before ResetInternal clears it, the new filter is
	/// built before the player is moved, and music starts last for the new area.
	/// </summary>
	public void OnWarpZoneTakeOffEnter(bool isSecretArea)
	{
		// Ignore load screens called if the last load happened less than 1 second ago
		if (Time.timeSinceLevelLoad - _onWarpZoneTakeOffEnterLastCallTime < 1.0f)
		{
			return;
		}
		_onWarpZoneTakeOffEnterLastCallTime = Time.timeSinceLevelLoad;

		var forceResetMusicTrack = _forceResetMusicTrack;

		ResetInternal();
		
		// A tutorial filter returns to the start area; otherwise a secret warp goes to Secret,
		// else to a random area other than the current one.
		var levelTileArea = _levelTileFilter is LevelTileFilterTutorial ? _startLevelTileArea : (isSecretArea ? LevelTileArea.Secret : GetRandomLevelTileArea(CurrentLevelTileArea));
		_levelTileFilter = GetLevelTileFilter(_levelTileFilter, levelTileArea);

		_obstaclePlacementManager.ClearSequenceHistory();
		
		PlayerController.instance.WarpToStartPosition(false);

		PlayMusicForLevelTileArea(_levelTileFilter.CurrentLevelTileArea, forceResetMusicTrack);

		_forceResetMusicTrack = false;
	}

	/// <summary>
	/// Registers a newly seen tutorial type at its trigger z once. Any registered type whose
	/// trigger the player has passed becomes current and is removed from the pending set.
	/// </summary>
	private void UpdateCurrentTutorialType(float playerZPosition, float compoundLevelTileStartZPosition, TutorialController.TutorialType compoundLevelTileTutorialType)
	{
		// Check if the current tutorial changed
		if (compoundLevelTileTutorialType != _currentTutorialType && !_tutorialTypeTriggerPositions.ContainsKey(compoundLevelTileTutorialType))
		{
			_tutorialTypeTriggerPositions.Add(compoundLevelTileTutorialType, compoundLevelTileStartZPosition);
		}

		TutorialController.TutorialType[] remove = 
			_tutorialTypeTriggerPositions
			.Where(item => item.Value <= playerZPosition)
			.Select(item => item.Key)
			.ToArray();

		if (remove.Length > 0)
		{
			Log.Debug(this, "Changed current tutorial type to {0}", _currentTutorialType);
			_currentTutorialType = remove[0];
			_tutorialTypeTriggerPositions.Remove(_currentTutorialType);
		}
	}
	
	private void LateUpdate()
	{
		// At a forced warp tile both spawning and removal stop until a reset or warp replaces the
		// filter.
		if (_levelTileFilter.HasReachedForceWarpTile)
		{
			return;
		}

		float playerZPosition = PlayerController.instance.transform.position.z;
		// Example: next start at z 60 and player at 30 gives 5 blocks, below the default 6, so one
		// tile is added. At most one tile is added per frame.
		float nextBlocksAwayFromPlayer = (_nextTileStartPosition.z - playerZPosition) / 6f;
		if (nextBlocksAwayFromPlayer < _generateToBlockDistance)
		{
			LevelTileBinding levelTileBinding = _levelTileFilter.CurrentLevelTileBinding();
			// The tutorial trigger sits 30 units before the next tile's start.
			UpdateCurrentTutorialType(playerZPosition, _nextTileStartPosition.z - 30, _levelTileFilter.CurrentTutorialType);

			// If level tile
			if (levelTileBinding != null)
			{
				Vector3 levelTileStartPosition = levelTileBinding._levelTilePrefab.GetLevelTileStartPosition(_nextTileStartPosition);
				LevelTile levelTileNew = ObjectPoolController.Instantiate(levelTileBinding._levelTilePrefab.gameObject, levelTileStartPosition, Quaternion.identity).GetComponent<LevelTile>();
				
				// Baked lightmap references are applied only when runtime bake data and lightmaps
				// are both enabled. The filter's lightmap index offset selects the slots.
				if(levelTileNew.RendererBakeReferenceStore) {
					if (_useBakeInformationAtRuntime && PerformanceManager.UseLightmaps)
					{
						levelTileNew.RendererBakeReferenceStore.UpdateRenderers(levelTileBinding._rendererBakeReferenceDictionay, _levelTileFilter.CurrentLightmapIndexOffset);
					}
				}
				else {
					Log.Error(this, "Level tile {0} has no RendererLightmapReferenceStore, please update it's prefab", levelTileNew.name);
				}

				// Obstacles are placed on the new tile before the spawn position moves past it.
				_obstaclePlacementManager.InstantiateObstacles(_levelTileFilter, levelTileBinding, levelTileNew);

				// Tiles are chained end to end: each next start is the previous tile's end.
				_nextTileStartPosition = levelTileBinding._levelTilePrefab.GetLevelTileEndPosition(levelTileStartPosition);
				_levelTilesInstanceActive.Add(levelTileNew);
			}

			// The filter advances even when the binding is null, so such a step uses up a sequence
			// entry without placing a tile.
			_levelTileFilter.MoveNext();
		}

		// The index only advances when nothing was removed, because RemoveAt shifts later tiles
		// down.
		int index = 0;
		while (index < _levelTilesInstanceActive.Count)
		{
			LevelTile levelTile = _levelTilesInstanceActive[index];
			float levelTileEndPosition = levelTile.GetLevelTileEndPosition(levelTile.transform.position).z;
			// Example: tile end at z 40 and player at 30 gives -1.67, which is at least -2, so the
			// tile is hidden.
			float blocksBehindPlayer = (playerZPosition - levelTileEndPosition) / 6f;

			if (blocksBehindPlayer >= _removePastBlockDistance)
			{
				_levelTilesInstanceActive.RemoveAt(index);
				levelTile.Hide();
			}
			else
			{
				index++;
			}
		}
	}

	/// <summary>
	/// Finds the binding whose prefab has the pickup's runtime type; no binding means the pickup is
	/// allowed. Otherwise it checks the mana and empty-slot rules, whether powerups are in use, and
	/// blocks mana pickups at full mana.
	/// </summary>
	public bool IsPickupValidInScene(ObstaclePickup obstaclePickup, bool playerHasFullMana)
	{
		var obstacleTypeToPrefabBinding = _obstacleTypeToPrefabBindings
			.Where(item => item._obstaclePrefab.GetType() == obstaclePickup.GetType())
			.FirstOrDefault();

		bool playerIsUsingPowerUp = PlayerController.PowerupManager.IsUsingPowerup;
		bool powerupSlotsEnabled = PowerupButtonController.PowerupSlotsEnabled;
		bool playerHasEmptyPowerupSlot = !powerupSlotsEnabled || PlayerController.instance.HasAnEmptyPowerupSlot;

		bool canSpawn = obstacleTypeToPrefabBinding == null || ((
			!obstacleTypeToPrefabBinding._requireManaToSpawn ||
			(powerupSlotsEnabled && playerHasEmptyPowerupSlot)
			|| obstacleTypeToPrefabBinding._requireManaToSpawn && playerHasFullMana && !playerIsUsingPowerUp && playerHasEmptyPowerupSlot
		) && (playerIsUsingPowerUp && obstacleTypeToPrefabBinding._canSpawnDuringPowerupUse || !playerIsUsingPowerUp) && (!playerHasFullMana || playerHasFullMana && ((ObstaclePickup)obstacleTypeToPrefabBinding._obstaclePrefab)._pickupType != ItemType.PickupMana)); // if the player has full mana don't allow mana pickups
		return canSpawn;
	}

	/// <summary>
	/// Example: weight 0.5 with difficulty scaling at difficulty 3 gives 1.5. A secret item becomes
	/// 3.0 on a secret spawn point and 0 elsewhere. A view-only binding becomes 0 where there is no
	/// view.
	/// </summary>
	private float GetFlagFactoredObstacleSpawnProbability(ObstacleTypeToPrefabBinding obstacleBinding, float difficulty, ObstacleSpawnPointFlag flags, bool hasAView)
	{
		// If mutliplyProbabilityByDifficulty is true apply the difficulty multiplier...
		float flagFactoredObstacleSpawnProbability =
			obstacleBinding._multiplyProbabilityByDifficulty ?
				obstacleBinding.FactoredProbabilityWeight * difficulty :
					obstacleBinding.FactoredProbabilityWeight;
					
		// If the binding has a secret area flag then make it more likely to spawn if the secret area flag is set
		if(obstacleBinding._isSecretAreaItem) {
			flagFactoredObstacleSpawnProbability *= flags.Contains(ObstacleSpawnPointFlag.FlagSecret) ? 2 : 0;
		}

		// If the binding requires a view, then it can only spawn where there is a view
		if (obstacleBinding._requiresAView)
		{
			flagFactoredObstacleSpawnProbability = hasAView ? flagFactoredObstacleSpawnProbability : 0;
		}

		return flagFactoredObstacleSpawnProbability;
	}

	/// <summary>
	/// Filters bindings by type and minimum difficulty, with extra rules for powerups and enemies,
	/// then draws one by flag-factored weight.
	/// </summary>
	public Obstacle GetObstaclePrefabForObstacleType(ObstacleType obstacleType, ObstacleSpawnPointFlag flags, bool hasAView)
	{
		if (obstacleType == ObstacleType.None)
		{
			return null;
		}

		var difficulty = GameStatus.instance.Difficulty;
		ObstacleTypeToPrefabBinding obstacleBinding = null;

		if (obstacleType == ObstacleType.PickupPowerup)
		{
			bool powerupSlotsEnabled = PowerupButtonController.PowerupSlotsEnabled;
			bool playerHasEmptyPowerupSlot = !powerupSlotsEnabled || PlayerController.instance.HasAnEmptyPowerupSlot;
			float currentMana = PlayerController.instance.ManaPercent;
			bool playerIsUsingPowerUp = PlayerController.PowerupManager.IsUsingPowerup;

			var validPetTypes = (_obstacleTypeToPrefabBindings
				.Where(item => 
					// If its the correct obstacle type
					item._obstacleType == obstacleType &&
					// And its unlocked for the player
					UpgradableItem.Powerup.IsPowerupUnlockedForPickupType(((ObstaclePickup)item._obstaclePrefab)._pickupType) &&
					// And the minimum difficulty has been reached
					difficulty >= item._minimumDifficulty &&
					// And those powerups are enabled
					(
						!item._requireManaToSpawn || 
						(powerupSlotsEnabled && playerHasEmptyPowerupSlot)
						|| item._requireManaToSpawn && currentMana >= 1 && !playerIsUsingPowerUp && playerHasEmptyPowerupSlot
					)
					// And full mana state is factored in...
					&& (item._canSpawnWithFullMana || !(currentMana >= 1))
					// And can spawn in free slot combination if slots are enabled            
					&& (playerIsUsingPowerUp && item._canSpawnDuringPowerupUse || !playerIsUsingPowerUp)
					// And is mana pickup when the player doesn't have full mana...
                    && (!(currentMana >= 1) || (currentMana >= 1 && ((ObstaclePickup)item._obstaclePrefab)._pickupType != ItemType.PickupMana))
				));
			
			var enumerableValidPetTypes = validPetTypes;

			obstacleBinding = enumerableValidPetTypes.RandomElementByWeight(binding => GetFlagFactoredObstacleSpawnProbability(binding, difficulty, flags, hasAView));
		}

		else if (obstacleType == ObstacleType.Enemy)
		{
			// Enemies must be allowed by the mission; a ForceZombieNinja flag narrows the choice
			// to zombie ninjas.
			var enemies = _obstacleTypeToPrefabBindings
			.Where(item => item._obstacleType == obstacleType && difficulty >= item._minimumDifficulty && MissionManager.instance.IsAllowedEnemyType(((ObstacleEnemy)item._obstaclePrefab)._enemyType) && (!flags.Contains(ObstacleSpawnPointFlag.ForceZombieNinja) || (flags.Contains(ObstacleSpawnPointFlag.ForceZombieNinja) && ((ObstacleEnemy)item._obstaclePrefab)._enemyType == EnemyType.ZombieNinja))); 
			
			obstacleBinding = enemies.RandomElementByWeight(binding => GetFlagFactoredObstacleSpawnProbability(binding, difficulty, flags, hasAView));
		}
		else
		{
			var standardObstacles = _obstacleTypeToPrefabBindings.Where(item => item._obstacleType == obstacleType && difficulty >= item._minimumDifficulty); 
			
			obstacleBinding = standardObstacles.RandomElementByWeight(binding => GetFlagFactoredObstacleSpawnProbability(binding, difficulty, flags, hasAView));
		}

		// Every binding's factor rises by 0.2 on each call. The chosen one is then zeroed, which
		// lets bindings that were not picked grow relative to it.
		if (obstacleBinding != null)
		{
			var obstacleTypeToPrefabBindingsCount = _obstacleTypeToPrefabBindings.Length;
			for (int index = 0; index < obstacleTypeToPrefabBindingsCount; index++)
			{
				var binding = _obstacleTypeToPrefabBindings[index];
				binding.IncrementProbabilityFactor(0.2f);
			}

			obstacleBinding.ZeroProbabilityFactor();
			return obstacleBinding._obstaclePrefab;
		}
		else
		{
			var obstacleTypeToPrefabBindingsCount = _obstacleTypeToPrefabBindings.Length;
			for (int index = 0; index < obstacleTypeToPrefabBindingsCount; index++)
			{
				var binding = _obstacleTypeToPrefabBindings[index];
				binding.IncrementProbabilityFactor(0.2f);
			}
		}

		return null;
	}

	/// <summary>
	/// Matches by identifier across all areas; with no match it logs a warning and falls back to
	/// Castle.
	/// </summary>
	public LevelTileArea GetLevelTileAreaForCompoundLevelTile(CompoundLevelTile compoundLevelTileToMatch)
	{
		var levelAreaCompoundLevelTilesCount = _levelAreaCompoundLevelTiles.Length;
		for (int levelAreaIndex = 0; levelAreaIndex < levelAreaCompoundLevelTilesCount; levelAreaIndex++)
		{
			var levelAreaCompoundLevelTiles = _levelAreaCompoundLevelTiles[levelAreaIndex];
			var compoundLevelTilesCount = levelAreaCompoundLevelTiles._compoundLevelTiles.Length;
			for (int compoundLevelTileIndex = 0; compoundLevelTileIndex < compoundLevelTilesCount; compoundLevelTileIndex++)
			{
				CompoundLevelTile compoundLevelTile = levelAreaCompoundLevelTiles._compoundLevelTiles[compoundLevelTileIndex];
				if (compoundLevelTile._identifier == compoundLevelTileToMatch._identifier)
				{
					return levelAreaCompoundLevelTiles._levelTileArea;
				}
			}
		}
		Log.Warning(this, "Unable to find matching level tile area for compound level tile: {0}", compoundLevelTileToMatch._name);
		return LevelTileArea.Castle;
	}

	public LevelAreaCompoundLevelTiles GetLevelAreaCompoundLevelTilesForLevelTileArea(LevelTileArea levelTileArea)
	{
		if (_levelAreaCompoundLevelTiles == null)
		{
			return null;
		}
		var levelAreaCompoundLevelTilesCount = _levelAreaCompoundLevelTiles.Length;
		for (int levelAreaIndex = 0; levelAreaIndex < levelAreaCompoundLevelTilesCount; levelAreaIndex++)
		{
			var levelAreaCompoundLevelTiles = _levelAreaCompoundLevelTiles[levelAreaIndex];
			if (levelAreaCompoundLevelTiles._levelTileArea == levelTileArea)
			{
				return levelAreaCompoundLevelTiles;
			}
		}
		return null;
	}

	/// <summary>
	/// An area with no binding yields an empty track name.
	/// </summary>
	private string GetMusicTrackNameForLevelTileArea(LevelTileArea levelTileArea)
	{
		var binding = GetLevelAreaCompoundLevelTilesForLevelTileArea(levelTileArea);
		var ret = binding != null ? binding._levelTileAreaMusicTrackName : string.Empty;
		return ret;
	}

	public TutorialController.TutorialType CurrentTutorialType
	{
		get
		{
			return _currentTutorialType;
		}
	}

	public bool IsPositionBelowLevelTile(Vector3 position)
	{
		return IsPositionBelowLevelTile(position, true);
	}

	/// <summary>
	/// The tile is found along the z axis only. Its bounds are merged with the tile one unit behind
	/// its origin, so a position near a seam is tested against both. With no tile at all,
	/// resultOnNoTile is returned.
	/// </summary>
	public bool IsPositionBelowLevelTile(Vector3 position, bool resultOnNoTile)
	{
		var levelTile = FindLevelTileContainingPosition(position, Vector3.forward);
		if (levelTile == null)
		{
			return resultOnNoTile;
		}
		var levelTileBounds = levelTile.Bounds;
		var levelTilePrev = FindLevelTileContainingPosition((levelTile.transform.position - Vector3.forward), Vector3.forward);
		if (levelTilePrev != null) {
			levelTileBounds.Encapsulate (levelTilePrev.Bounds);
		}
		return position.y < levelTileBounds.min.y;
	}

	/// <summary>
	/// A zero axis mask tests full bounds; otherwise the mask limits the test, and the first
	/// matching active tile wins.
	/// </summary>
	private LevelTile FindLevelTileContainingPosition(Vector3 position, Vector3 axisMask)
	{
		LevelTile levelTile = null;
		if (axisMask == Vector3.zero)
		{
			levelTile = _levelTilesInstanceActive.Where(item => item.IsWithinBounds(position)).FirstOrDefault();
		}
		else
		{
			levelTile = _levelTilesInstanceActive.Where(item => item.IsWithinBounds(position, axisMask)).FirstOrDefault();
		}
		return levelTile;
	}

	public bool HasReachedCheckpointTile
	{
		get
		{
			return (_levelTileFilter != null && _levelTileFilter.HasReachedForceWarpTile);
		}
	}

	public bool HasReachedMissionCompleteCheckpointTile
	{
		get
		{
			return (_levelTileFilter != null && _levelTileFilter.HasReachedMissionCompleteForceWarpTile);
		}
	}

	public LevelTileArea CurrentLevelTileArea
	{
		get
		{
			return _levelTileFilter != null ? _levelTileFilter.CurrentLevelTileArea : LevelTileArea.None;
		}
	}

	private void EnpoolActiveLevelTiles()
	{
        foreach (LevelTile levelTile in _levelTilesInstanceActive)
        {
            levelTile.Hide();
		}
        _levelTilesInstanceActive.Clear();
	}

	/// <summary>
	/// Uses the mission's allowed areas if any, else every area except None and Tutorial. The
	/// current area is dropped only when more than one remains, so a single allowed area is always
	/// returned. The pick is also stored in _lastLevelTileArea.
	/// </summary>
	public LevelTileArea GetRandomLevelTileArea(LevelTileArea currentLevelTileArea)
	{
		Log.Debug(this, "GetRandomLevelTileArea(currentLevelTileArea: {0}, allowedLevelTileAreas: {1}", currentLevelTileArea, MissionManager.instance.AllowedLevelTileAreas.ToStringEx(true));

		// Build a list of usable level tile areas
		var levelTileAreas = new List<LevelTileArea>();

		// If specific ones are allowed add those...
		if (MissionManager.instance.AllowedLevelTileAreas.Count >= 1)
		{
			levelTileAreas.AddRange(MissionManager.instance.AllowedLevelTileAreas);
		}
		// Otherwise registering all areas except tutorial and none...
		else
		{
			foreach (LevelTileArea levelTileArea in System.Enum.GetValues(typeof(LevelTileArea)))
			{
				if (levelTileArea == LevelTileArea.None || levelTileArea == LevelTileArea.Tutorial)
				{
					continue;
				}
				levelTileAreas.Add(levelTileArea);
			}
		}

		// If more than one level area remove the current area
		if (levelTileAreas.Count > 1)
		{
			levelTileAreas.Remove(currentLevelTileArea);
		}

		Log.Debug(this, "Choosing from random level tile from {0}", levelTileAreas.ToStringEx(false));
		
		_lastLevelTileArea = levelTileAreas[Random.Range(0, levelTileAreas.Count)];
		
		// Pick a random level tile from the list
		return _lastLevelTileArea;
	}
	/// <summary>
	/// Unsubscribes from both events so the rebuild happens once per instance.
	/// </summary>
	private void SettingsUpdateManager_OnSettingsUpdated()
	{
		SettingsUpdateManager.OnSettingsUpdated -= SettingsUpdateManager_OnSettingsUpdated;
		SettingsUpdateManager.OnSettingsNotUpdated -= SettingsUpdateManager_OnSettingsUpdated;

		InstantiateObstacleSpawnRateCalculator();
	}

	/// <summary>
	/// A non-empty settings configuration is tried first; an invalid one falls back to the default
	/// text asset, and a missing asset leaves an empty string.
	/// </summary>
	private void InstantiateObstacleSpawnRateCalculator()
	{
		ObstacleSpawnRateCalculator obstacleSpawnRateCalculator = null;

		var spawnRateFormulaConfigurationJsonString = SettingsManager.GetString("SPAWN_RATE_CONFIGURATION");
		if (!string.IsNullOrEmpty(spawnRateFormulaConfigurationJsonString))
		{
			Log.Debug(this, "Loading spawn rate configuration from settings");
			obstacleSpawnRateCalculator = new ObstacleSpawnRateCalculator(spawnRateFormulaConfigurationJsonString);
			if (!obstacleSpawnRateCalculator.IsConfigurationValid)
			{
				Log.Error(this, "The spawn rate configuration in settings is invalid");
				obstacleSpawnRateCalculator = null;
			}
		}

		if (obstacleSpawnRateCalculator == null)
		{
			if (_defaultSpawnRateConfiguration == null)
			{
				Log.Error(this, "The spawn rate configuration file reference has not been set!");	
			}
			Log.Debug(this, "Loading spawn rate configuration from file");
			obstacleSpawnRateCalculator = new ObstacleSpawnRateCalculator(_defaultSpawnRateConfiguration == null ? string.Empty : _defaultSpawnRateConfiguration.text);
		}

		_obstacleSpawnRateCalculator = obstacleSpawnRateCalculator;
	}

	/// <summary>
	/// Pulls each binding's instance count from its pool at spaced positions, then marks the pool's
	/// instances available again. Mesh data is uploaded once per binding and once per shared mesh,
	/// progress is published in batches, and the spawn-rate calculator is ensured at the end.
	/// </summary>
	private IEnumerator PreloadObjects()
	{
		// Create some offset position so the objects instances are spawned
		// out of sight because they'll be instantly destroyed after spawning them
		Vector3 spawnPositionSpacing = new Vector3(0.0f, 0.0f, 2.0f);
		Vector3 spawnPositon = spawnPositionSpacing;
		int spawnCount = 0;

		// For progress indicator calculations
		float instancesSpawned = 0;
		float instancesRequired = 0;

		GameObject pooledInstance = null;

		// Only submit mesh data for bindings that are tagged to do so, checking the flag also prevents us
		// Calling uploadMeshData multiple times on the same mesh
		bool submitMeshData = true;

		// Keep a track of which shared meshes have been submitted (ids taken from GetInstanceID()).
		// Think this is actually in the unity docs somewhere, that if you have more than one
		// MeshFilter pointing at the same shared mesh then you shouldn't call uploadMeshData multiple times...
		List<int> alreadySubmittedSharedMeshes = new List<int>();
		
		// First count the total number of instances
		foreach (PoolableObjectPreloadBinding poolableObjectPreloadBinding in _poolableObjectPreloadBindings)
		{
			instancesRequired += poolableObjectPreloadBinding._instanceCount;
		}

		// Now activate them all
		foreach (PoolableObjectPreloadBinding poolableObjectPreloadBinding in _poolableObjectPreloadBindings)
		{
			ObjectPoolController.ObjectPool pool = ObjectPoolController._GetPool(poolableObjectPreloadBinding._poolableObjectPrefab);
			int instancesLeft = poolableObjectPreloadBinding._instanceCount;
			submitMeshData = poolableObjectPreloadBinding._submitMeshData;
			// The position is advanced before use, so instances sit at z 4, 6, 8 and so on. The
			// loop also stops early if the pool returns null.
			while (instancesLeft-- > 0 && (pooledInstance = pool.GetPooledInstance(spawnPositon += spawnPositionSpacing, Quaternion.identity)) != null)
			{
				instancesSpawned++;
				
				if (submitMeshData) {
				
					// Just do this once, perf porboblems ensue calling it multiple times!
					submitMeshData = false;
				
					Log.Debug(this, "Submitting mesh data for object: {0}", pooledInstance.name);
					MeshFilter[] meshFilters = pooledInstance.GetComponentsInChildren<MeshFilter>(true);
					foreach(MeshFilter meshFilter in meshFilters) {
						// Shared mesh instance IDs are tracked across bindings, so a mesh shared
						// by several prefabs is uploaded only once.
						if(!alreadySubmittedSharedMeshes.Contains(meshFilter.sharedMesh.GetInstanceID())) {
							Log.Debug(this, "Submitting mesh data for mesh: {0}", meshFilter.sharedMesh.name);
							// Passing false keeps the mesh readable on the CPU after the upload.
							meshFilter.sharedMesh.UploadMeshData(false);
							alreadySubmittedSharedMeshes.Add(meshFilter.sharedMesh.GetInstanceID());
						}
					}
				}
				
				// The post-increment test is true on every eleventh instance, which then updates
				// progress and waits for the end of the frame.
				if (spawnCount++ == 10)
				{
					ObjectPreloadProgress = Mathf.Clamp01(instancesSpawned / instancesRequired);
					spawnCount = 0;
					yield return new WaitForEndOfFrame();
				}
			}
			// Returns the spawned instances to the pool for later reuse.
			pool._SetAllAvailable();
		}

		if (_obstacleSpawnRateCalculator == null)
		{
			InstantiateObstacleSpawnRateCalculator();
		}

		// Just to tidy up, always indicate preloading is completed
		ObjectPreloadProgress = 1.0f;
	}

	public Dictionary<string, object> GetPlayerDeathAnalyticsData(Vector3 playerPosition)
	{
		return _levelTileFilter.GetPlayerDeathAnalyticsData(playerPosition);
	}
	
	
	/// <summary>
	/// Does nothing when lightmaps are disabled by the performance settings.
	/// </summary>
	public void LoadLightmapsAsync(CompoundLevelTile compoundLevelTile, int sceneLightmapIndex, int maxLightmaps) {
		if(!PerformanceManager.UseLightmaps) {
			return;
		}
		StartCoroutine(LoadLightmapsAsyncCoroutine(compoundLevelTile, sceneLightmapIndex, maxLightmaps));
	}
	
	private IEnumerator LoadLightmapsAsyncCoroutine(CompoundLevelTile compoundLevelTile, int sceneLightmapIndex, int maxLightmaps) {
		string lightmapsAssetPath = compoundLevelTile.GetLightmapAssetBundlePath();
		// A plain path gets a file scheme so WWW can load it; paths that already have a scheme are
		// kept.
		if (!lightmapsAssetPath.Contains ("://")) {
			lightmapsAssetPath = "file://" + lightmapsAssetPath;
		}
		
		Log.Debug(this, "Loading lightmap assets from AssetBundle at path {0}", lightmapsAssetPath);
		
		WWW www = new WWW(lightmapsAssetPath);
		float progressPreLoad = ObjectPreloadProgress;
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
		{
			Log.Error(this, "Failed to load lightmaps AssetBundle via www: {0}", www.error);
			ZensaLor.ActionUtils.TryCall(OnLightmapsLoadFailure, compoundLevelTile);
			yield break;
		}
		
		AssetBundle lightmapsAssetBundle = www.assetBundle;
		// Loads at most maxLightmaps textures. Example: scene index 4, count 3 and max 2 fill
		// slots 4 and 5.
		for(int i = 0; i < compoundLevelTile._lightmapCount; i++) {
			if(i == maxLightmaps) {
				break;
			}
			string lightmapAssetName = compoundLevelTile.GetLightmapAssetName(i);
			AssetBundleRequest assetBundleRequest = lightmapsAssetBundle.LoadAsync(lightmapAssetName, typeof(Texture2D));	
			Log.Debug(this, "Loading lightmap {0} into lightmap index {1}", lightmapAssetName, sceneLightmapIndex + i);
			yield return assetBundleRequest;
			Texture2D lightmap = assetBundleRequest.asset as Texture2D;
			
			// Assign the new lightmap to the lightmapFar texture - This is the lightmap data for objects that are a long way away
			LightmapData[] lightmaps = LightmapSettings.lightmaps;
			lightmaps[sceneLightmapIndex + i].lightmapFar = lightmap;
			LightmapSettings.lightmaps = lightmaps;

			Log.Debug(this, "Loaded lightmap {0} into lightmap index {1}", lightmapAssetName, sceneLightmapIndex + i);
		}
		// Passing false unloads the bundle but keeps the textures already loaded from it.
		lightmapsAssetBundle.Unload(false);
		
		ZensaLor.ActionUtils.TryCall(OnLightmapsLoadSuccess, compoundLevelTile);
	}

}
