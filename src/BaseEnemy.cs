/*
 * Base behaviour for an enemy built on a BaseActor. Start fills in missing references, places the
 * actor, sets full health and may switch on wandering and auto-attack at random. Update then turns
 * the model toward the camera, periodically pulls the actor back in front of terrain, and attacks
 * on a timer. StartAttack plays a sound and either an animation trigger or a scale pulse, then
 * calls the chosen attack: a projectile at the camera, or a ram for floating actors. Hits go
 * through TakeDamage, and at zero health DestroySelf drops the actor and schedules RemoveFromPlay
 * to play death effects and destroy the object.
 */
using System;
using System.Collections;
using UnityEngine;

public class BaseEnemy : MonoBehaviour
{
    /// <summary>
    /// Tint that DoDamageVFX flickers onto the actor on each accepted hit.
    /// </summary>
    public static readonly Color kDamageColor = new Color(1, 0.5f, 0.5f, 1);
    
    public bool m_randomizeBehavior = true;
    public bool m_shouldAutoWander = false;
    public bool m_shouldAutoLookAtPlayer = true;
    public bool m_shouldAutoAttackPlayer = false;
    public bool m_autoPlace = true;
    public bool m_enableGravityOnDeath = true;
    public bool m_shouldValidatePosition = true;
    /// <summary>
    /// When empty, StartAttack uses a scale pulse instead of an animation trigger.
    /// </summary>
    public string m_attackAnimationTrigger = string.Empty;
    /// <summary>
    /// Seconds before the first automatic attack; Start copies it into m_attackTimer, and
    /// BossPicnicTable adds to it per minion to stagger their first shots.
    /// </summary>
    public float m_initialAttackTime = 1.0f;
    public float m_timeBetweenAttacks = 3.0f;
    public float m_lookSpeed = 5.0f;
    /// <summary>
    /// A maximum of 1 or less hides the health bar in UpdateHealthBar.
    /// </summary>
    public int m_maxHealth = 1;
    public int m_baseScoreValue = 100;

    public GameObject m_damageVFXPrefab;
    public GameObject m_deathVFXPrefab;

    public AudioEventData m_damageAudioEvent;
    public AudioEventData m_deathAudioEvent;

    public AudioEventData m_attackAudioEventData;
    public Transform m_model;

    public BaseActor m_actor;
    public HealthBar m_healthBar;

    public GameObject m_projectilePrefab;
    public Transform m_projectilePos;
    /// <summary>
    /// Delay that TakeDamage passes to DestroySelf when health reaches zero.
    /// </summary>
    public float m_deathDestroyDelay = 0.5f;

    /// <summary>
    /// Invoked with this enemy from OnDestroy; EnemyCloud copies it onto the minis it spawns, and
    /// BossToilet subscribes to track its UFOs.
    /// </summary>
    public Action<BaseEnemy> m_onDestroyCallback;

    public const float kPositionValidationTime = 1.0f;

    /// <summary>
    /// Current health; Start and SetHealth both reset it to m_maxHealth.
    /// </summary>
    protected int m_health = 1;
    protected float m_attackTimer;

    /// <summary>
    /// Handle of the running flicker, kept so a new hit can stop it before starting another.
    /// </summary>
    protected Coroutine m_damageCoroutine;

    protected float m_positionValidationTImer;
    protected bool m_outOfSight = false;

    protected virtual void Start()
    {
        // The actor must exist here or on this object, since OnPlaced, StartWandering and Update
        // use it without a null check.
        if (m_actor == null)
        {
            m_actor = GetComponent<BaseActor>();
        }

        if (m_autoPlace)
        {
            m_actor.OnPlaced();
        }

        if (m_model == null)
        {
            m_model = transform;
        }

        if (m_healthBar == null)
        {
            m_healthBar = GetComponentInChildren<HealthBar>();
        }

        m_health = m_maxHealth;
        UpdateHealthBar();

        // Randomizing can only turn these flags on, never off, because each is ORed with a coin
        // flip; with both false, each ends up true about half the time.
        if (m_randomizeBehavior)
        {
            m_shouldAutoWander |= UnityEngine.Random.value > 0.5f;
            m_shouldAutoAttackPlayer |= UnityEngine.Random.value > 0.5f;
        }

        if (m_shouldAutoWander)
        {
            m_actor.StartWandering();
        }

        m_attackTimer = m_initialAttackTime;
    }
    
    /// <summary>
    /// Replaces both the maximum and the current health, so calling it mid-fight also heals fully.
    /// </summary>
    public void SetHealth(int health)
    {
        m_maxHealth = health;
        m_health = m_maxHealth;
        UpdateHealthBar();
    }

