/*
 * Draws a sagging line between two BridgeEnd objects with a LineRenderer and redraws it every
 * frame. It also links both ends back to the bridge, so destroying either end removes the bridge
 * and both ends.
 */
using UnityEngine;

public class Bridge : BaseWorldObject
{
    [Tooltip("Start of the bridge")]
    public BridgeEnd m_start;
    [Tooltip("The end of the bridge")]
    public BridgeEnd m_end;

    [Tooltip("Line renderer component used to visualize the bridge")]
    public LineRenderer m_lineRenderer;
    [Tooltip("Number of segments to use in the line renderer")]
    public int m_numSegments = 10;

    protected override void Awake()
    {
        base.Awake();

        if(m_lineRenderer == null)
        {
            m_lineRenderer = GetComponent<LineRenderer>();
        }
        // The point count must match m_numSegments before UpdateBridge writes positions 0 to
        // m_numSegments - 1.
        m_lineRenderer.numPositions = m_numSegments;

        m_start.Init(this);
        m_end.Init(this);

        UpdateBridge();
    }

    void Update()
    {
        UpdateBridge();
    }

    /// <summary>
    /// Each end's OnDestroy calls back into this method, so it can be entered again during
    /// teardown; the null checks skip objects that already compare as null.
    /// </summary>
    public void BridgeEndDestroyed()
    {
        //Destroy the whole bridge along with both of its ends
        if (m_end != null)
        {
            Destroy(m_end.gameObject);
        }
        if (m_start != null)
        {
            Destroy(m_start.gameObject);
        }
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    void UpdateBridge()
    {
        Vector3 posA = m_start.transform.position;
        Vector3 posC = m_end.transform.position;
        Vector3 diff = posC - posA;
        // The control point is the midpoint, lowered by log base 6 of the span: a span of 6 sags 1
        // unit and a span of 36 sags 2. Spans below 1 give negative values, clamped so the
        // midpoint rises at most 0.1.
        Vector3 posB = (posA + diff / 2.0f) + Vector3.down * Mathf.Max(-0.1f, Mathf.Log(diff.magnitude, 6.0f));
        for (int i = 0; i < m_numSegments; ++i)
        {
            // Spreads t from 0 to 1 across the points; with 10 segments, t steps by 1/9. Needs at
            // least two segments.
            float t = (float)i / (m_numSegments - 1);
            m_lineRenderer.SetPosition(i, Utils.ThreePointLerp(posA, posB, posC, t));
        }
    }

    public float GetLength()
    {
        // Straight distance between the two ends, not the length of the drawn curve.
        return Vector3.Distance(m_start.transform.position, m_end.transform.position);
    }

    public Vector3 GetPointOnBridge(float t)
    {
        Vector3 posA = m_start.transform.position;
        Vector3 posC = m_end.transform.position;
        Vector3 diff = posC - posA;
        // Uses the same control point as UpdateBridge, so the returned points lie on the drawn
        // line.
        Vector3 posB = (posA + diff / 2.0f) + Vector3.down * Mathf.Max(-0.1f, Mathf.Log(diff.magnitude, 6.0f));
        return Utils.ThreePointLerp(posA, posB, posC, t);
    }
}
