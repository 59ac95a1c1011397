/*
 * Passes the DestroyPoop animation event to a Toilet, found on this object or its parents when
 * none is assigned.
 */
using UnityEngine;

public class ToiletAnimationEventCatcher : MonoBehaviour
{
    [Tooltip("taret toilet script")]
    public Toilet m_toilet;

    public void Awake()
    {
        if (m_toilet == null)
        {
            m_toilet = GetComponentInParent<Toilet>();
        }
    }

    public void DestroyPoop()
    {
        m_toilet.DestroyPoop();
    }
}
