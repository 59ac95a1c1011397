using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 17: shooter mode from the editor start (--editor --shooter).</summary>
public class ShooterTest : HostTest
{
    void StartShooter()
    {
        // A new temporary directory per start. The "N" format gives 32 hex digits without hyphens.
        m_dataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tw-test-" + System.Guid.NewGuid().ToString("N"));
        HostOptions options = new HostOptions();
        options.DataDir = m_dataDir;
        options.Editor = options.Shooter = true;
        m_startLog = GameHost.Start(options);
    }

    /// <summary>The player looks around the room while it is scanned: the world bounds grow to its walls.</summary>
    void LookAround()
    {
        // Ends facing straight ahead (pitch 0, yaw 0), which EnemyAhead relies on.
        Run("wait 2", "look 0 1.5 0 0 90", "look 0 1.5 0 0 180", "look 0 1.5 0 0 270", "look 0 1.5 0 60 0", "look 0 1.5 0 -25 0", "look 0 1.5 0 0 0");
    }

    /// <summary>Shooter start, then the game's own test shortcut (ShooterTestingBypassState: mech started, hands
    /// equipped) instead of the intro, then the given state of the chain.</summary>
    void SkipTo(System.Func<GameObject> state)
    {
        StartShooter();
        ScenarioManager scenario = Game.Instance.ScenarioManager;
        // The bypass state is made active before the world objects are cleared and the room is
        // scanned. The requested state is spawned only after the scan, so it sees the grown
        // bounds.
        scenario.SetActiveScenarioState(scenario.SpawnScenarioState(Prefabs.s_shooterBypassState));
        TangoWoorldSaveManager.Instance.ClearAllWorldObjects();
        LookAround();
        scenario.SetActiveScenarioState(scenario.SpawnScenarioState(state()));
    }

    /// <summary>
    /// Reads the first DamageTinter found, so only one may be live.
    /// </summary>
    static int Health { get { return Object.FindObjectOfType<DamageTinter>().Health; } }

    /// <summary>
    /// States are spawned from prefabs, so their names end in "(Clone)".
    /// </summary>
    static string State { get { return Game.Instance.ScenarioManager.ActiveScenarioState.name; } }

    /// <summary>The look command that turns the phone, where it stands, toward the point.</summary>
    static string Aim(Vector3 target)
    {
        Vector3 eye = Camera.main.transform.position;
        Vector3 d = target - eye;
        // Yaw comes from the horizontal direction and pitch is negated, so positive pitch looks
        // down. A target 1 m ahead and 1 m below gives pitch 45 and yaw 0. One 1 m to the right at
        // eye level gives pitch 0 and yaw 90.
        float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        float pitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        // Invariant culture keeps the decimal point a period whatever the machine's locale.
        return string.Format(CultureInfo.InvariantCulture, "look {0} {1} {2} {3} {4}", eye.x, eye.y, eye.z, pitch, yaw);
    }

    static T Live<T>() where T : BaseEnemy
    {
        // Enemies already marked for deletion count as gone.
        foreach (T enemy in Object.FindObjectsOfType<T>())
        {
            if (!enemy.m_actor.m_isMarkedForDeletion)
            {
                return enemy;
            }
        }
        return null;
    }

    /// <summary>Looks at an enemy and fires at it once it is placed, until done.</summary>
    void Fight(System.Func<bool> done, int maxSteps = 200)
    {
        // Bounded by maxSteps whatever done() returns. A shot is fired only at a placed enemy;
        // otherwise the step just waits.
        for (int i = 0; i < maxSteps && !done(); i++)
        {
            BaseEnemy target = Live<BaseEnemy>();
            if (target == null)
            {
                Run("wait 0.5");
                continue;
            }
            Run(Aim(target.m_actor.GetBounds().center), "wait 0.2");
            Run(target.m_actor.HasBeenPlaced ? "click CannonButton" : "wait 0.5");
        }
    }

