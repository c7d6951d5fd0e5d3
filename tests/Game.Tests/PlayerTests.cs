// Player: taps, combos, tilt, combat, weapons, powerups, camera and particle effects during a game started from the Player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives a running player through the real game loop. Each test starts a run, then feeds touches,
/// tilt or direct AttackHit calls and checks the player state, HUD and static events that follow.
/// Tap sends a Began, Stationary and Ended touch one frame apart, with a real-time sleep for holds,
/// and Pause puts a real-time gap between gestures. PlaceTarget sets a trigger-collider Target at
/// an offset from the runner so the sword can find it. Handlers are subscribed to the static events
/// inside each test and collect what fires.
/// </summary>
public class PlayerTests : GameTest
{
    /// <summary>
    /// Screen x positions for Tap, whose y is fixed at 360. The first test shows that a tap at Left
    /// starts a jump and a tap at Right an attack.
    /// </summary>
    const float Left = 200f, Right = 1000f;

    // A target standing in the level: the player's sword finds it by its collider, as it finds an enemy.
    class Target : MonoBehaviour, IAttackHitReceiver, IAttackHitSender
    {
        /// <summary>
        /// Every accepted hit is appended in order; ReceiveAttack never refuses one, so the count
        /// equals the hits that reached this target.
        /// </summary>
        public readonly List<AttackHit> Hits = new List<AttackHit>();
        public float HitPoints { get { return 10f; } }
        public bool IsDead { get { return false; } }
        public bool IsGrounded { get { return true; } }
        public float LookAngle { get { return 180f; } }
        public bool ReceiveAttack(AttackHit attackHit) { Hits.Add(attackHit); return true; }
        public bool CanBeAttackedWithAttackHit(AttackHit attackHit) { return true; }
        /// <summary>
        /// Refuses a second hit carrying an attack id already recorded, so one swing whose sector
        /// stays on the collider for several frames counts once, while each new swing's fresh id
        /// passes.
        /// </summary>
        public bool CanBeAttackedWithAttackId(int attackId) { return !Hits.Exists(h => h.AttackId == attackId); }
        public Vector3 GetWorldCenterPosition() { return transform.position; }
        public bool HasBeenAttackedBy(AttackType attackType) { return false; }
        public bool HasBeenAttackedBy(IAttackHitSender sender) { return false; }
    }

    /// <summary>
    /// Runs two frames after StartGame so the run's first updates have happened before the
    /// singleton player is handed to the test.
    /// </summary>
    static PlayerController StartGame()
    {
        StartUntilSplashHides();
        GameStatus.instance.StartGame();
        Engine.RunFrames(2);
        return PlayerController.instance;
    }

    // TapInput and ComboInput time taps on the real clock (Time.realtimeSinceStartup), so holds and pauses are real.
    static void Tap(float x, int holdMilliseconds = 0)
    {
        // Touch id 0 is used for every phase, so the input code sees one finger going down,
        // staying and lifting.
        Input.SimulateTouch(0, new Vector2(x, 360f), TouchPhase.Began);
        Engine.RunFrames(1);
        // The hold is measured between Began and Stationary. With 450 ms the first test gets
        // AttackLong plus a held-button event; with the default 0 it gets a plain tap.
        Thread.Sleep(holdMilliseconds);
        Input.SimulateTouch(0, new Vector2(x, 360f), TouchPhase.Stationary);
        Engine.RunFrames(1);
        // Each phase gets its own frame so the input code observes it before the next phase
        // replaces it.
        Input.SimulateTouch(0, new Vector2(x, 360f), TouchPhase.Ended);
        Engine.RunFrames(1);
    }

    /// <summary>
    /// Sleeps 600 ms of real time and then runs one frame so the input code sees the gap. Tests
    /// call it between taps that must not merge into a double tap or a combo.
    /// </summary>
    static void Pause()
    {
        Thread.Sleep(600);
        Engine.RunFrames(1);
    }

