using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A game element that is seen: it stands on the pixel grid (through its PixelTransform), can be shown and hidden,
/// and has the little animations (tremble, jumps, scale, local moves) that its subclasses play.
/// </summary>
public partial class GameVisualElement : GameElement
{
    /// <summary> When on, world elements keep their depth aligned to the view every frame. </summary>
    public static bool CONTINUOUS_ALIGN_TO_VIEW = false;

    [NonSerialized] public bool hoveringTP;
    [NonSerialized] public bool ignoreInputBlocking;
    [NonSerialized] private bool savedIgnoreInputBlocking;
    [NonSerialized] private bool hidden;
    [NonSerialized] private PixelTransform _pixelTransform;

    public PixelTransform pixelTransform
    {
        get
        {
            if (_pixelTransform == null) _pixelTransform = this.GetOrAddComponent<PixelTransform>();
            return _pixelTransform;
        }
    }

    public Vector3 SmoothPos => pixelTransform.SmoothPos;
    public Vector3 SmoothLocalPos => pixelTransform.SmoothLocalPos;

    public virtual void SetPos(Vector3 p, bool moving = false)
    {
        pixelTransform.SetPos(p, moving);
    }

    public virtual void SetLocalPos(Vector3 p, bool moving = false)
    {
        pixelTransform.SetLocalPos(p, moving);
    }

    public virtual void Show()
    {
        hidden = false;
        go.SetActive(true);
    }

    public virtual void Hide()
    {
        hidden = true;
        go.SetActive(false);
    }

    public virtual bool IsHidden()
    {
        return hidden || !go.activeSelf;
    }

    /// <summary> Whether the player can act on this element now: it is shown, and no special focus (tutorial) blocks it. </summary>
    public virtual bool CanInteract()
    {
        return !IsHidden() && (ignoreInputBlocking || !FocusGroupStatics.InSpecialFocus);
    }

    /// <summary> Lets this element take input while a tutorial blocks the rest. </summary>
    public void TemporarySetIgnoreInputBlocking()
    {
        savedIgnoreInputBlocking = ignoreInputBlocking;
        ignoreInputBlocking = true;
    }

    public void RestoreIgnoreInputBlocking()
    {
        ignoreInputBlocking = savedIgnoreInputBlocking;
    }

    /// <summary> Shakes the pixel transform around its place for a period, with a wave of wave_period, then puts it back. </summary>
    public IEnumerator TrembleCO(PixelTransform pt, float period, float wave_period, float xMagnitude, float yMagnitude)
    {
        return MoveAroundCO(pt, period, t =>
        {
            float fade = 1 - Mathf.Clamp01(t / period);
            float w = wave_period > 0 ? t / wave_period * Mathf.PI * 2 : 0;
            return new Vector3(Mathf.Sin(w) * xMagnitude, Mathf.Cos(w * 1.3f) * yMagnitude, 0) * fade;
        });
    }

    /// <summary> Makes the pixel transform hop up and down (magnitudes in pixels) for a period, then puts it back. </summary>
    public IEnumerator JumpsCO(PixelTransform pt, float period, float wave_period, float xMagnitude, float yMagnitude)
    {
        return MoveAroundCO(pt, period, t =>
        {
            float hop = Mathf.Abs(Mathf.Sin(wave_period > 0 ? t / wave_period * Mathf.PI : 0));
            return new Vector3(hop * xMagnitude, hop * yMagnitude, 0);
        });
    }

    /// <summary> Offsets the pixel transform from its place by offsetAt(time) (in pixels) for a period, then puts it back. </summary>
    private IEnumerator MoveAroundCO(PixelTransform pt, float period, System.Func<float, Vector3> offsetAt)
    {
        if (pt == null) yield break;
        Vector3 start = pt.SmoothLocalPos;
        float t = 0;
        while (t < period)
        {
            t += Time.deltaTime;
            pt.SetLocalPos(start + ViewGrid.PixelToWorld(offsetAt(t)), true);
            yield return null;
        }
        pt.SetLocalPos(start);
    }

    /// <summary> Scales tr from fromScale to toScale over the period along the curve, telling onStep the curve's value. </summary>
    public IEnumerator ScaleCO(Transform tr, float period, float fromScale, float toScale, Action<float> onStep = null, AnimationCurve curve = null)
    {
        float t = 0;
        while (true)
        {
            t = period > 0 ? Mathf.Clamp01(t + Time.deltaTime / period) : 1;
            float v = curve != null ? curve.Evaluate(t) : t;
            tr.localScale = Vector3.one * Mathf.LerpUnclamped(fromScale, toScale, v);
            onStep?.Invoke(v);
            if (t >= 1) break;
            yield return null;
        }
    }

    /// <summary> Moves the pixel transform locally from one place to another over the period, then calls onEnd. </summary>
    public IEnumerator MoveLocalCO(PixelTransform pt, float period, Vector3 from, Vector3 to, AnimationCurve curve = null, Action onEnd = null)
    {
        float t = 0;
        while (true)
        {
            t = period > 0 ? Mathf.Clamp01(t + Time.deltaTime / period) : 1;
            float v = curve != null ? curve.Evaluate(t) : t;
            pt.SetLocalPos(Vector3.LerpUnclamped(from, to, v), t < 1);
            if (t >= 1) break;
            yield return null;
        }
        onEnd?.Invoke();
    }
}
