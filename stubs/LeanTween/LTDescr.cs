// Stand-in for LTDescr (LeanTween tween library by Dented Pixel, not available here): one tween with LeanTween's fluent
// setters. LeanTween.update advances it once a frame; the timing follows LeanTween 2.x: while the delay lasts it only counts
// down, then (next frame) onStart fires and the start value is taken, each frame after adds the frame time, applies the
// eased value and calls onUpdate; onComplete fires after the last step (after the whole frame's pass).
using System;
using UnityEngine;

public class LTDescr
{
    /// <summary>What a tween drives.</summary>
    public enum TweenKind
    {
        Move,
        MoveLocal,
        MoveLocalX,
        MoveLocalY,
        Scale,
        ValueFloat,
        ValueVector3,
        ValueColor,
        DelayedCall,
    }

    public int id;
    public TweenKind kind;
    /// <summary>The tweened object (null for delayedCall, which no cancel(GameObject) reaches).</summary>
    public GameObject gameObject;
    public Vector3 from;
    public Vector3 to;
    public Color fromColor;
    public Color toColor;
    public float time;
    public float passed;
    public float delay;
    public float direction = 1f;
    public LeanTweenType easeType = LeanTweenType.linear;
    public LeanTweenType loopType = LeanTweenType.once;
    public int loopCount;
    public bool hasInitialized;
    /// <summary>False once finished or cancelled.</summary>
    public bool active = true;

    public Action onStart;
    public Action onComplete;
    public Action<float> onUpdateFloat;
    public Action<Vector3> onUpdateVector3;
    public Action<Color> onUpdateColor;

    public int uniqueId { get { return id; } }

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public LTDescr setEaseInOutSine()
    {
        return setEase(LeanTweenType.easeInOutSine);
    }

    /// <summary>Plays there and back `loops` times; 0 or less loops for ever (LeanTween: loops * 2 half-trips).</summary>
    public LTDescr setLoopPingPong(int loops)
    {
        loopType = LeanTweenType.pingPong;
        loopCount = loops == 0 ? -1 : loops * 2;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        this.onStart = onStart;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector3> onUpdate)
    {
        onUpdateVector3 = onUpdate;
        return this;
    }

    /// <summary>True when the tween's object has been destroyed (the tween then ends without onComplete).</summary>
    public bool IsOrphaned
    {
        get { return kind != TweenKind.DelayedCall && gameObject == null; }
    }

    /// <summary>One frame of the tween; true when it has finished all its loops (or lost its object).</summary>
    public bool Step(float dt)
    {
        if (delay > 0f || direction == 0f)
        {
            delay -= dt;
            return false;
        }
        if (IsOrphaned)
        {
            return true;
        }
        if (!hasInitialized)
        {
            Init();
        }

        passed += dt * direction;
        float ratio = time > 0f ? Mathf.Clamp01(passed / time) : (direction > 0f ? 1f : 0f);
        Apply(LeanTween.ease(easeType, ratio));

        bool finished = direction > 0f ? passed >= time : passed <= 0f;
        if (finished)
        {
            loopCount--;
            if (loopType == LeanTweenType.pingPong)
            {
                direction = -direction;
            }
            else
            {
                passed = 0f;
            }
            return loopCount == 0 || loopType == LeanTweenType.once;
        }
        return false;
    }

    private void Init()
    {
        hasInitialized = true;
        if (onStart != null)
        {
            onStart();
        }
        if (IsOrphaned)
        {
            return;
        }
        switch (kind)
        {
            case TweenKind.Move:
                from = gameObject.transform.position;
                break;
            case TweenKind.MoveLocal:
                from = gameObject.transform.localPosition;
                break;
            case TweenKind.MoveLocalX:
                from = new Vector3(gameObject.transform.localPosition.x, 0f, 0f);
                break;
            case TweenKind.MoveLocalY:
                from = new Vector3(gameObject.transform.localPosition.y, 0f, 0f);
                break;
            case TweenKind.Scale:
                from = gameObject.transform.localScale;
                break;
        }
    }

    private void Apply(float e)
    {
        Vector3 vec = from + (to - from) * e;
        float value = from.x + (to.x - from.x) * e;
        if (kind != TweenKind.DelayedCall && !IsOrphaned)
        {
            Transform t = gameObject.transform;
            switch (kind)
            {
                case TweenKind.Move:
                    t.position = vec;
                    break;
                case TweenKind.MoveLocal:
                    t.localPosition = vec;
                    break;
                case TweenKind.MoveLocalX:
                    t.localPosition = new Vector3(value, t.localPosition.y, t.localPosition.z);
                    break;
                case TweenKind.MoveLocalY:
                    t.localPosition = new Vector3(t.localPosition.x, value, t.localPosition.z);
                    break;
                case TweenKind.Scale:
                    t.localScale = vec;
                    break;
            }
        }

        if (kind == TweenKind.ValueColor)
        {
            Color c = new Color(
                fromColor.r + (toColor.r - fromColor.r) * e,
                fromColor.g + (toColor.g - fromColor.g) * e,
                fromColor.b + (toColor.b - fromColor.b) * e,
                fromColor.a + (toColor.a - fromColor.a) * e);
            if (onUpdateColor != null)
            {
                onUpdateColor(c);
            }
        }
        if (onUpdateFloat != null)
        {
            bool isFloat = kind == TweenKind.ValueFloat || kind == TweenKind.MoveLocalX || kind == TweenKind.MoveLocalY;
            onUpdateFloat(isFloat ? value : e);
        }
        if (onUpdateVector3 != null)
        {
            onUpdateVector3(vec);
        }
    }
}
