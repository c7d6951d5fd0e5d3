// Player part of scene 1: the runner (CharacterController, PlayerController, PowerupManager, WeaponManager, sword attacks, tilt,
// presentation helpers), the tap/combo input, the follow camera and the particle effect manager with its pooled effect prefabs.
using System;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The sword configurations are built one per entry, in this order. Each entry gets a node
    /// named after the weapon and a second node with "Trail" appended.
    /// </summary>
    static readonly ItemType[] Weapons = { ItemType.WeaponKatana, ItemType.WeaponSamuraiSword, ItemType.WeaponAxe, ItemType.WeaponDeflector, ItemType.WeaponDasher, ItemType.WeaponSoulDrainer };

    /// <summary>
    /// Builds in this order: input, runner, camera and then particle effects. An object named
    /// "ObstacleCleaner" must already exist, because its transform is read without a null check.
    /// </summary>
    static partial void BuildPlayer()
    {
        GameObject input = new GameObject("Input");
        TapInput tapInput = input.AddComponent<TapInput>();
        // Set to an empty array rather than null, as a serialized field would hold, so code that
        // reads it finds no zones.
        tapInput._touchDeadZones = new Rect[0];
        MenuPageHUD hud = PageNamed<MenuPageHUD>("HUD");
        // Inactive children are searched too. With no HUD page the powerup buttons stay unset. A
        // HUD with no PowerupButtonController makes [0] throw.
        PowerupButtonController powerupButtons = hud != null ? hud.GetComponentsInChildren<PowerupButtonController>(true)[0] : null;
        if (powerupButtons != null)
        {
            tapInput._buttonPowerup1 = powerupButtons._buttonPowerup1;
            tapInput._buttonPowerup2 = powerupButtons._buttonPowerup2;
            tapInput._buttonPowerup3 = powerupButtons._buttonPowerup3;
        }
        input.AddComponent<ComboInput>();

        GameObject player = new GameObject("Player");
        player.tag = "Player";
        CharacterController characterController = player.AddComponent<CharacterController>();
        characterController.center = new Vector3(0f, 1f, 0f);
        // The shoulders node sits 1.6 m above the runner's pivot.
        player.AddComponent<PlayerController>()._shoulders = Node(player, "Shoulders", new Vector3(0f, 1.6f, 0f)).transform;
        player.AddComponent<PlayerTriggerExit>();
        player.AddComponent<RunnerLog>();
        // Both ranges are centred 1 m up. Enemies hear from 30 m and see from 20 m.
        Range(player, "ColliderAudibleRange", 30f);
        Range(player, "ColliderVisibleRange", 20f);

        GameObject model = Node(player, "Model", Vector3.zero);
        TiltInput tilt = model.AddComponent<TiltInput>();
        // The accelerometer range runs from 0.1 to 0.6, with the tilt acceleration capped at 8.
        tilt._accelerometerRange = new Vector2(0.1f, 0.6f);
        tilt._tiltMaxAcceleration = 8f;
        model.AddComponent<Animation>();
        CharacterEventAnimator animator = model.AddComponent<CharacterEventAnimator>();
        animator._target = model.GetComponent<Animation>();
        // There is one binding per value of the CharacterEvent enum. Each has its own 0.5 s clip
        // named "Hiro" followed by the event name.
        animator._characterEventBindings = Array.ConvertAll((CharacterEventAnimator.CharacterEvent[])Enum.GetValues(typeof(CharacterEventAnimator.CharacterEvent)),
            e => new CharacterEventAnimator.CharacterEventBinding { _characterEvent = e, _animationClip = new AnimationClip { name = "Hiro" + e, length = 0.5f } });
        model.AddComponent<FootstepAudioPlayer>()._fallbackSoundName = "HiroFootstep";
        InvincibilityTimer invincibility = model.AddComponent<InvincibilityTimer>();
        invincibility._flashOpacity = false;

        // WeaponManager is added and given its pickup prefab in one step, then fetched back for
        // the other fields.
        player.AddComponent<WeaponManager>()._swordPickupPrefab = SamuraiSwordPickup();
        WeaponManager weapons = player.GetComponent<WeaponManager>();
        weapons._dasherDragonDashParticleSystem = Node(player, "DasherDragonDash", Vector3.zero).AddComponent<ParticleSystem>();
        weapons._dragonDashPowerballHand = Node(player, "PowerballHand", new Vector3(0.5f, 1.2f, 0.5f)).transform;
        weapons._dragonDashPowerballSword = Node(player, "PowerballSword", new Vector3(0.5f, 1.2f, 1.5f)).transform;
        // The swords sit under Model with two parents. The sheathed parent is on the back at (0,
        // 1.4, -0.3) and the unsheathed one is in the hand at (0.4, 1, 0.3).
        SwordController swords = Node(model, "Swords", Vector3.zero).AddComponent<SwordController>();
        swords._swordParentSheethed = Node(model, "Back", new Vector3(0f, 1.4f, -0.3f)).transform;
        swords._swordParentUnsheethed = Node(model, "Hand", new Vector3(0.4f, 1f, 0.3f)).transform;
        swords._swordConfigurations = Array.ConvertAll(Weapons, w => new SwordController.SwordConfiguration
        {
            _weapon = w,
            _sword = Node(swords.gameObject, w.ToString(), Vector3.zero),
            _meleeWeaponTrail = Node(swords.gameObject, w + "Trail", Vector3.zero).AddComponent<MeleeWeaponTrail>(),
            _swordPositionSheethed = new SwordController.SwordPosition(),
            _swordPositionUnsheethed = new SwordController.SwordPosition(),
        });
        // _swordController is a non-public instance field, so it can only be set by reflection.
        // Renaming it makes GetField return null and the SetValue call throw.
        typeof(WeaponManager).GetField("_swordController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(weapons, swords);
        // The model's Animation holds the event clips; each sword's trail emits while an attack clip plays.
        foreach (CharacterEventAnimator.CharacterEventBinding b in animator._characterEventBindings) animator._target.AddClip(b._animationClip, b._animationClip.name);
        foreach (SwordController.SwordConfiguration c in swords._swordConfigurations)
        {
            MeleeWeaponTrailActivator trail = c._meleeWeaponTrail.gameObject.AddComponent<MeleeWeaponTrailActivator>();
            trail._target = c._meleeWeaponTrail;
            trail._source = animator._target;
            // Each trail takes the bindings whose event name starts with "Attack". These are the
            // same clip objects the animator's bindings hold and that were added to the model's
            // Animation.
            trail._trailAnimations = Array.ConvertAll(Array.FindAll(animator._characterEventBindings, b => b._characterEvent.ToString().StartsWith("Attack")), b => new MeleeWeaponTrailActivator.TrailAnimation { _animationClip = b._animationClip });
        }

        SwordAttackCollider swordAttack = player.AddComponent<SwordAttackCollider>();
        // The arguments are hit points, duration, range and sector. For example, HammerChop deals
        // 4 points over 0.4 s out to 5 m. Every attack uses the North sector.
        swordAttack._attackTypeConfigs = new[]
        {
            Attack(AttackType.SwordSwing, 1f, 0.4f, 3f, StrikeSector.North),
            Attack(AttackType.WallJumpAttack, 2f, 0.5f, 3.5f, StrikeSector.North),
            Attack(AttackType.Uppercut, 2f, 0.6f, 3f, StrikeSector.North),
            Attack(AttackType.Chop360, 2f, 0.6f, 3f, StrikeSector.North),
            Attack(AttackType.Uppercut360, 3f, 0.6f, 3.5f, StrikeSector.North),
            Attack(AttackType.HammerChop, 4f, 0.4f, 5f, StrikeSector.North),
            Attack(AttackType.DragonDash, 4f, 0.6f, 3f, StrikeSector.North),
        };

        PowerupManager powerups = player.AddComponent<PowerupManager>();
        GameObject shield = Node(player, "InvincibilityShield", new Vector3(0f, 1f, 0f));
        shield.AddComponent<SphereCollider>().isTrigger = true;
        powerups._invincibilityShieldCollider = shield.AddComponent<InvincibilityShieldCollider>();
        GameObject shieldMagnet = Node(shield, "InvincibilityShieldMagnet", Vector3.zero);
        shieldMagnet.tag = "ColliderInvincibilityShieldMagnet";
        powerups._invincibilityShieldCollider._colliderInvincibilityShieldMagnet = shieldMagnet.AddComponent<SphereCollider>();
        shieldMagnet.GetComponent<SphereCollider>().isTrigger = true;
        GameObject magnet = Node(player, "PickupMagnet", new Vector3(0f, 1f, 0f));
        magnet.tag = "ColliderPickupMagnet";
        magnet.AddComponent<SphereCollider>().isTrigger = true;
        powerups._pickupMagnetCollider = magnet.AddComponent<PickupMagnetCollider>();
        // Both colliders are wired while active and switched off only afterwards, so the runner
        // starts with no shield and no magnet.
        shield.SetActive(false);
        magnet.SetActive(false);

        GameObject camera = new GameObject("CameraFollow");
        CameraFollow follow = camera.AddComponent<CameraFollow>();
        follow._obstacleCleaner = GameObject.Find("ObstacleCleaner").transform;
        // Only Tunnel and Stairs are tied to trigger tags. Default, Jumping and PlayerDie carry
        // ObjectTag.None.
        follow._followConfigs = new[]
        {
            Follow("Default", ObjectTag.None, new Vector3(23f, 0f, 0f), new Vector3(0f, 2.1f, 5f)),
            Follow("Tunnel", ObjectTag.TriggerTunnel, new Vector3(10f, 0f, 0f), new Vector3(0f, 0.5f, 4f)),
            Follow("Stairs", ObjectTag.TriggerStairs, new Vector3(30f, 0f, 0f), new Vector3(0f, 3f, 5f)),
            Follow("Jumping", ObjectTag.None, new Vector3(20f, 0f, 0f), new Vector3(0f, 2.5f, 6f)),
            Follow("PlayerDie", ObjectTag.None, new Vector3(40f, 0f, 0f), new Vector3(0f, 4f, 6f)),
        };
        GameObject lens = Node(camera, "Camera", Vector3.zero);
        // The lens is a child of the follow object and carries the MainCamera tag, which is what
        // Camera.main looks up.
        lens.tag = "MainCamera";
        lens.AddComponent<Camera>();

        BuildParticleEffects();
    }

    static void BuildParticleEffects()
    {
        ParticleEffectManager manager = new GameObject("ParticleEffectManager").AddComponent<ParticleEffectManager>();
        // Each config pairs an effect name with its sound, where null means no sound. Several
        // effects share one sound, such as the three bomb explosions that all use "ExplosionBomb".
        manager._particleEffectConfigs = new[]
        {
            Effect<ParticleEffectPowerupFireball>("PowerupFireball", "PowerupFireballThrow"),
            Effect<ParticleEffectPowerupBomb>("PowerupBomb", "PowerupBombThrow"),
            Effect<ParticleEffectPowerupMolotov>("PowerupMolotov", "MolotovThrow"),
            Effect<ParticleEffectDragonDashPowerBall>("DragonDashPowerBall", "DragonDashCharge"),
            Effect<ParticleEffectMana>("ManaParticles", null),
            Effect<ParticleEffectShuriken>("ExplosionFireballSmall", "ExplosionFireball"),
            Effect<ParticleEffectShuriken>("ExplosionFireballLarge", "ExplosionFireball"),
            Effect<ParticleEffectShuriken>("ExplosionBombSmall", "ExplosionBomb"),
            Effect<ParticleEffectShuriken>("ExplosionBombMedium", "ExplosionBomb"),
            Effect<ParticleEffectShuriken>("ExplosionBombLarge", "ExplosionBomb"),
            Effect<ParticleEffectShuriken>("WaterSplash", "WaterSplash"),
            Effect<ParticleEffectShuriken>("LavaSplash", "LavaSplash"),
            Effect<ParticleEffectShuriken>("SwordDisarm", "SwordDisarm"),
            Effect<ParticleEffectShuriken>("MissionTaskCompleteBlood", null),
            Effect<ParticleEffectShuriken>("ZombieHit", "ZombieHit"),
            Effect<ParticleEffectShuriken>("ZombieHitCombo", "ZombieHit"),
            Effect<ParticleEffectShuriken>("ZombieHitComboKill", "ZombieHitKill"),
            Effect<ParticleEffectShuriken>("ZombieSpikeImpale", "ZombieSpikeImpale"),
            Effect<ParticleEffectShuriken>("ZombieSwordHit", "ZombieSwordHit"),
            Effect<ParticleEffectShuriken>("ZombieSwordHitCombo", "ZombieSwordHit"),
            Effect<ParticleEffectShuriken>("ZombieSwordHitComboKill", "ZombieSwordHitKill"),
            Effect<ParticleEffectShuriken>("ZombieSwordHitComboLarge", "ZombieSwordHit"),
            Effect<ParticleEffectShuriken>("ZombieSwordHitComboKillLarge", "ZombieSwordHitKill"),
            Effect<ParticleEffectShuriken>("ZombieUppercutHit", "ZombieSwordHit"),
            Effect<ParticleEffectShuriken>("ZombieGibbedSmall", "ZombieGibbed"),
            Effect<ParticleEffectLegacy>("RaftSplashWater", "WaterSplash"),
            Effect<ParticleEffectLegacy>("RaftSplashLava", "LavaSplash"),
            Effect<ParticleEffectLog>("DoorSmash", "DoorSmash"),
            Effect<ParticleEffectShuriken>("DoorOpen", "DoorOpen"),
        };
        // A smashed door's log falls after a moment (a splash if it falls into water or lava) and stays until the run ends.
        GameObject log = Array.Find(manager._particleEffectConfigs, c => c._name == "DoorSmash")._prefab.gameObject;
        // The log is found by _name, so "DoorSmash" must stay in the list or Array.Find returns
        // null. Its Rigidbody and its 2 × 0.3 × 0.3 box are added to the prefab itself.
        log.AddComponent<Rigidbody>();
        log.AddComponent<BoxCollider>().size = new Vector3(2f, 0.3f, 0.3f);
    }

    static ParticleEffectManager.ParticleEffectConfig Effect<T>(string name, string sound) where T : ParticleEffect
    {
        GameObject prefab = Prefab.Create(name);
        prefab.AddComponent<ParticleSystem>();
        // Each prefab gets a new Material of its own on the "Particles/Additive" shader. The
        // effect component T is added last and stored as the config's prefab.
        prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));
        return new ParticleEffectManager.ParticleEffectConfig { _name = name, _soundName = sound, _prefab = prefab.AddComponent<T>() };
    }

    static GameObject Node(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        // The parent is set before the local position, so the position is measured from the new
        // parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    // A trigger about the runner by which the enemies hear or see it; on Ignore Raycast, so that no ray stops at it.
    static void Range(GameObject player, string tag, float radius)
    {
        GameObject range = Node(player, tag, new Vector3(0f, 1f, 0f));
        // The node's name and its tag are both the given string, so that tag has to exist.
        range.tag = tag;
        range.layer = LayerMask.NameToLayer("Ignore Raycast");
        SphereCollider sphere = range.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = radius;
    }

    static AttackTypeConfig Attack(AttackType attackType, float hitPoints, float duration, float range, StrikeSector sector)
    {
        return new AttackTypeConfig { _attackType = attackType, _hitPoints = hitPoints, _duration = duration, _range = range, _strikeSector = sector };
    }

    static CameraFollow.FollowConfig Follow(string name, ObjectTag trigger, Vector3 angle, Vector3 offset)
    {
        return new CameraFollow.FollowConfig { _name = name, _triggerType = trigger, _viewingAngle = angle, _viewingOffset = offset };
    }
}