    [Fact]
    public void AWaveIsFoughtAndWon()
    {
        StartShooter();
        // The kidnapper comes from above the player's right shoulder (gaps E10), talks, and is sucked into a portal.
        Kidnapper kidnapper = Object.FindObjectOfType<Kidnapper>();
        Assert.True(Vector3.Distance(kidnapper.transform.position, new Vector3(1f, 2.5f, 0f)) < 0.5f);
        LookAround();
        Assert.Contains("KidnapperTextBubble \"You're coming with me!\"", Run("screen"));
        Run("wait 4");
        Assert.True(Object.FindObjectOfType<Portal>().m_isOpen);
        Run("wait 4");
        Assert.Null(Object.FindObjectOfType<Kidnapper>());
        Assert.Null(Object.FindObjectOfType<Portal>());

        // The hatch lifts the Titan; the player looks down and taps it: cannon and shield in hand.
        Assert.Equal("ShooterEnterTitan(Clone)", State);
        Run("look 0 1.5 0 80 0", "wait 3", "click Mech", "wait 4");
        Assert.True(Game.Instance.HasUnlock(GameplayEventId.PlayerMechStarted));
        Assert.Contains("RightHand empty with CannonButton, LeftHand empty with ShieldButton", Run("screen"));

        // The wave comes through the portal; the cloud splits; all six down, the first boss comes.
        Assert.Equal("ShooterWave(Clone)", State);
        bool split = false;
        // Records whether a mini cloud was ever the live target before the wave state ended.
        Fight(delegate { split |= Live<BaseEnemy>() != null && Live<BaseEnemy>().name == "EnemyMiniCloud(Clone)"; return State != "ShooterWave(Clone)"; });
        Assert.True(split);
        Assert.Equal("ShooterPicnicBoss(Clone)", State);
        Assert.True(Health > 0);
    }

    [Fact]
    public void ABossIsBeatenAndTheGameWon()
    {
        SkipTo(() => Prefabs.s_toiletBossState);
        Fight(delegate { return State == "ShooterWin(Clone)"; });
        Assert.Null(Live<BaseEnemy>());
        Run("wait 5");
        Assert.True(UIManager.Instance.m_shooterWinOverlay.IsShown);
        Assert.False(WaterLevelManager.Instance.WaterExists);
    }

    [Fact]
    public void TheFridgeSummonsNoMoreSnowmenOnceItsCapIsReached()
    {
        SkipTo(() => Prefabs.s_fridgeBossState);
        // Waits up to 10 s for the fridge to appear before its cap is set.
        for (int i = 0; i < 10 && Live<BossFridge>() == null; i++)
        {
            Run("wait 1");
        }
        // A cap of four: the second wave of three goes over it, and no third comes (the player is kept alive, the snowmen
        // are left alone).
        Live<BossFridge>().m_maxSnowmen = 4;
        for (int i = 0; i < 90; i++)
        {
            Run("wait 1");
            // Healing every second keeps the player alive through the 90 s.
            Dispatch(GameplayEventId.PlayerHealed, 10);
        }
        Assert.Equal(6, System.Array.FindAll(Object.FindObjectsOfType<EnemySnowman>(), e => !e.m_actor.m_isMarkedForDeletion).Length);
    }

    [Fact]
    public void ThePlayerLosesAndRestartsAtTheCheckpoint()
    {
        // The toilet floods the room; the player lies on the floor, under the water, and drowns.
        SkipTo(() => Prefabs.s_toiletBossState);
        Run("wait 5");
        // After facing the toilet, the eye drops to 1 cm above the floor, looking level.
        Run(Aim(Live<BossToilet>().transform.position), "wait 1", "look 0 0.01 0 0 0");
        for (int i = 0; i < 40 && Health > 0; i++)
        {
            Run("wait 1");
        }
        Assert.Equal(0, Health);
        Assert.True(UIManager.Instance.m_shooterLoseOverlay.IsShown);

        BaseScenarioState before = Game.Instance.ScenarioManager.ActiveScenarioState;
        Run("click ShooterRetryButton", "wait 1");
        // Retry restores full health and spawns a new instance of the same boss state.
        Assert.Equal(10, Health);
        Assert.NotSame(before, Game.Instance.ScenarioManager.ActiveScenarioState);
        Assert.Equal("ShooterToiletBoss(Clone)", State);
        Assert.False(WaterLevelManager.Instance.WaterExists);
        Assert.False(UIManager.Instance.m_shooterLoseOverlay.IsShown);
    }

    static void Dispatch(GameplayEventId id, object data)
    {
        GameplayEventManager.Dispatch(id, data);
    }

