/*
 * Builds the shooter mode's templates in dependency order: the two projectiles and the shared
 * portal first, then each enemy and boss through Enemy, then the scenario states that refer to
 * them. Each state names its successor in m_onCompleteStatePrefab, so the chain is assembled
 * backwards from the win state, and every template it points at must already exist. Played
 * forward, the chain runs kidnap, enter the Titan, the wave, then the picnic table, fridge and
 * toilet bosses, then the win. The public fields expose the chain's start, a separate bypass
 * state, the wave and boss states, both projectiles and two enemy templates.
 */
using UnityEngine;

/// <summary>
/// Shooter mode: the projectiles, the enemies and bosses (each an enemy script beside its actor, with a health
/// bar, a muzzle and blank art), the portal, the hatch with its mech, the kidnapper, and the scenario chain: kidnap intro,
/// enter the Titan, one wave of every enemy, the three bosses, the win. Waves and bosses are checkpoints.
/// </summary>
public static partial class Prefabs
{
    /// <summary>
    /// Head of the shooter chain: the kidnap state, set last in BuildShooterPrefabs once every
    /// later state exists.
    /// </summary>
    public static GameObject s_shooterStartState;
    /// <summary>
    /// A standalone testing state that is not linked into the chain built here.
    /// </summary>
    public static GameObject s_shooterBypassState;
    public static GameObject s_shooterWaveState;
    public static GameObject s_picnicBossState;
    public static GameObject s_fridgeBossState;
    public static GameObject s_toiletBossState;
    /// <summary>
    /// Public so other code can reach the projectile and enemy templates directly without walking
    /// the chain.
    /// </summary>
    public static GameObject s_playerProjectile;
    public static GameObject s_enemyProjectile;
    public static GameObject s_ufoEnemy;
    public static GameObject s_snowmanEnemy;

    /// <summary>
    /// Private because only this file's states use it: the kidnap, wave and boss states all share
    /// this one template.
    /// </summary>
    static GameObject s_portal;