// The start's log of the runner's moves (the game's own PlayerController logs are switched off by LoggableClassTypes): a line for each
// door the runner smashes, rope walked and mega jump, with the runner's position, and for each landing from higher than a jump.
public class RunnerLog : MonoBehaviour
{
    /// <summary>
    /// Only these three statistics get a log line, and every other statistic update is ignored.
    /// </summary>
    static readonly StatisticType[] Shown = { StatisticType.DoorSmashedByPlayer, StatisticType.TightRopeWalkComplete, StatisticType.PlayerMegaJumped };

    void OnEnable()
    {
        // Subscribes on enable and unsubscribes on disable, so a disabled or destroyed runner
        // leaves no handler on the static events.
        StatisticsManager.OnStatisticsUpdated += Updated;
        PlayerController.OnGrounded += Grounded;
    }

    void OnDisable()
    {
        StatisticsManager.OnStatisticsUpdated -= Updated;
        PlayerController.OnGrounded -= Grounded;
    }

    void Updated(StatisticType[] types)
    {
        // Logs each listed statistic in the update with its current-run value, read from the
        // manager's instance.
        foreach (StatisticType type in types)
            if (Array.IndexOf(Shown, type) >= 0)
                Debug.Log("Runner: " + type + " (" + StatisticsManager.instance.GetStatistic(type, StatisticStoreType.Current) + " this run) at " + transform.position);
    }

    void Grounded(float fallDistance)
    {
        // The threshold is the jump height plus 1 m. For example, with a _jumpHeight of 3,
        // landings from above 4 m are logged and a landing from exactly 4 m is not.
        if (fallDistance > PlayerController.instance._jumpHeight + 1f) Debug.Log("Runner: landed from " + fallDistance.ToString("0.0") + " m up at " + transform.position);
    }
}