    protected virtual void OnDestroy()
    {
        if (m_onDestroyCallback != null)
        {
            m_onDestroyCallback(this);
        }
    }
    
    protected virtual void OnCollisionEnter(Collision c)
    {
        // Enemies already marked for deletion are ignored, so a dying enemy neither loses more
        // health nor hurts the player.
        if (!m_actor.m_isMarkedForDeletion &&  c.gameObject.CompareTag("Player"))
        {
            TakeDamage(1, c);
            GameplayEventManager.Dispatch(GameplayEventId.PlayerDamaged, 1);
        }
    }
    
    protected virtual void Update()
    {
        // No behaviour runs before the actor is placed or after it is marked for deletion.
        if (!m_actor.HasBeenPlaced || m_actor.m_isMarkedForDeletion)
        {
            return;
        }
        
        if(m_shouldAutoLookAtPlayer)
        {
            LookTowardPlayer();
        }

        if (m_shouldValidatePosition)
        {
            m_positionValidationTImer += Time.deltaTime;
            // The check runs at most once per kPositionValidationTime; with 1.0 s at 60 fps, that
            // is roughly every 60 frames.
            if (m_positionValidationTImer >= kPositionValidationTime)
            {
                ValidatePosition();
                m_positionValidationTImer = 0.0f;
            }
        }
        
        if (m_shouldAutoAttackPlayer)
        {
            m_attackTimer -= Time.deltaTime;
            if (m_attackTimer <= 0.0f)
            {
                // The timer is reset before attacking, so with defaults the first attack comes at
                // 1 s and then one every 3 s.
                m_attackTimer = m_timeBetweenAttacks;
                DoAttack();
            }
        }
    }
    
    protected virtual void ValidatePosition()
    {
        // Casts from the camera to the actor's bounds center against terrain and world bounds. If
        // anything lies between them, the actor moves to half a unit before the hit point on the
        // camera side.
        Vector3 position = m_actor.GetBounds().center;
        Vector3 camPos = Camera.main.transform.position;

        Vector3 camToPos = position - camPos;
        float dist = camToPos.magnitude;
        camToPos.Normalize();

        RaycastHit hit;
        if (Physics.Raycast(camPos, camToPos, out hit, dist, Utils.kTerrainAndWorldBoundsLayerMask))
        {
            m_actor.transform.position = hit.point - camToPos * 0.5f;
        }
    }

    protected void LookTowardPlayer()
    {
        LookToward(Utils.GetOrientTowardCameraRotation());
    }

    protected void LookToward(Quaternion goal)
    {
        // Slerp by deltaTime times m_lookSpeed eases toward the goal each frame; a factor of 1 or
        // more snaps straight to it, since Unity clamps the factor.
        m_model.rotation = Quaternion.Slerp(m_model.rotation, goal, Time.deltaTime * m_lookSpeed);
    }

    protected void DoAttack()
    {
        // A projectile prefab takes priority; without one, only floating actors attack by ramming,
        // and any other enemy does nothing.
        if (m_projectilePrefab != null)
        {
            StartAttack(FireProjectileAtPlayer);
        }
        else if (m_actor is BaseFloatingActor)
        {
            StartAttack(RamPlayer);
        }
    }

	public void Pulse(Vector3 toScale, float time, Action onComplete = null)
	{
		// A ping-pong loop of one scales up to toScale and back again before calling onComplete.
		LeanTween.scale(gameObject, toScale, time).setLoopPingPong(1).setOnComplete(onComplete);
	}

    public virtual void StartAttack(Action onAttackStarted)
    {
        if(m_attackAudioEventData != null)
        {
            AudioManager.Instance.Play(m_attackAudioEventData);
        }

        // With a trigger set, the action runs 0.25 s after the animation starts; otherwise it runs
        // when the pulse finishes.
        if (!string.IsNullOrEmpty(m_attackAnimationTrigger))
        {
            m_actor.TriggerAnimation(m_attackAnimationTrigger);
            LeanTween.delayedCall(0.25f, onAttackStarted);
        }
        else
        {
            Pulse(gameObject.transform.localScale * 1.25f, 0.25f, onAttackStarted);
        }
    }

    public virtual void FireProjectileAtPlayer()
	{
        // Aims at the camera plus random jitter inside a 0.15-unit sphere, then turns that into a
        // unit direction from the muzzle.
        Vector3 toPlayer = Camera.main.transform.position + UnityEngine.Random.insideUnitSphere * 0.15f;
        toPlayer -= m_projectilePos.position;
        toPlayer.Normalize();

        Utils.FireProjectile(m_projectilePrefab, m_projectilePos.position, Utils.GetOrientTowardCameraRotation(toPlayer), toPlayer, true);
	}

