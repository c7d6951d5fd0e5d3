// The level: endless streaming, tutorial track, obstacle placement, difficulty, enemies, pickups, doors, mega jump,
// rope, the level's triggers (instant death, tunnels, the secret warp zone);
// each test starts the Player's scenes and a run from the main menu as the game does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    static void StartRun(bool keepTutorials = false, bool testersHitPoints = false)
    {
        StartUntilSplashHides();
        TutorialController.instance.IsEnabled = keepTutorials;
        if (testersHitPoints) Program.Run("set PlayerController._vitality._hitPointsMax 30"); // so that enemies do not end the run first
        Engine.Exceptions.Clear();
        GameStatus.instance.StartGame();
        Engine.RunFrames(2);
    }

    static List<T> Active<T>() where T : Component
    {
        return Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(o => o.gameObject.activeInHierarchy).ToList();
    }

    static float PlayerZ { get { return PlayerController.instance.transform.position.z; } }

    static int Statistic(StatisticType type)
    {
        return StatisticsManager.instance.GetStatistic(type, StatisticStoreType.Current);
    }

    [Fact]
    public void EndlessStreaming_LaysTilesAheadAndPoolsThePassedOnes()
    {
        OnMain(() =>
        {
            StartRun();
            Engine.RunSeconds(8);
            List<LevelTile> tiles = Active<LevelTile>();
            Assert.True(tiles.Max(t => t.GetLevelTileEndPosition(t.transform.position).z) - PlayerZ >= LevelGenerator.instance._generateToBlockDistance * LevelBlockUtils.LEVEL_BLOCK_DEPTH);
            Assert.All(tiles, t => Assert.True(PlayerZ - t.GetLevelTileEndPosition(t.transform.position).z < LevelGenerator.instance._removePastBlockDistance * LevelBlockUtils.LEVEL_BLOCK_DEPTH));
            Assert.DoesNotContain(tiles, t => t.transform.position.z == 0f);
            Assert.Equal(LevelTileArea.Castle, LevelGenerator.instance.CurrentLevelTileArea);
            Assert.Equal("MusicCastle", AudioController.Instance.CurrentMusic);
            Assert.Equal(new Color(0.2f, 0.2f, 0.3f, 1f), RenderSettings.fogColor);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void TutorialTrack_IsLaidWhileTutorialsRemain()
    {
        OnMain(() =>
        {
            StartRun(true);
            Assert.Equal(LevelTileArea.Tutorial, LevelGenerator.instance.CurrentLevelTileArea);
            Assert.Equal("MusicTutorial", AudioController.Instance.CurrentMusic);
        });
    }

    [Fact]
    public void ObstaclePlacement_SpendsTheSpawnBudgetOnPooledObstacles()
    {
        OnMain(() =>
        {
            StartRun();
            Engine.RunSeconds(6);
            Assert.Equal(9, LevelGenerator.instance.ObstacleSpawnRateCalculator.GetSpawnRate(ObstacleType.PickupCoin, 3f));
            Assert.True(ObstaclePlacementManager.CoinsSpawnedThisSequence > 0);
            Assert.True(ObstaclePlacementManager.EnemiesSpawnedThisSequence > 0);
            Assert.NotEmpty(Active<ObstaclePickupCoin>());
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void SpawnRateConfiguration_ASavedConfigurationSetsTheRunsRates_AnInvalidOneFallsBackToTheFile()
    {
        OnMain(() =>
        {
            // a configuration in the settings (as a settings update leaves it) with no coins: the run places enemies and no coin
            // (counted as placed: the runner may have passed or killed them by now)
            PlayerPrefs.SetString("SPAWN_RATE_CONFIGURATION", "{\"Default\": {\"Enemy\": \"[blockDepth]\", \"PickupCoin\": \"0\", \"PickupPowerup\": \"0\"}}");
            PlayerPrefs.Save();
            StartRun();
            Engine.RunSeconds(6);
            Assert.True(ObstaclePlacementManager.EnemiesSpawnedThisSequence > 0);
            Assert.Equal(0, ObstaclePlacementManager.CoinsSpawnedThisSequence);

            // a formula that does not parse, saved for the next start: the file's configuration, with its coins
            SettingsManager.SetString("SPAWN_RATE_CONFIGURATION", "{\"Default\": {\"Enemy\": \"[blockDepth] *\", \"PickupCoin\": \"0\"}}");
            SettingsManager.Save();
            NewProcess();
            StartRun();
            Engine.RunSeconds(6);
            Assert.True(ObstaclePlacementManager.CoinsSpawnedThisSequence > 0);
        });
    }

    [Fact]
    public void ManaPickup_IsSwappedWhenManaIsFull()
    {
        OnMain(() =>
        {
            StartRun(testersHitPoints: true);
            ObstaclePickupMana mana = null;
            for (int i = 0; i < 240 && mana == null; i++)
            {
                Engine.RunSeconds(0.5f);
                mana = Active<ObstaclePickupMana>().FirstOrDefault(m => m.transform.position.z > PlayerZ + 20f);
            }
            Assert.NotNull(mana);
            PlayerController.instance.GiveMana(PlayerController.instance.ManaPointsMax); // the runner's mana filled, as pickups and kills fill it
            Engine.RunSeconds(0.5f);
            Assert.False(mana.gameObject.activeInHierarchy);
        });
    }

    [Fact]
    public void Difficulty_RisesLinearlyWithTime_FromTheStartDifficulty()
    {
        OnMain(() =>
        {
            // the run's flow with its Perlin noise turned off (no run can tell the slow rise from the noise's walk): 0.45 a second
            // of 100, from zero or from the mission's start difficulty up to 1
            Program.Start();
            DifficultyFlow fromZero = new DifficultyFlowLinearPerlin(0f, .45f, 0f);
            DifficultyFlow fromHalf = new DifficultyFlowLinearPerlin(.5f, .45f, 0f);
            for (int frame = 0; frame < 600; frame++)
            {
                Engine.RunFrames(1);
                fromZero.LateUpdate();
                fromHalf.LateUpdate();
            }
            Assert.Equal(.045f, fromZero.Difficulty, 3);
            Assert.Equal(.5f + .5f * .045f, fromHalf.Difficulty, 3);
        });
    }

    [Fact]
    public void Enemy_KilledByTheSword_IsCountedAndLeavesTheScene()
    {
        OnMain(() =>
        {
            StartRun();
            Engine.RunSeconds(1);
            Obstacle prefab = LevelGenerator.instance._obstacleTypeToPrefabBindings.First(b => b._obstaclePrefab.GetType() == typeof(ObstacleEnemy))._obstaclePrefab;
            ObstacleEnemy enemy = ObjectPoolController.Instantiate(prefab.gameObject, new Vector3(0f, 0f, PlayerZ + 20f), Quaternion.identity).GetComponent<ObstacleEnemy>();
            Engine.RunFrames(2);
            int killed = Statistic(StatisticType.EnemyKilled);
            List<Obstacle> hidden = new List<Obstacle>();
            Obstacle.OnObstacleHidden += hidden.Add;
            AttackHit hit = AttackHit.NewAttack(enemy, PlayerController.instance, AttackIdGenerator.GetNextAttackId(), AttackType.SwordSwing, ItemType.WeaponKatana, 1f, 1f, 1f);
            Assert.True(hit.IsKillHit);
            Assert.Equal(killed + 1, Statistic(StatisticType.EnemyKilled)); // counted at once (the body may then knock another down)
            Engine.RunSeconds(6);
            Obstacle.OnObstacleHidden -= hidden.Add;
            Assert.Contains(enemy, hidden);
        });
    }

    [Fact]
    public void Pickups_AreCollectedOnContactAndLeaveTheScene()
    {
        OnMain(() =>
        {
            StartRun();
            Engine.RunSeconds(1);
            ObstaclePickupCoin coin = Active<ObstaclePickupCoin>().Where(c => c.transform.position.z > PlayerZ + 3f).OrderBy(c => c.transform.position.z).First();
            coin.transform.position = PlayerController.instance.transform.position + new Vector3(0f, 1f, 4f);
            // the collected coin goes back to the pool, which may place it again further on: watch for it leaving
            for (int i = 0; i < 120 && coin.gameObject.activeInHierarchy; i++) Engine.Step();
            Assert.False(coin.gameObject.activeInHierarchy);
            Assert.True(Statistic(StatisticType.PickedUpCoin) >= 1);

            // an enemy knocked back by the sword and the runner meet a coin in the same step: it counts once
            ObstacleEnemy enemy = Place<ObstacleEnemy>(0f, 4f);
            Program.Run("tap 1000 360");
            for (int i = 0; i < 60 && !enemy.IsBeingKnockedBackDeath && !enemy.IsBeingKnockedBackRecoil; i++) Engine.Step();
            coin = Active<ObstaclePickupCoin>().Where(c => c.transform.position.z > PlayerZ + 3f).First();
            enemy.transform.position = coin.transform.position = PlayerController.instance.transform.position + Vector3.up;
            int coins = Statistic(StatisticType.PickedUpCoin);
            Engine.Step();
            Assert.Equal(coins + 1, Statistic(StatisticType.PickedUpCoin));
        });
    }

    // One of the level's own obstacles (a fixed one of a tile, or an enemy or pickup prefab), placed across the run ahead of the runner.
    static T Place<T>(float x, float ahead) where T : Obstacle
    {
        Obstacle prefab = LevelGenerator.instance._levelAreaCompoundLevelTiles.SelectMany(a => a._compoundLevelTiles).SelectMany(c => c._levelTileBindings)
            .SelectMany(b => b._obstacleFixedBindings ?? new ObstacleFixedBinding[0]).Select(f => (Obstacle)f._obstacleFixedPrefab)
            .Concat(LevelGenerator.instance._obstacleTypeToPrefabBindings.Select(b => b._obstaclePrefab)).First(o => o.GetType() == typeof(T));
        return ObjectPoolController.Instantiate(prefab.gameObject, new Vector3(x, 0f, PlayerZ + ahead), prefab.transform.rotation).GetComponent<T>();
    }

    [Fact]
    public void Door_SmashedByADragonDash_OpensAndIsReported()
    {
        OnMain(() =>
        {
            StartRun();
            PurchaseManager.instance.SetIsPurchased(ItemType.SkillDragonDashAttack);
            PurchaseManager.OnTryPurchase(ItemType.SkillDragonDashAttack, true);
            Program.Run("tilt 0.6"); // the runner keeps to the side, beyond the sword's reach of the door's middle
            ObstacleFixedDoor door = Place<ObstacleFixedDoor>(0f, 9f);
            List<ObjectTag> smashedBy = new List<ObjectTag>();
            DoorController.OnDoorSmashed += smashedBy.Add;
            Program.Run("hold 1000 360 0.4");
            // until the door stands open (once passed, the level may take it from the pool again, closed, further on)
            for (int i = 0; i < 180 && door._doorController.State != DoorController.DoorState.Opened; i++) Engine.Step();
            DoorController.OnDoorSmashed -= smashedBy.Add;
            Assert.Equal(DoorController.DoorState.Opened, door._doorController.State);
            Assert.Equal(new[] { ObjectTag.Player }, smashedBy);
            Assert.Equal(1, Statistic(StatisticType.DoorSmashedByPlayer));
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Door_SwingAtItWhileClosed_ScoresNothing()
    {
        OnMain(() =>
        {
            StartRun();
            ObstacleFixedDoor door = Place<ObstacleFixedDoor>(0f, 4f);
            List<AttackHit> hits = new List<AttackHit>();
            AttackHit.OnAttackHit += hits.Add;
            Program.Run("tap 1000 360");
            Engine.RunSeconds(0.5f);
            AttackHit.OnAttackHit -= hits.Add;
            Assert.True(PlayerZ > door.transform.position.z);
            Assert.Equal(DoorController.DoorState.Closed, door._doorController.State);
            Assert.DoesNotContain(hits, h => h.Receiver == (IAttackHitReceiver)door);
        });
    }

    [Fact]
    public void Enemies_SenseTheRunnerAndAttackIt()
    {
        OnMain(() =>
        {
            StartRun();
            // a level enemy's hit leaves the runner unattackable for a moment: the three are placed again further on if one missed it
            string[] attacks = { "MolotovThrow", "ZombieNinjaJumpLaunch", "ZombieSamuraiSwordSwingActual" };
            for (int attempt = 0; attempt < 3 && !attacks.All(AudioController.Instance.PlayedAudioIDs.Contains); attempt++)
            {
                Place<ObstacleEnemyDrunkMolotov>(-2f, 36f);
                Place<ObstacleEnemyNinjaJumper>(0f, 36f);
                Place<ObstacleEnemySamuraiArmed>(2f, 36f);
                Engine.RunSeconds(3.5f);
            }
            Assert.All(attacks, attack => Assert.Contains(attack, AudioController.Instance.PlayedAudioIDs));
        });
    }

    [Fact]
    public void MegaJump_LiftsTheRunner()
    {
        OnMain(() =>
        {
            StartRun();
            Place<ObstacleFixedMegaJump>(0f, 6f);
            float highest = 0f;
            for (int frame = 0; frame < 120; frame++)
            {
                Engine.RunFrames(1);
                highest = Mathf.Max(highest, PlayerController.instance.transform.position.y);
            }
            Assert.InRange(highest, 10f, 14f);
            Assert.True(Statistic(StatisticType.PlayerMegaJumped) >= 1);
        });
    }

    [Fact]
    public void TightRope_IsWalked()
    {
        OnMain(() =>
        {
            StartRun();
            Place<ObstacleFixedTightRope>(0f, 6f);
            int framesOnTheRope = 0;
            for (int frame = 0; frame < 180; frame++)
            {
                Engine.RunFrames(1);
                if (Mathf.Abs(PlayerController.instance.transform.position.y - 2f) < 0.2f) framesOnTheRope++; // at the rope's height
            }
            Assert.True(framesOnTheRope > 60);
            Assert.True(Statistic(StatisticType.TightRopeWalkComplete) >= 1);
        });
    }

    [Fact]
    public void InstantDeath_AFallIntoTheWaterPitEndsTheRun()
    {
        OnMain(() =>
        {
            StartRun(testersHitPoints: true);
            List<StatisticType> deaths = new List<StatisticType>();
            PlayerController.OnDied += deaths.Add;
            for (int i = 0; i < 300 && deaths.Count == 0; i++) Engine.RunSeconds(1);
            PlayerController.OnDied -= deaths.Add;
            Assert.Equal(new[] { StatisticType.PlayerDeathByInstantKillTriggerWater }, deaths);
            Assert.Equal("castle-pit", PlayerController.instance.PlayerDeathAnalyticsData["DeathTileId"]);
            Engine.RunSeconds(2);
            Assert.False(GameStatus.instance.IsGamePlaying);
        });
    }

    [Fact]
    public void Tunnel_TheCameraFramesTheTunnelAndTheDefaultViewAfterIt()
    {
        OnMain(() =>
        {
            Vector3 tunnel = new Vector3(0f, 0.5f, 4f);
            StartRun(testersHitPoints: true);
            Assert.True(Vector3.Distance(tunnel, CameraFollow.instance.ViewingOffset) < 0.01f); // the landing tunnel
            Engine.RunSeconds(1f);
            Assert.True(Vector3.Distance(new Vector3(0f, 2.1f, 5f), CameraFollow.instance.ViewingOffset) < 0.01f); // the default view
            // a mid-run tunnel comes when the random level lays one; a fall into the water pit ends the run first at times: another
            BoxCollider trigger = null;
            for (int i = 0; i < 3600 && trigger == null; i++, Engine.Step())
            {
                if (!GameStatus.instance.IsGamePlaying) PlayAgain();
                trigger = Active<BoxCollider>().FirstOrDefault(b => b.name == "Tunnel" && b.bounds.Contains(PlayerController.instance.transform.position));
            }
            Assert.NotNull(trigger);
            Engine.RunSeconds(0.5f);
            Assert.True(Vector3.Distance(tunnel, CameraFollow.instance.ViewingOffset) < 0.01f);
            while (trigger.bounds.max.z > PlayerZ - 1f) Engine.Step();
            Engine.RunSeconds(0.5f);
            Assert.True(Vector3.Distance(tunnel, CameraFollow.instance.ViewingOffset) > 1f); // the view after the tunnel
        });
    }

    [Fact]
    public void SecretWarpZone_TheAlcoveAtTheEdgeTakesTheRunnerToTheSecretArea()
    {
        OnMain(() =>
        {
            StartRun(testersHitPoints: true);
            Input.SetAcceleration(new Vector3(0.6f, 0f, 0f));
            // the alcove comes when the random level lays one; a fall into the water pit ends the run first at times: another
            for (int i = 0; i < 1200 && LevelGenerator.instance.CurrentLevelTileArea != LevelTileArea.Secret; i++)
            {
                if (!GameStatus.instance.IsGamePlaying) PlayAgain();
                Engine.RunSeconds(0.1f);
            }
            Input.SetAcceleration(Vector3.zero);
            Assert.Equal(LevelTileArea.Secret, LevelGenerator.instance.CurrentLevelTileArea);
            Assert.True(PlayerZ < 12f); // the runner starts the secret area from its landing
        });
    }
}
