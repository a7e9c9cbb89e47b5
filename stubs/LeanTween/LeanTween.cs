// Stand-in for the LeanTween library (not served by NuGet): a small tween engine written for this project.
// Tweens are advanced once per frame by a hidden "~LeanTween" object. Each tween reads its start value when it
// actually starts (after its delay), applies the eased value every frame, and calls onComplete once after the
// final value; one whose target GameObject was destroyed is dropped silently.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutBack, easeInOutElastic }

/// <summary>A cubic Bezier path: points in groups of four (start, control 1, control 2, end).</summary>
public class LTBezierPath
{
    public Vector3[] pts;
    public LTBezierPath(Vector3[] pts) { this.pts = (Vector3[])pts.Clone(); }
}

public class LTDescr
{
    public Action onComplete;
    internal GameObject target;
    internal float time, delay, passed;
    internal int repeat = 1; // plays in all; negative = forever
    internal bool started, dead;
    internal LeanTweenType ease;
    internal Action init;
    internal Action<float> apply;
    internal Delegate onUpdate;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    /// <summary>Plays the tween this many times in all, each time from the start value; -1 repeats forever.</summary>
    public LTDescr setRepeat(int repeat) { this.repeat = repeat; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { this.onUpdate = onUpdate; return this; }
    /// <summary>Stops this tween, without onComplete, if it animates gameObject.</summary>
    public LTDescr cancel(GameObject gameObject)
    {
        if (ReferenceEquals(target, gameObject)) LeanTween.remove(this);
        return this;
    }

    internal void tick(float dt)
    {
        if (!started)
        {
            delay -= dt;
            if (delay > 1e-5f) return;
            started = true;
            dt = Math.Max(0, -delay);
            if (init != null) init();
        }
        passed += dt;
        bool end = time <= 0 || passed >= time - 1e-5f;
        apply(LeanTween.Ease(ease, end ? 1 : passed / time));
        if (!end) return;
        if (repeat < 0 || --repeat > 0) { passed = Math.Max(0, passed - time); return; }
        LeanTween.remove(this);
        if (onComplete != null) onComplete();
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static Runner runner;

    class Runner : MonoBehaviour
    {
        void Update() { LeanTween.update(); }
    }

    static void update()
    {
        float dt = Time.deltaTime;
        foreach (var d in tweens.ToArray())
        {
            if (d.dead) continue;
            if (d.target == null) { remove(d); continue; }
            try { d.tick(dt); }
            catch (Exception e) { remove(d); Debug.LogException(e); }
        }
    }

    internal static void remove(LTDescr d) { d.dead = true; tweens.Remove(d); }

    static LTDescr add(GameObject target, float time, Action init, Action<float> apply)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        var d = new LTDescr { target = target, time = time, init = init, apply = apply };
        tweens.Add(d);
        return d;
    }

    /// <summary>Stops every tween on gameObject, without calling onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (var d in tweens.ToArray()) if (ReferenceEquals(d.target, gameObject)) remove(d);
    }

    // Lerps that return the end value exactly at e == 1.
    static float L(float a, float b, float e) { return e == 1 ? b : a + (b - a) * e; }
    static Vector3 L(Vector3 a, Vector3 b, float e) { return new Vector3(L(a.x, b.x, e), L(a.y, b.y, e), L(a.z, b.z, e)); }
    static Color L(Color a, Color b, float e) { return new Color(L(a.r, b.r, e), L(a.g, b.g, e), L(a.b, b.b, e), L(a.a, b.a, e)); }