    public virtual void RamPlayer()
    {
        Vector3 toPlayer = Camera.main.transform.position + UnityEngine.Random.insideUnitSphere * 0.15f;
        toPlayer -= transform.position;
        toPlayer.Normalize();

        BaseFloatingActor floatingActor = m_actor as BaseFloatingActor;
        if (floatingActor != null)
        {
            // The target is 0.2 units beyond the camera along the approach direction, so the actor
            // flies through the player's position.
            floatingActor.SetDesiredPos(Camera.main.transform.position + toPlayer * 0.2f, Vector3.up);
        }
    }

    public virtual void UpdateHealthBar()
    {
        if (m_healthBar == null)
            return;

        if (m_maxHealth <= 1)
        {
            m_healthBar.gameObject.SetActive(false);
        }
        else
        {
            m_healthBar.gameObject.SetActive(true);
            // For example, 3 of 4 health sets the fill to 0.75.
            m_healthBar.SetDesiredFillPercent((float)m_health / (float)m_maxHealth);
        }
    }

    public virtual bool TakeDamage(int amount, Collision collision)
    {
        // Hits before placement, or once health is already zero, are rejected with false, so
        // repeated hits on a dying enemy do nothing.
        if (!m_actor.HasBeenPlaced)
        {
            return false;
        }
        
        if (m_health <= 0)
        {
            return false;
        }
        
        if(m_damageAudioEvent != null)
        {
            AudioManager.Instance.Play(m_damageAudioEvent);
        }
        
        m_health -= amount;
        if (m_health <= 0)
        {
            // Clamped so overkill still reads zero; 1 health minus 3 damage becomes 0, not -2.
            m_health = 0;
            DestroySelf(m_deathDestroyDelay);
        }

        DoDamageVFX();
        UpdateHealthBar();

        // The collision must carry at least one contact, whose point and normal place the hit
        // effect.
        SpawnDamageVFX(collision.contacts[0].point, collision.contacts[0].normal);
        
        return true;
    }
    
    public virtual void SpawnDamageVFX(Vector3 pos, Vector3 normal)
    {
        if (m_damageVFXPrefab != null)
        {
            Instantiate(m_damageVFXPrefab, pos, Utils.GetOrientTowardCameraRotation(normal));
        }
    }

    public virtual void DestroySelf(float delay = 0.0f)
    {
        // Later calls return here, so death handling runs once even when several hits land
        // together.
        if (m_actor.m_isMarkedForDeletion)
        {
            return;
        }
        
        m_actor.OnPickedup();
        m_actor.m_isMarkedForDeletion = true;

        if (m_enableGravityOnDeath)
        {
            // The rigidbody is handed to physics so the body falls or drifts during the destroy
            // delay.
            m_actor.m_rigidbody.useGravity = true;
        }
        m_actor.m_rigidbody.isKinematic = false;
        
        Utils.SetLayerRecursively(gameObject, 0);
        
		GameplayEventManager.Dispatch(GameplayEventId.EnemyDestroyed, this);
        LeanTween.delayedCall(delay, RemoveFromPlay);
    }

    public virtual void RemoveFromPlay()
    {
        if (transform == null)
        {
            return;
        }
        
        // Death effects spawn at the bounds center before the object is destroyed.
        PlayDeathVFX(m_actor.GetBounds().center);
        Destroy(gameObject);
    }
    
    public virtual void PlayDeathVFX(Vector3 pos)
    {
        if (m_deathVFXPrefab != null)
        {
            Instantiate(m_deathVFXPrefab, pos, Quaternion.identity);
        }

        if (m_deathAudioEvent != null)
        {
            AudioManager.Instance.Play(m_deathAudioEvent);
        }
    }

    public void DoDamageVFX()
    {
        if (m_damageCoroutine != null)
        {
            // Stopping the previous flicker first keeps two coroutines from fighting over the
            // actor's color.
            StopCoroutine(m_damageCoroutine);
        }
        m_damageCoroutine = StartCoroutine(HandleFlicker(kDamageColor, 1, 0.25f));
    }

    protected IEnumerator HandleFlicker(Color color, int numFlickers = 1, float flickerTime = 0.5f)
    {   
        // Each flicker is tinted for half of flickerTime and normal for the other half; with 0.25
        // s, that is 0.125 s tinted and 0.125 s normal.
        float halfTime = flickerTime * 0.5f;
        for (int i = 0; i < numFlickers; ++i)
        {
            m_actor.SetColor(color);
            yield return new WaitForSeconds(halfTime);
            m_actor.ResetColor();
            yield return new WaitForSeconds(halfTime);
        }
        
        m_actor.ResetColor();
    }
}