    /// <summary>
    /// Must run after the shared VFX exist, because Projectile and Enemy copy s_tapVFX and
    /// s_spawnVFX when they are built.
    /// </summary>
    static partial void BuildShooterPrefabs()
    {
        // The player shot is fast and short-lived (speed 6, life 2), while the enemy shot is slow
        // and lingers (speed 2, life 4).
        s_playerProjectile = Projectile("PlayerProjectile", 6f, 2f);
        s_enemyProjectile = Projectile("EnemyProjectile", 2f, 4f);
        s_portal = BuildPortal();

        EnemyFlower flower = Enemy<EnemyFlower, BaseGroundActor>("EnemyFlower", 0.25f, 2, s_enemyProjectile);
        flower.m_attackAnimationTrigger = "Shoot";
        // Created as a child of the flower, so the dust particles are part of the template and get
        // cloned with it.
        flower.m_movementParticles = Make.New<ParticleSystem>("FlowerDust", flower.transform);
        // The flower template starts hidden. Its animator is the one Body added inside Enemy.
        flower.m_actor.m_animator.SetBool("Hidden", true);
        flower.m_actor.m_animator.HostAddTransition("Shoot", "Shoot");
        EnemyCloud cloud = Enemy<EnemyCloud, BaseFloatingActor>("EnemyCloud", 0.3f, 2, s_enemyProjectile);
        // The mini cloud is built inline as its own registered template, with 1 health and no
        // projectile. Only the cloud keeps a reference to it.
        cloud.m_miniEnemyPrefab = Enemy<BaseEnemy, BaseFloatingActor>("EnemyMiniCloud", 0.25f, 1, null).gameObject;
        EnemyPlate plate = Enemy<EnemyPlate, BaseFloatingActor>("EnemyPlate", 0.25f, 1, null);
        EnemySnowman snowman = Enemy<EnemySnowman, BaseGroundActor>("EnemySnowman", 0.3f, 3, s_enemyProjectile);
        // Other code can reach the wave snowman through s_snowmanEnemy.
        snowman.m_damageShrinkStep = 0.2f;
        s_snowmanEnemy = snowman.gameObject;
        // A second snowman template for the fridge boss to spawn, with 1 health instead of 3.
        EnemySnowman fridgeSnowman = Enemy<EnemySnowman, BaseGroundActor>("FridgeSnowman", 0.3f, 1, s_enemyProjectile);
        // Enemy sets m_autoPlace to false on every enemy, so this is the only template built here
        // that has it on.
        fridgeSnowman.m_autoPlace = true;
        EnemyUFO ufo = Enemy<EnemyUFO, BaseFloatingActor>("EnemyUFO", 0.25f, 1, null);
        s_ufoEnemy = ufo.gameObject;

        ShooterWinState win = World<ShooterWinState>("ShooterWin", false);
        win.m_victoryVFX = Vfx("VictoryVFX");
        BaseFloatingActor poop = World<BaseFloatingActor>("WinPoop", false);
        // Unlike the enemies, this gets a plain Body with a 0.15 box and no enemy parts.
        Body(poop, 0.15f);
        poop.m_canBeSelected = false;
        win.m_winPoopPrefab = poop.gameObject;
        // The list of alternative poops holds only this same template.
        win.m_otherWinPoopPrefabs = new GameObject[] { poop.gameObject };

        BossToilet toilet = Enemy<BossToilet, BaseGroundActor>("BossToilet", 0.5f, 6, null);
        toilet.m_ufoPrefab = ufo.gameObject;
        // The UFO spawn point sits 0.5 up, which is level with the top of the toilet's 0.5 body.
        toilet.m_spawnStart = Make.New<Transform>("UFOSpawnStart", toilet.transform, new Vector3(0f, 0.5f, 0f));
        BossFridge fridge = Enemy<BossFridge, BaseGroundActor>("BossFridge", 0.5f, 6, null);
        fridge.m_snowmanPrefab = fridgeSnowman.gameObject;
        fridge.m_snowCloudPrefab = cloud.gameObject;
        fridge.m_particleSystemPivot = Make.New<Transform>("SnowPivot", fridge.transform, new Vector3(0f, 0.4f, 0.3f));
        // With the ground-actor box centred 0.25 up and 0.5 deep, the body ends at z 0.25. This
        // door box is centred at z 0.4 and 0.3 deep, so it spans z 0.25 to 0.55 and sits flush
        // against the front face.
        BoxCollider door = Make.New<BoxCollider>("FreezerDoor", fridge.transform, new Vector3(0f, 0.25f, 0.4f));
        door.size = new Vector3(0.5f, 0.5f, 0.3f);
        fridge.m_damageZone = door;
        BossPicnicTable table = Enemy<BossPicnicTable, BaseFloatingActor>("BossPicnicTable", 0.5f, 6, null);
        table.m_flyingMinionPrefab = plate.gameObject;
        table.m_minionScale = 1f;
        table.m_flyingMinionSpawnPos = Make.New<Transform>("MinionSpawnPos", table.transform, new Vector3(0f, 0.3f, 0f));
        // The array is sized 5 to match the loop below. Changing one without the other leaves null
        // slots or overruns the array.
        table.m_spawnMoveToPositions = new Transform[5];
        for (int i = 0; i < 5; i++)
        {
            // Destinations are spaced 0.3 apart: x is -0.6, -0.3, 0, 0.3, 0.6, all at height 0.4
            // and 0.3 forward.
            table.m_spawnMoveToPositions[i] = Make.New<Transform>("MinionDest" + i, table.transform, new Vector3(-0.6f + 0.3f * i, 0.4f, 0.3f));
        }

        // The chain, built from its end.
        s_toiletBossState = BossState("ShooterToiletBoss", toilet, win.gameObject);
        // Each BossState call needs the GameObject of the state after it, so the calls must stay
        // in this order.
        s_fridgeBossState = BossState("ShooterFridgeBoss", fridge, s_toiletBossState);
        s_picnicBossState = BossState("ShooterPicnicBoss", table, s_fridgeBossState);
        // Like the boss states, the wave is a save checkpoint and brings its enemies through the
        // shared portal.
        ShooterPreBossState wave = World<ShooterPreBossState>("ShooterWave", false);
        wave.m_isSaveCheckPoint = true;
        wave.m_portalPrefab = s_portal;
        wave.m_onCompleteStatePrefab = s_picnicBossState;
        // One spawn description per enemy type. Ground enemies use a camera ray to the ground, the
        // plate is placed anywhere in the room, and floating enemies use the floating ray variant.
        wave.m_enemyTypes = new ShooterPreBossState.EnemySpawnDescription[]
        {
            Spawn(flower, ShooterPreBossState.EnemySpawnDescription.PlacementMethod.RandomCameraRayGround),
            Spawn(cloud, ShooterPreBossState.EnemySpawnDescription.PlacementMethod.RandomCameraRayFloating),
            Spawn(plate, ShooterPreBossState.EnemySpawnDescription.PlacementMethod.RandomInRoom),
            Spawn(snowman, ShooterPreBossState.EnemySpawnDescription.PlacementMethod.RandomCameraRayGround),
            Spawn(ufo, ShooterPreBossState.EnemySpawnDescription.PlacementMethod.RandomCameraRayFloating),
        };
        wave.m_numEnemiesToDefeat = 7; // the five, and the two mini clouds the cloud splits into
        s_shooterWaveState = wave.gameObject;

        ShooterWaitForPlayerToEnterTitanState titan = World<ShooterWaitForPlayerToEnterTitanState>("ShooterEnterTitan", false);
        titan.m_hatchPrefab = BuildHatch();
        titan.m_mechPrefab = BuildMech();
        titan.m_onCompleteStatePrefab = s_shooterWaveState;
        ShooterKidnapSegmentState kidnap = World<ShooterKidnapSegmentState>("ShooterKidnap", false);
        kidnap.m_portalPrefab = s_portal;
        kidnap.m_kidnapperPrefab = BuildKidnapper();
        kidnap.m_onCompleteStatePrefab = titan.gameObject;
        // Nothing points back at the kidnap state, so it is exposed as the start of shooter mode.
        s_shooterStartState = kidnap.gameObject;
        s_shooterBypassState = World<ShooterTestingBypassState>("ShooterTestingBypass", false).gameObject;
    }