    [Fact]
    public void DamageLowersHealthUntilDeath()
    {
        SkipTo(() => null);
        int deaths = 0;
        GameplayEventManager.Register(GameplayEventId.PlayerDeath, delegate { deaths++; });
        Image tint = Object.FindObjectOfType<DamageTinter>().m_image;

        // 10 - 3 leaves 7, and the bar fill follows as 7 / 10 = 0.7. The tint fades out within a
        // second.
        Dispatch(GameplayEventId.PlayerDamaged, 3);
        Assert.Equal(7, Health);
        Assert.True(tint.color.a > 0f);
        Run("wait 1");
        Assert.Equal(0f, tint.color.a);
        Assert.Equal(0.7f, Object.FindObjectOfType<DamageTinter>().m_healthBar.m_fill.localScale.x, 3);
        // Healing is capped at 10.
        Dispatch(GameplayEventId.PlayerHealed, 100);
        Assert.Equal(10, Health);

        // Health stops at 0 instead of going negative, and the extra hit on an already dead player
        // raises no second death.
        Dispatch(GameplayEventId.PlayerDamaged, 12);
        Dispatch(GameplayEventId.PlayerDamaged, 1);
        Run("wait 1");
        Assert.Equal(0, Health);
        Assert.Equal(1, deaths);
        Assert.True(UIManager.Instance.m_shooterLoseOverlay.IsShown);
        // Dead, he stays dead (a boss's heal, a hit) until Retry heals him.
        Dispatch(GameplayEventId.PlayerHealed, 10);
        Dispatch(GameplayEventId.PlayerDamaged, 1);
        Assert.Equal(0, Health);
        Assert.Equal(1, deaths);
        Run("click ShooterRetryButton", "wait 1");
        Assert.Equal(10, Health);
        Dispatch(GameplayEventId.PlayerDamaged, 1);
        Dispatch(GameplayEventId.PlayerMechStarted, null);
        Assert.Equal(10, Health);
    }

    [Fact]
    public void AClosedFlowerShrugsOffShots()
    {
        SkipTo(() => Prefabs.s_shooterWaveState);
        EnemyFlower flower = null;
        // Waits up to 300 frames for a flower that has stopped moving.
        for (int i = 0; i < 300 && (flower == null || flower.m_actor.CurrentMovementMode != BaseActor.MovementMode.Stopped); i++)
        {
            Run("frames 1");
            flower = Live<EnemyFlower>();
        }
        Assert.True(flower.m_actor.m_animator.GetBool("Hidden"));
        Run(Aim(flower.m_actor.GetBounds().center), "wait 0.2", "click CannonButton", "wait 0.5");
        Assert.True(flower.m_actor.m_animator.GetBool("Hidden"));
        // A hit on the closed flower leaves its bar full.
        Assert.Equal(1f, flower.m_healthBar.m_fill.localScale.x);

        Run("wait 1");
        Assert.False(flower.m_actor.m_animator.GetBool("Hidden"));
        Run(Aim(flower.m_actor.GetBounds().center), "wait 0.2", "click CannonButton", "wait 1.5");
        Assert.True(flower.m_healthBar.m_fill.localScale.x < 1f);
    }

    /// <summary>An enemy, placed 1.5 m ahead, that attacks only when told.</summary>
    BaseEnemy EnemyAhead(GameObject prefab)
    {
        // Vector3.forward is world +Z. This is ahead only because the camera faces yaw 0 after
        // LookAround.
        GameObject obj = PrefabManager.Instance.SpawnPrefab(prefab, Camera.main.transform.position + Vector3.forward * 1.5f);
        Run("frames 1");
        BaseEnemy enemy = obj.GetComponent<BaseEnemy>();
        // Auto attack is off and OnPlaced is called directly, so the enemy fires only when the
        // test asks.
        enemy.m_shouldAutoAttackPlayer = false;
        enemy.m_actor.OnPlaced();
        Run("wait 1");
        return enemy;
    }

    [Fact]
    public void ShotsHurtOnlyTheOtherSide()
    {
        SkipTo(() => null);
        Run("wait 1");
        // A snowball hurts the player (gaps E2); the player's own shot does not.
        BaseEnemy snowman = EnemyAhead(Prefabs.s_snowmanEnemy);
        snowman.FireProjectileAtPlayer();
        Run("wait 1");
        Transform cam = Camera.main.transform;
        Utils.FireProjectile(Prefabs.s_playerProjectile, cam.position + cam.forward * 0.5f, cam.rotation, -cam.forward, false);
        Run("wait 1");
        // 10 - 1: only the snowball counted.
        Assert.Equal(9, Health);

        // The shield, held up toward the snowman, stops its snowballs; the cannon does not fire behind it.
        Run(Aim(snowman.m_actor.GetBounds().center), "press 140 240", "wait 0.5");
        Assert.True(ShieldButton.s_isShielded);
        snowman.FireProjectileAtPlayer();
        Run("wait 1");
        Assert.Equal(9, Health);
        Assert.Null(Object.FindObjectOfType<BaseProjectile>());
        Run("click CannonButton");
        Assert.Null(Object.FindObjectOfType<BaseProjectile>());
        Run("release", "wait 0.5");
        Assert.False(ShieldButton.s_isShielded);

        // A snowball leaves another enemy whole.
        BaseEnemy ufo = EnemyAhead(Prefabs.s_ufoEnemy);
        BaseProjectile friendlyFire = Utils.FireProjectile(Prefabs.s_enemyProjectile, ufo.transform.position + Vector3.back * 0.5f, Quaternion.identity, Vector3.forward, true);
        Run("wait 0.5");
        // Unity's == makes a destroyed projectile compare equal to null.
        Assert.True(friendlyFire == null);
        Assert.False(ufo.m_actor.m_isMarkedForDeletion);
    }

