/*
 * Subclasses build on its Awake, Show and Hide, which keep the hidden flag in step with the base
 * visibility, while IsHidden reads the game object's activity instead. The pulse and squash
 * coroutines may overlap on one image or transform: each run counts itself in a dictionary and
 * only the first records the rest material or scale, so every run restores the true original and
 * the record is dropped when the last run ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Base of the interface elements: a rect placed by its anchored position, shown and hidden by its game object,
// with the small pulse and squash feedbacks the UI plays on its images.
public class GameUIElement : GameVisualElement
{
    public bool verbose;
    public bool isClickable = true;
    /// <summary>The input layer the element opens while it is open (messages take the input from the layers below).</summary>
    public InputEnabler.InputLayer uiInputLayer = InputEnabler.InputLayer.FRONT_COVER;

    protected RectTransform uiRectTr;
    protected Vector3 idlePosition;
    protected bool hidden;

    /// <summary>
    /// Filled on the first read of RectTr and reused after that, even if uiRectTr changes later.
    /// </summary>
    private Ref<RectTransform> rectTrRef;
    private readonly Dictionary<Image, Material> pulseOriginals = new Dictionary<Image, Material>();
    private readonly Dictionary<Image, int> pulseRuns = new Dictionary<Image, int>();
    private readonly Dictionary<Transform, Vector3> restScales = new Dictionary<Transform, Vector3>();
    private readonly Dictionary<Transform, int> squashRuns = new Dictionary<Transform, int>();

    public RectTransform RectTr
    {
        get
        {
            if (!rectTrRef.isSet)
            {
                rectTrRef.Set(uiRectTr != null ? uiRectTr : GetComponent<RectTransform>());
            }
            return rectTrRef.reference;
        }
    }

    public virtual void Awake()
    {
        // Fills uiRectTr from the component only when a subclass or the inspector left it empty.
        if (uiRectTr == null)
        {
            uiRectTr = GetComponent<RectTransform>();
        }
    }

    #region Visibility
    /// <summary>An element turned on by its game object (not through Show) is shown too.</summary>
    protected virtual void OnEnable()
    {
        hidden = false;
    }

    public override void Show()
    {
        hidden = false;
        base.Show();
    }

    public void Show(bool choice)
    {
        if (choice) Show();
        else Hide();
    }

    public override void Hide()
    {
        hidden = true;
        base.Hide();
    }

    public override bool IsHidden()
    {
        // Reads the hierarchy, not the hidden flag, so an element under an inactive parent counts
        // as hidden even after Show.
        return !gameObject.activeInHierarchy;
    }

    public bool IsShown()
    {
        return !IsHidden();
    }

    public override bool CanInteract()
    {
        return isClickable && isActiveAndEnabled;
    }

    public void SetClickable(bool choice = true)
    {
        isClickable = choice;
    }
    #endregion

    #region Position
    public Vector2 GetAnchoredPos()
    {
        return RectTr != null ? RectTr.anchoredPosition : (Vector2)transform.localPosition;
    }

    public void InitIdlePosition(Vector3 p)
    {
        SetIdlePosition(p);
        SetPos(p, false);
    }

    public void SetIdlePosition(Vector3 p)
    {
        idlePosition = p;
    }

    public override void SetPos(Vector3 p, bool moving = false)
    {
        if (RectTr != null) RectTr.anchoredPosition3D = p;
        else transform.localPosition = p;
    }
    #endregion

    public T GetOrAddComponent<T>() where T : Component
    {
        return gameObject.GetOrAddComponent<T>();
    }

    /// <summary>Runs onStep with the curve's value (0 to 1) every frame for the period.</summary>
    public IEnumerator FromTo(float period, Action<float> onStep, AnimationCurve curve = null)
    {
        // A period of zero or less steps t by 1, so onStep runs once with 0 and then with the end
        // value; a period of 0.5 at 60 frames per second takes about 30 frames.
        for (float t = 0; t < 1f; t += period > 0 ? Time.deltaTime / period : 1f)
        {
            onStep(curve != null ? curve.Evaluate(t) : t);
            yield return null;
        }
        // The loop stops before t reaches 1, so this call is what delivers the end value.
        onStep(curve != null ? curve.Evaluate(1f) : 1f);
    }

    #region Feedback
    public IEnumerator PulseMaterialCO(Image image, PulseColor color, PulseColor endColor, float period, int nPulses, bool resetAtEnd = false)
    {
        if (image == null) yield break;
        if (period <= 0) period = GConfig.I.floatPopPulsePeriod;
        Material original;
        // Only the first overlapping run records the material, so a run started mid-pulse does not
        // take the pulse material for the original.
        if (!pulseOriginals.TryGetValue(image, out original)) pulseOriginals[image] = original = image.material;
        int pulseCount;
        pulseRuns[image] = (pulseRuns.TryGetValue(image, out pulseCount) ? pulseCount : 0) + 1;
        Material pulse = Game.I.materialHelper.GetPulseMaterial(color);
        Material end = endColor == PulseColor.NONE ? original : Game.I.materialHelper.GetPulseMaterial(endColor);
        // Each pulse is one on and one off phase: a period of 1 with 2 pulses gives four waits of
        // 0.25 seconds. Zero pulses loop none but still set the final material.
        float half = period / (2f * Mathf.Max(1, nPulses));
        for (int i = 0; i < nPulses; i++)
        {
            image.material = pulse;
            yield return new WaitForSeconds(half);
            image.material = end;
            yield return new WaitForSeconds(half);
        }
        image.material = resetAtEnd ? original : end;
        // When the last overlapping run ends, the original is forgotten so the next run records
        // the image's material afresh.
        if (--pulseRuns[image] == 0) { pulseRuns.Remove(image); pulseOriginals.Remove(image); }
    }

    public void ResetPulseMaterial(Image image)
    {
        if (image != null) image.material = null;
    }

    public void SquashIt(Image image, Image other = null)
    {
        if (isActiveAndEnabled) StartCoroutine(SquashItCO(image, other));
    }

    /// <summary>Squashes the images (wider and flatter) and springs them back to their scale.</summary>
    public IEnumerator SquashItCO(Image image, Image other = null, bool squashSelf = true)
    {
        var trs = new[] { image != null ? image.transform : null, other != null ? other.transform : null, squashSelf ? transform : null };
        var scales = new Vector3[trs.Length];
        for (int i = 0; i < trs.Length; i++)
        {
            if (trs[i] == null) continue;
            // As with the pulse, only the first overlapping squash records the rest scale, so
            // every run springs back to it.
            if (!restScales.TryGetValue(trs[i], out scales[i])) restScales[trs[i]] = scales[i] = trs[i].localScale;
            int squashCount;
            squashRuns[trs[i]] = (squashRuns.TryGetValue(trs[i], out squashCount) ? squashCount : 0) + 1;
        }
        float period = GConfig.I.floatPopPulsePeriod * 0.5f;
        for (float t = 0; t < 1f; t += Time.deltaTime / period)
        {
            // k follows half a sine wave, rising to 0.25 at mid-period and back to 0: at the peak
            // the scale is 1.25 wide and 0.75 high.
            float k = Mathf.Sin(t * Mathf.PI) * 0.25f;
            for (int i = 0; i < trs.Length; i++)
                if (trs[i] != null) trs[i].localScale = Vector3.Scale(scales[i], new Vector3(1f + k, 1f - k, 1f));
            yield return null;
        }
        for (int i = 0; i < trs.Length; i++)
        {
            if (trs[i] == null) continue;
            trs[i].localScale = scales[i];
            if (--squashRuns[trs[i]] == 0) { squashRuns.Remove(trs[i]); restScales.Remove(trs[i]); }
        }
    }
    #endregion
}