    /// <summary>
    /// Builds a projectile template: a gravity-free rigidbody and a 0.03-radius sphere collider. It
    /// cannot be manipulated or saved, and it shows the tap VFX on death.
    /// </summary>
    static GameObject Projectile(string name, float speed, float lifeTime)
    {
        BaseProjectile projectile = World<BaseProjectile>(name, false);
        projectile.gameObject.AddComponent<Rigidbody>().useGravity = false;
        projectile.gameObject.AddComponent<SphereCollider>().radius = 0.03f;
        projectile.m_speed = speed;
        projectile.m_lifeTime = lifeTime;
        projectile.m_deathVFX = s_tapVFX;
        projectile.m_canBeManipulated = projectile.m_shouldBeSaved = false;
        return projectile.gameObject;
    }

    /// <summary>A body of the given size: box collider, blank renderer, animator, rigidbody without gravity (or none: it
    /// moves through walls).</summary>
    static void Body(BaseWorldObject obj, float size, bool rigid = true)
    {
        // The collider is a cube of side size centred on the pivot. Enemy re-centres it for ground
        // actors so they stand on the pivot.
        obj.gameObject.AddComponent<BoxCollider>().size = Vector3.one * size;
        // Each body gets its own new material named after the object.
        obj.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(obj.name);
        obj.m_animator = obj.gameObject.AddComponent<Animator>();
        if (rigid)
        {
            obj.gameObject.AddComponent<Rigidbody>().useGravity = false;
        }
        // Handled the same way as the other spawned things here: neither manipulable nor saved.
        obj.m_canBeManipulated = obj.m_shouldBeSaved = false;
    }

    /// <summary>An enemy: its script and actor, a body, a health bar, a model that turns to the player with the muzzle
    /// (clear of the body), damage and death VFX.
    /// Placed by whoever spawns it (portal, boss); it wanders and attacks as its random behaviour says.</summary>
    static TEnemy Enemy<TEnemy, TActor>(string name, float size, int health, GameObject projectile) where TEnemy : BaseEnemy where TActor : BaseActor
    {
        // The enemy script is the registered template root, and the actor is added beside it on
        // the same GameObject.
        TEnemy enemy = World<TEnemy>(name, false);
        TActor actor = enemy.gameObject.AddComponent<TActor>();
        Body(actor, size);
        actor.m_canBeSelected = false;
        // Every enemy moves at 0.3. Floating actors also get their maximum speed capped at the
        // same value.
        actor.m_moveSpeed = 0.3f;
        BaseFloatingActor floating = actor as BaseFloatingActor;
        if (floating != null)
        {
            floating.m_maxSpeed = 0.3f;
        }
        else
        {
            // Ground actors are kinematic and have their text bubbles off.
            actor.m_rigidbody.isKinematic = true;
            ((BaseGroundActor)(BaseActor)actor).m_proximityTextBubbleEnabled = false;
            // Raises the box by half its height so its bottom sits on the pivot. For example, size
            // 0.3 gives a centre 0.15 up.
            actor.GetComponent<BoxCollider>().center = new Vector3(0f, size * 0.5f, 0f);
        }
        enemy.m_actor = actor;
        enemy.m_autoPlace = false;
        enemy.m_maxHealth = health;
        enemy.m_projectilePrefab = projectile;
        enemy.m_model = Make.New<Transform>("Model", enemy.transform);
        // The muzzle sits level with the body's middle and size*1.2+0.05 forward. For size 0.25
        // that is 0.35 forward, while the box's front face is at 0.125. Because it is parented to
        // the model, it turns with the model.
        enemy.m_projectilePos = Make.New<Transform>("Muzzle", enemy.m_model, new Vector3(0f, size * 0.5f, size * 1.2f + 0.05f));
        enemy.m_damageVFXPrefab = s_tapVFX;
        enemy.m_deathVFXPrefab = s_spawnVFX;
        // The health bar sits 0.1 above the body's full size, which is above the top of both
        // ground and floating boxes.
        enemy.m_healthBar = Make.New<HealthBar>("HealthBar", enemy.transform, new Vector3(0f, size + 0.1f, 0f));
        enemy.m_healthBar.m_fill = Make.Renderer("HealthFill", enemy.m_healthBar.transform).transform;
        BaseBoss boss = enemy as BaseBoss;
        if (boss != null)
        {
            // Bosses turn random behaviour off and get a boss death VFX on top of the regular one.
            boss.m_randomizeBehavior = false;
            boss.m_bossDeathVFXPrefab = s_spawnVFX;
        }
        return enemy;
    }