    internal static float Ease(LeanTweenType type, float x)
    {
        if (x <= 0) return 0;
        if (x >= 1) return 1;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return x * x;
            case LeanTweenType.easeOutQuad: return x * (2 - x);
            case LeanTweenType.easeInOutQuad: return x < 0.5f ? 2 * x * x : 1 - 2 * (1 - x) * (1 - x);
            case LeanTweenType.easeOutBack:
                {
                    const float s = 1.70158f;
                    float y = x - 1;
                    return 1 + y * y * ((s + 1) * y + s);
                }
            case LeanTweenType.easeInOutElastic:
                {
                    float c = 2 * Mathf.PI / 4.5f, w = Mathf.Sin((20 * x - 11.125f) * c) / 2;
                    return x < 0.5f ? -Mathf.Pow(2, 20 * x - 10) * w : Mathf.Pow(2, 10 - 20 * x) * w + 1;
                }
            default: return x;
        }
    }

    static LTDescr vec(GameObject go, float time, Func<Vector3> get, Action<Vector3> set, Vector3 to)
    {
        Vector3 from = Vector3.zero;
        return add(go, time, () => from = get(), e => set(L(from, to, e)));
    }

    /// <summary>Moves transform.position.</summary>
    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        return vec(go, time, () => go.transform.position, v => go.transform.position = v, to);
    }

    /// <summary>Moves anchoredPosition.</summary>
    public static LTDescr move(RectTransform rt, Vector3 to, float time)
    {
        return vec(rt.gameObject, time, () => rt.anchoredPosition, v => rt.anchoredPosition = v, to);
    }

    /// <summary>Moves transform.position along cubic Bezier segments (groups of four points), equal time each.</summary>
    public static LTDescr move(GameObject go, Vector3[] path, float time)
    {
        var p = (Vector3[])path.Clone();
        return add(go, time, null, e =>
        {
            int n = p.Length / 4, i = Math.Min((int)(e * n), n - 1), k = 4 * i;
            float u = e * n - i, v = 1 - u;
            go.transform.position = v * v * v * p[k] + 3 * v * v * u * p[k + 1] + 3 * v * u * u * p[k + 2] + u * u * u * p[k + 3];
        });
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        return vec(go, time, () => go.transform.localScale, v => go.transform.localScale = v, to);
    }

    public static LTDescr scale(RectTransform rt, Vector3 to, float time) { return scale(rt.gameObject, to, time); }

    /// <summary>Fades the colour alpha of the Graphic components (Image, Text) on the object.</summary>
    public static LTDescr alpha(RectTransform rt, float to, float time) { return fade<Graphic>(rt.gameObject, to, time); }

    /// <summary>Fades the colour alpha of the Text on the object.</summary>
    public static LTDescr textAlpha(RectTransform rt, float to, float time) { return fade<Text>(rt.gameObject, to, time); }

    static LTDescr fade<T>(GameObject go, float to, float time) where T : Graphic
    {
        T[] g = null;
        float[] from = null;
        return add(go, time, () => { g = go.GetComponents<T>(); from = g.Select(x => x.color.a).ToArray(); }, e =>
        {
            for (int i = 0; i < g.Length; i++)
                if (g[i] != null) { var c = g[i].color; c.a = L(from[i], to, e); g[i].color = c; }
        });
    }

    /// <summary>Turns the object by degrees about axis (through its own pivot), adding the angle progressively.</summary>
    public static LTDescr rotateAround(GameObject go, Vector3 axis, float degrees, float time)
    {
        float last = 0, m = axis.magnitude;
        if (m > 0) axis /= m;
        return add(go, time, null, e => { float a = degrees * e; go.transform.Rotate(axis * (a - last)); last = a; });
    }

    public static LTDescr rotateAround(RectTransform rt, Vector3 axis, float degrees, float time)
    {
        return rotateAround(rt.gameObject, axis, degrees, time);
    }

    // value tweens do their work through setOnUpdate.
    static LTDescr val<T>(GameObject go, float time, Func<float, T> f)
    {
        LTDescr d = null;
        return d = add(go, time, null, e => { var u = d.onUpdate as Action<T>; if (u != null) u(f(e)); });
    }

    public static LTDescr value(GameObject go, float from, float to, float time) { return val(go, time, e => L(from, to, e)); }
    public static LTDescr value(GameObject go, Vector2 from, Vector2 to, float time) { return val(go, time, e => (Vector2)L(from, to, e)); }
    public static LTDescr value(GameObject go, Vector3 from, Vector3 to, float time) { return val(go, time, e => L(from, to, e)); }
    public static LTDescr value(GameObject go, Color from, Color to, float time) { return val(go, time, e => L(from, to, e)); }
}
