// Stand-in for LeanTween (tween library by Dented Pixel, not available here): the calls the game makes (move, moveLocal,
// moveLocalX/Y, scale, value forms, delayedCall, cancel, isTweening), advanced once a frame by an EngineLoop update hook
// with the scaled frame time (Time.deltaTime), as LeanTween's own Update does. Tweens made during the pass start with the
// next frame. A tween whose object has been destroyed ends quietly (no onComplete). EngineLoop.Reset drops every tween.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
    /// <summary>Every running tween, in creation order.</summary>
    public static List<LTDescr> s_tweens = new List<LTDescr>();
    private static int s_nextId = 1;

    /// <summary>
    /// Tweens are driven by the engine loop hooks that this module initializer registers, not by
    /// the Update of a LeanTween component; unlike LeanTween, which makes its own hidden GameObject
    /// carrying the component on init, this stub never creates one.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RegisterHooks()
    {
        EngineLoop.AddUpdateHook(delegate(float deltaTime) { update(deltaTime); });
        EngineLoop.AddResetHook(reset);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return push(gameObject, LTDescr.TweenKind.Move, to, time);
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        return push(gameObject, LTDescr.TweenKind.MoveLocal, to, time);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return push(gameObject, LTDescr.TweenKind.MoveLocalX, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return push(gameObject, LTDescr.TweenKind.MoveLocalY, new Vector3(to, 0f, 0f), time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return push(gameObject, LTDescr.TweenKind.Scale, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = push(gameObject, LTDescr.TweenKind.ValueFloat, new Vector3(to, 0f, 0f), time);
        d.from = new Vector3(from, 0f, 0f);
        return d;
    }

    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time)
    {
        LTDescr d = push(gameObject, LTDescr.TweenKind.ValueVector3, to, time);
        d.from = from;
        return d;
    }

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
    {
        LTDescr d = push(gameObject, LTDescr.TweenKind.ValueColor, Vector3.zero, time);
        d.fromColor = from;
        d.toColor = to;
        d.onUpdateColor = callOnUpdate;
        return d;
    }

    /// <summary>Calls back after delayTime seconds of (scaled) game time; not tied to any object.</summary>
    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        LTDescr d = push(null, LTDescr.TweenKind.DelayedCall, Vector3.zero, delayTime);
        d.onComplete = callback;
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        cancel(gameObject, false);
    }

    /// <summary>Stops every tween on the object (not its children); with callOnComplete their onComplete fires now.</summary>
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null))
        {
            return;
        }
        // Tweens that an onComplete called here starts are not cancelled.
        for (int i = 0, count = s_tweens.Count; i < count && i < s_tweens.Count; i++)
        {
            LTDescr d = s_tweens[i];
            if (d.active && ReferenceEquals(d.gameObject, gameObject))
            {
                d.active = false;
                if (callOnComplete && d.onComplete != null)
                {
                    d.onComplete();
                }
            }
        }
    }

    /// <summary>Stops the object's tween with that id (one that is over already is left alone).</summary>
    public static void cancel(GameObject gameObject, int uniqueId)
    {
        for (int i = 0; i < s_tweens.Count; i++)
        {
            if (s_tweens[i].active && s_tweens[i].id == uniqueId && ReferenceEquals(s_tweens[i].gameObject, gameObject))
            {
                s_tweens[i].active = false;
            }
        }
    }

    public static bool isTweening(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null))
        {
            return false;
        }
        for (int i = 0; i < s_tweens.Count; i++)
        {
            if (s_tweens[i].active && ReferenceEquals(s_tweens[i].gameObject, gameObject))
            {
                return true;
            }
        }
        return false;
    }

    public static bool isTweening(int uniqueId)
    {
        for (int i = 0; i < s_tweens.Count; i++)
        {
            if (s_tweens[i].active && s_tweens[i].id == uniqueId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Drops every tween without callbacks (EngineLoop reset hook).</summary>
    public static void reset()
    {
        s_tweens.Clear();
        s_nextId = 1;
    }

    /// <summary>One frame: steps the tweens that existed when the pass began, then fires onComplete of those that ended.</summary>
    public static void update(float deltaTime)
    {
        int count = s_tweens.Count;
        List<LTDescr> finished = null;
        for (int i = 0; i < count && i < s_tweens.Count; i++)
        {
            LTDescr d = s_tweens[i];
            if (!d.active)
            {
                continue;
            }
            bool done;
            try
            {
                done = d.Step(deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done)
            {
                if (finished == null)
                {
                    finished = new List<LTDescr>();
                }
                finished.Add(d);
            }
        }

        if (finished != null)
        {
            for (int i = 0; i < finished.Count; i++)
            {
                LTDescr d = finished[i];
                if (!d.active)
                {
                    continue;
                }
                d.active = false;
                if (d.onComplete != null && !d.IsOrphaned)
                {
                    try
                    {
                        d.onComplete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        s_tweens.RemoveAll(delegate(LTDescr d) { return !d.active; });
    }

    private static LTDescr push(GameObject gameObject, LTDescr.TweenKind kind, Vector3 to, float time)
    {
        LTDescr d = new LTDescr();
        d.id = s_nextId++;
        d.kind = kind;
        d.gameObject = gameObject;
        d.to = to;
        d.time = time;
        // Nothing bounds this list, so it grows with every push until update removes the tweens
        // that have ended; LeanTween instead keeps a fixed pool (400 tweens unless init is given
        // more) and logs an error once every slot is in use.
        s_tweens.Add(d);
        return d;
    }

    /// <summary>Eased fraction (0 at t = 0, 1 at t = 1) of the standard Penner curves and LeanTween's spring.</summary>
    public static float ease(LeanTweenType type, float t)
    {
        const float c1 = 1.70158f;
        const float c2 = c1 * 1.525f;
        const float c3 = c1 + 1f;
        const float c4 = 2f * Mathf.PI / 3f;
        const float c5 = 2f * Mathf.PI / 4.5f;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case LeanTweenType.easeInQuart: return t * t * t * t;
            case LeanTweenType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
            case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
            case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
            case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
            case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f
                    ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f
                    : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
            case LeanTweenType.easeInBounce: return 1f - BounceOut(1f - t);
            case LeanTweenType.easeOutBounce: return BounceOut(t);
            case LeanTweenType.easeInOutBounce:
                return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            case LeanTweenType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case LeanTweenType.easeOutBack: return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            case LeanTweenType.easeInOutBack:
                return t < 0.5f
                    ? (Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2)) / 2f
                    : (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
            case LeanTweenType.easeInElastic:
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * c4);
            case LeanTweenType.easeOutElastic:
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * c4) + 1f;
            case LeanTweenType.easeInOutElastic:
                if (t <= 0f) return 0f;
                if (t >= 1f) return 1f;
                return t < 0.5f
                    ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * c5)) / 2f
                    : (Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * c5)) / 2f + 1f;
            case LeanTweenType.easeSpring:
                // LeanTween's spring: overshoots, then settles on 1.
                t = Mathf.Clamp01(t);
                return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
            // A LeanTweenType with no case above is eased linearly here, so any curve this switch
            // does not list runs as a straight line.
            default:
                return t;
        }
    }

    private static float BounceOut(float t)
    {
        const float n1 = 7.5625f;
        const float d1 = 2.75f;
        if (t < 1f / d1)
        {
            return n1 * t * t;
        }
        if (t < 2f / d1)
        {
            t -= 1.5f / d1;
            return n1 * t * t + 0.75f;
        }
        if (t < 2.5f / d1)
        {
            t -= 2.25f / d1;
            return n1 * t * t + 0.9375f;
        }
        t -= 2.625f / d1;
        return n1 * t * t + 0.984375f;
    }
}