    /// <summary>
    /// Wraps an enemy template and its placement rule into a spawn description for the wave.
    /// </summary>
    static ShooterPreBossState.EnemySpawnDescription Spawn(BaseEnemy enemy, ShooterPreBossState.EnemySpawnDescription.PlacementMethod placement)
    {
        ShooterPreBossState.EnemySpawnDescription spawn = new ShooterPreBossState.EnemySpawnDescription();
        spawn.m_prefab = enemy.gameObject;
        spawn.m_placementMethod = placement;
        return spawn;
    }

    /// <summary>
    /// Builds one boss state: a save checkpoint that brings the given boss through the shared
    /// portal, then moves on to next.
    /// </summary>
    static GameObject BossState(string name, BaseBoss boss, GameObject next)
    {
        ShooterBossState state = World<ShooterBossState>(name, false);
        state.m_isSaveCheckPoint = true;
        state.m_portalPrefab = s_portal;
        state.m_bossPrefab = boss.gameObject;
        state.m_onCompleteStatePrefab = next;
        return state.gameObject;
    }

    /// <summary>The portal: its far end behind the wall (against its up, which faces the room) and a model that opens.</summary>
    static GameObject BuildPortal()
    {
        // Built with Make.New rather than World, so it carries no PrefabIdentifier and is not
        // registered under the resource path.
        Portal portal = Make.New<Portal>("Portal", s_holder);
        portal.m_endPoint = Make.New<Transform>("PortalEnd", portal.transform, new Vector3(0f, -0.3f, 0f));
        portal.m_model = Make.Renderer("PortalModel", portal.transform).transform;
        portal.m_animator = portal.gameObject.AddComponent<Animator>();
        return portal.gameObject;
    }

    static GameObject BuildHatch()
    {
        Hatch hatch = World<Hatch>("Hatch", false);
        hatch.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material("Hatch");
        hatch.m_animator = hatch.gameObject.AddComponent<Animator>();
        // The lift starts 0.5 below the hatch, and m_liftHeight is that same 0.5.
        hatch.m_hatchLift = Make.New<Transform>("HatchLift", hatch.transform, new Vector3(0f, -0.5f, 0f));
        hatch.m_liftHeight = 0.5f;
        hatch.m_canBeManipulated = hatch.m_shouldBeSaved = false;
        return hatch.gameObject;
    }

    static GameObject BuildMech()
    {
        Mech mech = World<Mech>("Mech", false);
        BoxCollider body = mech.gameObject.AddComponent<BoxCollider>();
        // The box is 1 tall and centred 0.5 up, so the mech stands on its pivot.
        body.size = new Vector3(0.6f, 1f, 0.6f);
        body.center = new Vector3(0f, 0.5f, 0f);
        mech.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material("Titan");
        mech.m_canBeManipulated = mech.m_shouldBeSaved = false;
        return mech.gameObject;
    }

    static GameObject BuildKidnapper()
    {
        Kidnapper kidnapper = World<Kidnapper>("Kidnapper", false);
        // Passing false means no rigidbody is added.
        Body(kidnapper, 0.2f, false);
        kidnapper.m_canBeSelected = false;
        // The bubble sits 0.25 up, clear of the 0.2 box, whose top is at 0.1 because the box is
        // centred on the pivot.
        kidnapper.m_textBubble = Bubble("KidnapperTextBubble", kidnapper.transform, new Vector3(0f, 0.25f, 0f), "You're coming with me!");
        return kidnapper.gameObject;
    }
}