    [Fact]
    public void AnEnemyOnTheFloorKeepsItsPlace()
    {
        // Its position is checked against the line of sight each second; its feet on the floor do not block it (gaps E4).
        SkipTo(() => null);
        BaseEnemy snowman = EnemyAhead(Prefabs.s_snowmanEnemy);
        snowman.m_actor.Stop();
        Run("wait 0.5");
        Vector3 standing = snowman.transform.position;
        // Three seconds span several of the once-a-second checks.
        Run("wait 3");
        Assert.True(Vector3.Distance(standing, snowman.transform.position) < 0.01f);
    }

    [Fact]
    public void ThePicnicTableSummonsMorePlatesWhenHurt()
    {
        SkipTo(() => Prefabs.s_picnicBossState);
        int plates = 0;
        GameplayEventManager.Register(GameplayEventId.WorldObjectSpawned, delegate(object o) { plates += ((BaseWorldObject)o).name == "EnemyPlate(Clone)" ? 1 : 0; });
        Run("wait 5");
        BossPicnicTable table = Live<BossPicnicTable>();
        Assert.False(table.m_isActive);
        // Aiming at the table activates it.
        Run(Aim(table.transform.position), "wait 1");
        Assert.True(table.m_isActive);
        for (int i = 0; i < 40 && plates == 0; i++)
        {
            Run("wait 0.5");
        }
        Assert.Equal(3, plates);

        // Two hits take it under three quarters of its health: the next summons bring five.
        for (int hits = 0; hits < 2; )
        {
            Run(Aim(table.m_actor.GetBounds().center), "wait 0.2", "click CannonButton", "wait 0.5");
            // Hits are read from the bar in sixths. A fill of 0.667 rounds to 4, giving 6 - 4 = 2
            // hits, and 4/6 is below three quarters.
            hits = 6 - (int)System.Math.Round(table.m_healthBar.m_fill.localScale.x * 6f);
        }
        for (int i = 0; i < 60 && plates == 3; i++)
        {
            Run("wait 0.5");
        }
        // Three from the first summons plus five after the hits.
        Assert.Equal(8, plates);
    }

    [Fact]
    public void ThePauseMenuQuitsToTheShooterTitle()
    {
        StartShooter();
        Run("click ShooterMenuButton", "wait 2");
        Assert.True(UIManager.Instance.m_shooterPauseMenuOverlay.IsShown);
        Run("click ShooterPauseMenuQuitButton", "click ShooterPauseMenuQuitYesButton", "wait 3");
        Assert.False(Game.Instance.GameStarted);
        Assert.Contains("overlay: ShooterTitleOverlay (shown)", Run("screen"));
        Assert.Null(Object.FindObjectOfType<Kidnapper>());
    }

    [Fact]
    public void BackOnThePhoneTheShooterRestartsAtTheCheckpoint()
    {
        SkipTo(() => Prefabs.s_shooterWaveState);
        Run("wait 3");
        Dispatch(GameplayEventId.PlayerDamaged, 4);
        BaseScenarioState before = Game.Instance.ScenarioManager.ActiveScenarioState;
        BaseEnemy first = Live<BaseEnemy>();
        // Leaving editor mode makes pause and resume act as on the phone.
        Application.HostSetEditor(false);
        Run("pause", "resume", "frames 3");
        // Restarting at the checkpoint undoes the 4 damage.
        Assert.Equal(10, Health);
        Assert.Equal("ShooterWave(Clone)", State);
        Assert.NotSame(before, Game.Instance.ScenarioManager.ActiveScenarioState);
        // Unity's == makes the destroyed enemy compare equal to null.
        Assert.True(first == null);
    }
}