    /// <summary>
    /// The trigger BoxCollider is what the sword's sector finds; the position is taken relative to
    /// the runner's world centre, so a positive z offset is ahead of it.
    /// </summary>
    static Target PlaceTarget(PlayerController player, Vector3 offset)
    {
        GameObject go = new GameObject("Target");
        go.AddComponent<BoxCollider>().isTrigger = true;
        go.transform.position = player.GetWorldCenterPosition() + offset;
        return go.AddComponent<Target>();
    }

    [Fact]
    public void TapInput_LeftJumpsRightAttacksDoubleAndHeldTapsGiveTheirVariants()
    {
        OnMain(() =>
        {
            PlayerController player = StartGame();
            var taps = new List<TapInput.TapInputType>();
            var held = new List<TapInput.TapButtonType>();
            TapInput.OnTapInput += t => taps.Add(t);
            TapInput.OnButtonHeldDown += b => held.Add(b);

            // Tap(Left) gives Jump; after landing and a pause, two quick Right taps give Attack
            // and then AttackDouble; after another pause, a 450 ms hold gives Attack and then
            // AttackLong, with one held-down event for the Attack button.
            Tap(Left);
            Assert.True(player.IsJumping);
            // Waits 1.5 s so the jump has landed before the grounded check and the attack taps.
            Engine.RunSeconds(1.5f);
            Assert.True(player.IsGrounded);
            Pause();
            Tap(Right);
            Tap(Right);
            Pause();
            Tap(Right, 450);

            Assert.Equal(new[] { TapInput.TapInputType.Jump, TapInput.TapInputType.Attack, TapInput.TapInputType.AttackDouble, TapInput.TapInputType.Attack, TapInput.TapInputType.AttackLong }, taps);
            Assert.Equal(new[] { TapInput.TapButtonType.Attack }, held);

            // with full mana the HUD's powerup buttons show; a tap on the first (bottom centre-left) activates its slot, not a jump
            var activated = new List<ItemType>();
            PlayerController.OnPowerupActivated += p => activated.Add(p);
            // Picking up a magnet puts it in the first powerup slot, and filling the mana makes
            // its HUD button appear after the one-second wait that follows.
            player.TryPickupPowerup(ItemType.PowerupMagnet);
            player.GiveMana(player.ManaPointsMax);
            Engine.RunSeconds(1f);
            // A Began and Ended at (490, 80) with no Stationary phase, pressing the first powerup
            // button.
            Input.SimulateTouch(0, new Vector2(490f, 80f), TouchPhase.Began);
            Engine.RunFrames(1);
            Input.SimulateTouch(0, new Vector2(490f, 80f), TouchPhase.Ended);
            Engine.RunFrames(1);
            Assert.Equal(new[] { ItemType.PowerupMagnet }, activated);
            // The taps count is still five, so the button press raised no TapInput event.
            Assert.Equal(5, taps.Count);
            Engine.RunSeconds(1f);
            Assert.Equal(1f, Time.timeScale); // the activation hint's bullet time is undone
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Combos_BecomeSkillsOnlyWhenTheSkillIsOwned()
    {
        OnMain(() =>
        {
            PlayerController player = StartGame();
            var skills = new List<ItemType>();
            PlayerController.OnSkillUsed += s => skills.Add(s);

            // Right, Left, then Left again 0.2 s later. Without the uppercut and double-jump
            // skills, this only yields the sword swing and a plain jump.
            Tap(Right);
            Tap(Left);
            Engine.RunSeconds(0.2f);
            Tap(Left);
            // Two seconds let the jump land, and the pause ends any pending combo before the
            // skills are bought.
            Engine.RunSeconds(2f);
            Pause();
            Assert.Equal(new[] { ItemType.SkillSwordSwingAttack, ItemType.SkillJump }, skills);

            PurchaseManager.instance.SetIsPurchased(ItemType.SkillUppercutAttack);
            PurchaseManager.instance.SetIsPurchased(ItemType.SkillDoubleJump);
            // Marks both skills as purchased and refreshes the upgradable items before the same
            // taps are repeated.
            UpgradableItem.RefreshAll();
            // Cleared so the next assertion sees only the second round.
            skills.Clear();
            Tap(Right);
            Tap(Left);
            Engine.RunSeconds(0.2f);
            Tap(Left);
            // The same three taps now become a swing, an uppercut from the Right-Left combo, and a
            // double jump from the trailing Left while airborne.
            Assert.Equal(new[] { ItemType.SkillSwordSwingAttack, ItemType.SkillUppercutAttack, ItemType.SkillDoubleJump }, skills);
            Assert.True(player.IsJumpingDouble);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void TiltSteering_MovesTheRunnerSidewaysWithinPositionXMax()
    {
        OnMain(() =>
        {
            PlayerController player = StartGame();
            // Tilts with x at 0.5. After half a second the runner has moved to positive x and the
            // tilt input reads between 0.5 and 1.
            Input.SetAcceleration(new Vector3(0.5f, -1f, 0f));
            Engine.RunSeconds(0.5f);
            float x = player.transform.position.x;
            Assert.True(x > 0f);
            Assert.InRange(PlayerController.TiltInput.CurrentInput, 0.5f, 1f);
            // Three more seconds of tilt keep moving the runner, but never past _positionXMax.
            Engine.RunSeconds(3f);
            Assert.True(player.transform.position.x > x);
            Assert.True(player.transform.position.x <= player._positionXMax);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Combat_AttackHitsATargetInSectorAndEnemyHitsKillThePlayerWhichEndsTheGame()
    {
        OnMain(() =>
        {
            PlayerController player = StartGame();
            TutorialController.instance.IsEnabled = false; // with tutorial steps left a death restarts the run
            var died = new List<StatisticType>();
            int hurt = 0;
            PlayerController.OnDied += d => died.Add(d);
            PlayerController.OnHurt += () => hurt++;
            // One target 2 units ahead and one 2 units behind on z. A single Right tap hits only
            // the one ahead, so the swing's sector faces forward.
            Target ahead = PlaceTarget(player, new Vector3(0f, 0f, 2f));
            Target behind = PlaceTarget(player, new Vector3(0f, 0f, -2f));
            Tap(Right);
            Assert.Single(ahead.Hits);
            Assert.Empty(behind.Hits);
            Assert.Equal(AttackType.SwordSwing, ahead.Hits[0].AttackType);
            Assert.True(ahead.Hits[0].IsKillHit);
            Assert.Equal(AttackType.SwordSwing.GetScorePoints(), ahead.Hits[0].ScorePoints);
            Engine.RunSeconds(0.5f);

            // The player is the receiver and the target the sender. The first collision lands and
            // raises OnHurt once; the second, sent right after it, is refused while the runner
            // flashes.
            AttackHit first = AttackHit.NewAttack(player, ahead, AttackIdGenerator.GetNextAttackId(), AttackType.EnemyCollision, ItemType.None, 1f, 1f, 1f);
            AttackHit whileFlashing = AttackHit.NewAttack(player, ahead, AttackIdGenerator.GetNextAttackId(), AttackType.EnemyCollision, ItemType.None, 1f, 1f, 1f);
            Assert.True(first.IsValidHit);
            Assert.False(whileFlashing.IsValidHit);
            Assert.Equal(1, hurt);
            Assert.Equal(2f / 3f, player.HitPointsPercent, 3);
            // the flashing ends after the knockback invincibility (the level's own enemies may hit the runner meanwhile)
            for (int frame = 0; frame < 900 && !player.IsAttackable; frame++) Engine.RunFrames(1);
            // A Molotov hit of 2 damage kills the runner. The death reports the drunk-zombie
            // Molotov statistic, and two seconds later the game is no longer playing.
            AttackHit.NewAttack(player, ahead, AttackIdGenerator.GetNextAttackId(), AttackType.EnemyMolotov, ItemType.None, 2f, 1f, 1f);
            Assert.True(player.IsDead);
            Assert.Equal(new[] { StatisticType.PlayerDeathByEnemyZombieDrunkMolotovAttack }, died);
            Engine.RunSeconds(2f);
            Assert.False(GameStatus.instance.IsGamePlaying);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Weapons_MatchWeaponIsEquippedAndTheSamuraiSwordWearsOut()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            // Set before StartGame so the run begins with the Dasher as its match weapon.
            SettingsManager.SetInt("GAME_STATUS_MATCH_WEAPON", (int)ItemType.WeaponDasher);
            GameStatus.instance.StartGame();
            Engine.RunFrames(2);
            PlayerController player = PlayerController.instance;
            Assert.Equal(ItemType.WeaponDasher, PlayerController.WeaponManager.CurrentWeapon);

            // Swaps to the samurai sword. Ten swings on the target each land under a fresh attack
            // id, and after the tenth hit the sword is gone and the Dasher is back.
            PlayerController.WeaponManager.ChangeWeapon(ItemType.WeaponSamuraiSword);
            Target target = PlaceTarget(player, new Vector3(0f, 0f, 2f));
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(ItemType.WeaponSamuraiSword, PlayerController.WeaponManager.CurrentWeapon);
                // The runner keeps moving, so the target is placed 2 units ahead again before each
                // swing.
                target.transform.position = player.GetWorldCenterPosition() + new Vector3(0f, 0f, 2f);
                Tap(Right);
                // The wait and the pause keep each swing a separate single Attack.
                Engine.RunSeconds(0.6f);
                Pause();
            }
            Assert.Equal(10, target.Hits.Count);
            Assert.Equal(ItemType.WeaponDasher, PlayerController.WeaponManager.CurrentWeapon);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Powerups_APickedUpPowerupIsActivatedFromItsHudButtonOnceKillsFillTheMana_AndSpendsTheManaOverItsDuration()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            TutorialController.instance.IsEnabled = false;
            var events = new List<string>();
            PlayerController.OnPowerupPickedUp += p => events.Add("picked " + p);
            PlayerController.OnPowerupActivated += p => events.Add("activated " + p);
            PlayerController.OnManaFull += () => events.Add("mana full");
            PlayerController player = PlayerController.instance;
            float manaWhenExpended = -1f;
            PlayerController.OnManaExpended += () => { events.Add("mana expended"); manaWhenExpended = player.ManaPercent; };
            PlayerController.OnHurt += () => events.Add("hurt");
            Program.Run("set PlayerController._vitality._hitPointsMax 30"); // a tester's hit points, so that enemies do not end the run first
            // Starts the run through the main menu's background button rather than through
            // GameStatus.StartGame.
            Program.Run("click UI/Camera/Main/ButtonBackground");
            // a run as the player plays it: attacks as the enemies come, until the kills fill the mana and a pickup fills the first
            // slot; then its HUD button activates it and the mana is spent over its duration. A fall into the water pit ends a run
            // whatever the hit points: the player then plays again and the whole of it is played anew. A hit as the button is pressed
            // ends the powerup (the hurt invincibility in its place), and a pickup then may refill the slot: the next full mana is tried.
            for (int attempt = 0; ; attempt++)
            {
                // Stops after ten tries, with the collected events as the failure message.
                Assert.True(attempt < 10, string.Join(", ", events));
                if (!GameStatus.instance.IsGamePlaying) PlayAgain();
                // The condition both phases wait for: mana is full and the first slot holds a
                // powerup.
                Func<bool> until = () => player.ManaPercent >= 1f && player.PowerupSlots[0] != ItemType.None;
                // Up to 400 attacks of 0.35 s each. The loop also stops when the run ends, and the
                // next try then starts a new run.
                for (int i = 0; i < 400 && !until() && GameStatus.instance.IsGamePlaying; i++) Attack();
                if (!GameStatus.instance.IsGamePlaying) continue;
                ItemType powerup = player.PowerupSlots[0];
                Assert.True(until(), string.Join(", ", events));
                Assert.Contains("picked " + powerup, events);
                Assert.Contains("mana full", events);

                // Waits one second for the HUD's powerup buttons to appear, as in the first tap
                // test.
                Program.Run("wait 1");
                // Marks where the press begins, so only events raised by or after the press are
                // checked for interference.
                int pressedAt = events.Count;
                Program.Run("tap 490 80");
                bool hitOrPickup = events.Skip(pressedAt).Any(e => e == "hurt" || e == "mana expended" || e.StartsWith("picked"));
                // Retries only when a hit, a mana expenditure or a pickup came with the press and
                // the activation did not hold.
                if (hitOrPickup && (PlayerController.PowerupManager.CurrentPowerup != powerup || player.PowerupSlots[0] != ItemType.None)) continue;
                Assert.Equal(powerup, PlayerController.PowerupManager.CurrentPowerup);
                Assert.Equal(ItemType.None, player.PowerupSlots[0]);
                Assert.Contains("activated " + powerup, events);
                // The duration is read from a newly created powerup of the same type.
                float duration = PowerupManager.CreatePowerup(powerup).Duration;
                Attack();
                Attack();
                // the powerup's share of its duration left is the mana left (unless a hit has already ended it, which empties the mana too)
                if (PlayerController.PowerupManager.CurrentPowerup == powerup)
                    Assert.Equal(PlayerController.PowerupManager.GetPowerupDurationRemaining() / duration, player.ManaPercent, 3);
                Assert.True(player.ManaPercent < 1f);
                // Drops earlier expended events so the loop waits for this activation's own.
                events.RemoveAll(e => e == "mana expended");
                // Keeps attacking for up to 200 rounds while this powerup is current, until its
                // mana is spent.
                for (int i = 0; i < 200 && !events.Contains("mana expended") && PlayerController.PowerupManager.CurrentPowerup == powerup; i++) Attack();
                if (!events.Contains("mana expended")) continue; // the powerup was stopped with its mana unspent: the run ended, or the runner was reset
                Assert.True(events.IndexOf("mana expended") > events.LastIndexOf("activated " + powerup), string.Join(", ", events));
                // At the moment OnManaExpended fires, the captured mana percent is exactly zero.
                Assert.Equal(0f, manaWhenExpended);
                break;
            }
            Assert.Empty(Engine.Exceptions);
        });
    }

    /// <summary>
    /// Taps the right side through the Program command line and then waits 0.35, so consecutive
    /// calls stay separate attacks.
    /// </summary>
    static void Attack()
    {
        Program.Run("tap 1000 360");
        Program.Run("wait 0.35");
    }

    [Fact]
    public void Camera_FollowsTheRunnerAndEffectsPlayByNameWithTheirSound()
    {
        OnMain(() =>
        {
            PlayerController player = StartGame();
            // After two seconds the runner is past z 10 and the camera trails it by 2 to 10 units
            // on z.
            Engine.RunSeconds(2f);
            Vector3 camera = CameraFollow.instance.transform.position;
            Assert.True(player.transform.position.z > 10f);
            Assert.InRange(player.transform.position.z - camera.z, 2f, 10f);

            // Playing by name returns a Shuriken effect and records an audio id of the same name;
            // an unknown name returns null.
            ParticleEffect effect = ParticleEffectManager.Play("WaterSplash", player.transform.position);
            Assert.IsType<ParticleEffectShuriken>(effect);
            Assert.Contains("WaterSplash", AudioController.Instance.PlayedAudioIDs);
            Assert.Null(ParticleEffectManager.Play("NoSuchEffect", Vector3.zero));
            Assert.Empty(Engine.Exceptions);
        });
    }
}
