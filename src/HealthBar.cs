using UnityEngine;

/// <summary>
/// Health bar of an enemy: its fill (the x scale of m_fill) eases toward the fraction it is given, or jumps there.
/// </summary>
public class HealthBar : MonoBehaviour
{
    [Tooltip("Transform of the bar's fill; its local x scale is the filled fraction (this transform when empty)")]
    public Transform m_fill;
    [Tooltip("Fraction of the bar per second the fill moves toward its desired value")]
    public float m_fillSpeed = 1f;

    protected float m_currentFill = 1f;
    protected float m_desiredFill = 1f;
    protected Vector3 m_fullScale = Vector3.one;
    protected bool m_initialized;

    protected void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Remembers the full size of the fill (also when the bar is set before it was ever active).
    /// </summary>
    protected void Initialize()
    {
        if (m_initialized)
        {
            return;
        }

        if (m_fill == null)
        {
            m_fill = transform;
        }

        m_fullScale = m_fill.localScale;
        m_initialized = true;
    }

    /// <summary>
    /// Sets the fraction (0 to 1) the bar should show; it eases there, or jumps when instant.
    /// </summary>
    public void SetDesiredFillPercent(float percent, bool instant = false)
    {
        m_desiredFill = Mathf.Clamp01(percent);

        if (instant)
        {
            m_currentFill = m_desiredFill;
            ApplyFill();
        }
    }

    protected void Update()
    {
        if (m_currentFill == m_desiredFill)
        {
            return;
        }

        m_currentFill = Mathf.MoveTowards(m_currentFill, m_desiredFill, m_fillSpeed * Time.deltaTime);
        ApplyFill();
    }

    protected void ApplyFill()
    {
        Initialize();

        m_fill.localScale = new Vector3(m_fullScale.x * m_currentFill, m_fullScale.y, m_fullScale.z);
    }
}
