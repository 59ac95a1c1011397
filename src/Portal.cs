using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shooter mode portal on a wall or in the air. It opens, carries each spawned enemy out of its far end
/// (m_endPoint) to the enemy's destination, tosses the boss out, sucks targets in, goes dormant between waves and closes.
/// Its look follows the animator bools "Open" and "Dormant" and the scale of m_model.
/// </summary>
public class Portal : MonoBehaviour
{
    [Tooltip("Far end of the portal, where spawned enemies come from and absorbed targets go to")]
    public Transform m_endPoint;
    [Tooltip("Visible part of the portal, scaled to show it open, dormant or closed")]
    public Transform m_model;
    [Tooltip("Animator of the portal (bools Open and Dormant), optional")]
    public Animator m_animator;
    [Tooltip("Scale of the model while the portal is dormant")]
    public float m_dormantScale = 0.5f;
    [Tooltip("Time in seconds to open, close or go dormant")]
    public float m_transitionTime = 0.5f;
    [Tooltip("Distance in meters in front of the portal that objects pass on their way out or in")]
    public float m_mouthDistance = 0.2f;

    [HideInInspector]
    public bool m_isOpen;
    [HideInInspector]
    public bool m_isDormant;

    protected Vector3 m_modelOpenScale = Vector3.one;

    protected void Awake()
    {
        if (m_animator == null)
        {
            m_animator = GetComponentInChildren<Animator>(true);
        }

        if (m_model != null)
        {
            m_modelOpenScale = m_model.localScale;
            m_model.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Opens the portal (also wakes it from dormancy).
    /// </summary>
    public void Open()
    {
        m_isOpen = true;
        m_isDormant = false;
        ShowState(m_modelOpenScale);
    }

    /// <summary>
    /// Closes the portal.
    /// </summary>
    public void Close()
    {
        m_isOpen = false;
        m_isDormant = false;
        ShowState(Vector3.zero);
    }

    /// <summary>
    /// Shrinks the open portal to a quiet state between waves.
    /// </summary>
    public void BecomeDormant()
    {
        m_isDormant = true;
        ShowState(m_modelOpenScale * m_dormantScale);
    }

    /// <summary>
    /// Carries the enemy from the portal's far end out through its mouth to the destination over the given time,
    /// growing it to its size and standing it on the destination's normal facing the player, then calls onArrived.
    /// </summary>
    public void SpawnEnemy(Transform enemy, float time, Vector3 dest, Vector3 normal, Action onArrived)
    {
        StartCoroutine(HandleSpawnEnemy(enemy, time, dest, normal, onArrived));
    }

    /// <summary>
    /// Throws the object out of the portal to a point offset in front of it, over the given time.
    /// </summary>
    /// <param name="obj">Object to throw out (e.g. the boss)</param>
    /// <param name="offset">Distance in meters in front of the portal where the object lands</param>
    /// <param name="time">Time in seconds of the throw</param>
    /// <param name="optCloseWhenDone">Whether or not the portal closes once the object is out</param>
    public void TossOut(Transform obj, float offset, float time, bool optCloseWhenDone)
    {
        StartCoroutine(HandleTossOut(obj, offset, time, optCloseWhenDone));
    }

    /// <summary>
    /// Sucks the target in: it flies through the portal's mouth to its far end, shrinking away, over the given time.
    /// </summary>
    public void AbsorbTarget(Transform target, float time)
    {
        StartCoroutine(HandleAbsorbTarget(target, time));
    }

    protected void ShowState(Vector3 modelScale)
    {
        if (m_animator != null)
        {
            m_animator.SetBool("Open", m_isOpen);
            m_animator.SetBool("Dormant", m_isDormant);
        }

        if (m_model != null)
        {
            LeanTween.cancel(m_model.gameObject);
            LeanTween.scale(m_model.gameObject, modelScale, m_transitionTime).setEase(LeanTweenType.easeInOutSine);
        }
    }

    protected Vector3 EndPosition
    {
        get { return m_endPoint != null ? m_endPoint.position : transform.position - transform.up * m_mouthDistance; }
    }

    protected Vector3 MouthPosition
    {
        get { return transform.position + transform.up * m_mouthDistance; }
    }

    protected IEnumerator HandleSpawnEnemy(Transform enemy, float time, Vector3 dest, Vector3 normal, Action onArrived)
    {
        if (enemy == null)
        {
            yield break;
        }

        Rigidbody body = enemy.GetComponent<Rigidbody>();
        bool wasKinematic = body != null && body.isKinematic;
        if (body != null)
        {
            body.isKinematic = true;
        }

        Vector3 fullScale = enemy.localScale;
        Vector3 start = EndPosition;
        Quaternion endRotation = Utils.GetOrientTowardCameraRotation(normal);

        yield return StartCoroutine(MoveAlongCurve(enemy, start, MouthPosition, dest, fullScale * 0.1f, fullScale, endRotation, time));

        if (enemy == null)
        {
            yield break;
        }

        if (body != null)
        {
            body.isKinematic = wasKinematic;
            if (!wasKinematic)
            {
                body.velocity = Vector3.zero;
            }
        }

        if (onArrived != null)
        {
            onArrived();
        }
    }

    protected IEnumerator HandleTossOut(Transform obj, float offset, float time, bool optCloseWhenDone)
    {
        if (obj == null)
        {
            yield break;
        }

        Vector3 fullScale = obj.localScale;
        Vector3 landing = transform.position + transform.up * offset;
        Quaternion endRotation = Utils.GetOrientTowardCameraRotation();
        Vector3 apex = Vector3.Lerp(MouthPosition, landing, 0.5f) + Vector3.up * Mathf.Max(offset, m_mouthDistance);

        yield return StartCoroutine(MoveAlongCurve(obj, EndPosition, apex, landing, fullScale * 0.1f, fullScale, endRotation, time));

        if (optCloseWhenDone)
        {
            Close();
        }
    }

    protected IEnumerator HandleAbsorbTarget(Transform target, float time)
    {
        if (target == null)
        {
            yield break;
        }

        Rigidbody body = target.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.isKinematic = true;
        }

        yield return StartCoroutine(MoveAlongCurve(target, target.position, MouthPosition, EndPosition, target.localScale, Vector3.zero, target.rotation, time));
    }

    /// <summary>
    /// Moves the object along the three point curve, scaling it and turning it to the end rotation, over the given time.
    /// Stops if the object is destroyed on the way.
    /// </summary>
    protected IEnumerator MoveAlongCurve(Transform obj, Vector3 start, Vector3 mid, Vector3 end, Vector3 startScale, Vector3 endScale, Quaternion endRotation, float time)
    {
        Quaternion startRotation = obj.rotation;
        float timer = 0f;

        while (timer < time)
        {
            if (obj == null)
            {
                yield break;
            }

            float t = Mathf.Clamp01(timer / time);
            obj.position = Utils.ThreePointLerp(start, mid, end, t);
            obj.localScale = Vector3.Lerp(startScale, endScale, t);
            obj.rotation = Quaternion.Slerp(startRotation, endRotation, t);

            yield return null;
            timer += Time.deltaTime;
        }

        if (obj == null)
        {
            yield break;
        }

        obj.position = end;
        obj.localScale = endScale;
        obj.rotation = endRotation;
    }
}
