using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full screen tint of shooter mode: fades or flickers the screen colour (an Image over the view).
/// It also keeps the player's health: PlayerDamaged takes health and flashes the screen red, PlayerHealed gives it back,
/// and at zero health it sends PlayerDeath and shows UIManager's shooter lose overlay. Entering the mech (PlayerMechStarted)
/// starts the battle at full health.
/// </summary>
public class DamageTinter : MonoBehaviour
{
    [Tooltip("Full screen image whose colour tints the view")]
    public Image m_image;
    [Tooltip("Colour the screen flashes when the player takes damage")]
    public Color m_damageColor = new Color(1f, 0f, 0f, 0.5f);
    [Tooltip("Time in seconds the damage flash takes to fade out")]
    public float m_damageFlashTime = 0.5f;
    [Tooltip("Health of the player when full")]
    public int m_maxHealth = 10;
    [Tooltip("HUD bar that shows the player's health, optional")]
    public HealthBar m_healthBar;

    protected int m_health;
    protected Coroutine m_flickerCoroutine;

    public int Health { get { return m_health; } }

    protected void Awake()
    {
        if (m_image == null)
        {
            m_image = GetComponent<Image>();
        }

        if (m_image != null)
        {
            // the tint must not catch the player's taps
            m_image.raycastTarget = false;
            m_image.color = Color.clear;
        }

        m_health = m_maxHealth;

        GameplayEventManager.Register(GameplayEventId.PlayerDamaged, OnPlayerDamaged);
        GameplayEventManager.Register(GameplayEventId.PlayerHealed, OnPlayerHealed);
        GameplayEventManager.Register(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
    }

    protected void OnDestroy()
    {
        GameplayEventManager.Unregister(GameplayEventId.PlayerDamaged, OnPlayerDamaged);
        GameplayEventManager.Unregister(GameplayEventId.PlayerHealed, OnPlayerHealed);
        GameplayEventManager.Unregister(GameplayEventId.PlayerMechStarted, OnPlayerMechStarted);
    }

    /// <summary>
    /// Fades the screen colour from one colour to the other over the given time.
    /// </summary>
    public void DoFade(Color from, Color to, float time)
    {
        StopTint();
        SetColor(from);

        if (time <= 0f)
        {
            SetColor(to);
            return;
        }

        LeanTween.value(gameObject, SetColor, from, to, time);
    }

    /// <summary>
    /// Flickers the screen between two colours count times, each colour shown for interval seconds, ending on b.
    /// </summary>
    public void DoFlicker(Color a, Color b, float interval, int count)
    {
        StopTint();
        m_flickerCoroutine = StartCoroutine(HandleFlicker(a, b, interval, count));
    }

    protected IEnumerator HandleFlicker(Color a, Color b, float interval, int count)
    {
        for (int i = 0; i < count; i++)
        {
            SetColor(a);
            yield return new WaitForSeconds(interval);
            SetColor(b);
            yield return new WaitForSeconds(interval);
        }

        SetColor(b);
        m_flickerCoroutine = null;
    }

    protected void StopTint()
    {
        LeanTween.cancel(gameObject);

        if (m_flickerCoroutine != null)
        {
            StopCoroutine(m_flickerCoroutine);
            m_flickerCoroutine = null;
        }
    }

    protected void SetColor(Color color)
    {
        if (m_image != null)
        {
            m_image.color = color;
        }
    }

    /// <summary>
    /// Takes the damage (an int payload, 1 without one) from the player's health and flashes the screen;
    /// at zero the player dies: PlayerDeath goes out and the lose overlay shows.
    /// </summary>
    protected void OnPlayerDamaged(object data)
    {
        if (m_health <= 0)
        {
            return;
        }

        int amount = data is int ? (int)data : 1;
        m_health = Mathf.Max(0, m_health - amount);
        ShowHealth();

        DoFade(m_damageColor, Color.clear, m_damageFlashTime);

        if (m_health == 0)
        {
            GameplayEventManager.Dispatch(GameplayEventId.PlayerDeath);

            if (UIManager.Instance != null && UIManager.Instance.m_shooterLoseOverlay != null)
            {
                UIManager.Instance.m_shooterLoseOverlay.ShowSelf();
            }
        }
    }

    /// <summary>
    /// Gives back the healed amount (an int payload), up to full health. A dead player stays dead while the lose overlay
    /// is up: only its Retry (which closes it) heals him.
    /// </summary>
    protected void OnPlayerHealed(object data)
    {
        if (m_health <= 0 && UIManager.Instance != null && UIManager.Instance.CurrentOverlay == UIManager.Instance.m_shooterLoseOverlay)
        {
            return;
        }

        int amount = data is int ? (int)data : m_maxHealth;
        m_health = Mathf.Min(m_maxHealth, m_health + amount);
        ShowHealth();
    }

    /// <summary>
    /// A new battle starts at full health.
    /// </summary>
    protected void OnPlayerMechStarted(object data)
    {
        m_health = m_maxHealth;
        ShowHealth();
    }

    protected void ShowHealth()
    {
        if (m_healthBar != null)
        {
            m_healthBar.SetDesiredFillPercent((float)m_health / m_maxHealth);
        }
    }
}
