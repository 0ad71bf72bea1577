/*
 * Plays a squash effect on a UI Image. TriggerCO swaps in a per-instance copy of the squash
 * material, drives its _Squash value from a curve over time, and can also resize the icon and
 * optional border rects. Restore puts back the base material and the recorded sizes. Parameters
 * come from customParams when useCustomParams is set, else from GConfig.I.squashParams. Initialise
 * runs once, lazily, recording start sizes and creating the material copy that OnDestroy destroys.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SquashPP : MonoBehaviour
{
    private static readonly int Squash = Shader.PropertyToID("_Squash");

    private Material squashMaterial;
    public Image iconImage;
    public Image borderImage;

    /// <summary>
    /// Start sizes are stored as truncated ints; for example, a 40.7-wide rect is recorded and
    /// restored as 40.
    /// </summary>
    private int initialScaleX;
    private int initialScaleY;
    private int initialBorderScaleX;
    private int initialBorderScaleY;

    public bool useCustomParams;
    public SquashParams customParams;

    public float idlePeriod = 1f;

    private bool initialised;

    private SquashParams squashParams
    {
        get
        {
            if (useCustomParams)
            {
                return customParams;
            }

            return GConfig.I.squashParams;
        }
    }

    private void Initialise()
    {
        if (initialised)
        {
            return;
        }

        initialised = true;
        RegenerateStartScale();
        squashMaterial = new Material(squashParams.squashMaterial);
    }

    /// <summary>
    /// Call this again after the layout changes the images' size; otherwise Restore returns them to
    /// the old size.
    /// </summary>
    public void RegenerateStartScale()
    {
        initialScaleX = (int)iconImage.rectTransform.rect.width;
        initialScaleY = (int)iconImage.rectTransform.rect.height;

        if (borderImage != null)
        {
            initialBorderScaleX = (int)borderImage.rectTransform.rect.width;
            initialBorderScaleY = (int)borderImage.rectTransform.rect.height;
        }
    }

    /// <summary>
    /// Loops forever: restore, wait idlePeriod seconds, then play one full squash.
    /// </summary>
    public IEnumerator TestCO()
    {
        while (true)
        {
            Restore();
            yield return new WaitForSeconds(idlePeriod);
            yield return StartCoroutine(TriggerCO());
        }
    }

    public void Restore()
    {
        if (!initialised)
        {
            Initialise();
        }

        squashMaterial.SetFloat(Squash, 0f);
        iconImage.material = squashParams.baseMaterial;
        iconImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialScaleX);
        iconImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialScaleY);

        if (borderImage != null)
        {
            borderImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialBorderScaleX);
            borderImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialBorderScaleY);
        }
    }

    public void Trigger()
    {
        Restore();
        StartCoroutine(TriggerCO());
    }

    private void OnDisable()
    {
        // Skipped outside play mode and when GConfig.I is missing, since Restore reads the global
        // squash params unless custom ones are used.
        if (!Application.isPlaying)
        {
            return;
        }

        if (GConfig.I == null)
        {
            return;
        }

        Restore();
    }

    private void OnDestroy()
    {
        if (squashMaterial != null)
        {
            // In play mode the copy is destroyed with Destroy; in the editor DestroyImmediate
            // removes it at once.
            if (Application.isPlaying) Destroy(squashMaterial);
            else DestroyImmediate(squashMaterial);
        }
    }

    public IEnumerator TriggerCO()
    {
        Initialise();
        iconImage.material = squashMaterial;

        float t = 0f;
        while (t < 1f)
        {
            // t grows by this frame's share of squashPeriod; for example, a 0.5 s period at 60 fps
            // needs about 30 frames to pass 1.
            t += Time.deltaTime / squashParams.squashPeriod;

            int squashAmount = Mathf.RoundToInt(squashParams.squashCurve.Evaluate(t) * squashParams.squashValue);
            squashMaterial.SetFloat(Squash, squashAmount);

            if (squashParams.applyScale)
            {
                // Width grows and height shrinks by twice the rounded amount; for example, amount
                // 3 on a 40x40 icon gives 46x34.
                iconImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialScaleX + squashAmount * 2);
                iconImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialScaleY - squashAmount * 2);
            }

            if (borderImage != null)
            {
                int borderAmount = Mathf.RoundToInt(squashParams.borderSquashCurve.Evaluate(t) * squashParams.borderSquashValue);
                borderImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialBorderScaleX + borderAmount * 2);
                borderImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialBorderScaleY - borderAmount * 2);
            }

            yield return null;
        }

        // Only the material is reset at the end; sizes keep the last frame's values until Restore
        // runs.
        iconImage.material = squashParams.baseMaterial;
    }
}
