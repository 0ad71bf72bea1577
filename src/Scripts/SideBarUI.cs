/*
 * Drives a progress bar drawn through a material's _Cutoff, where cutoff is one minus the fill
 * fraction. AdvanceCompletionCO animates the fill over 0.25 seconds toward a value capped at a
 * limit. When asked, it marks the bar complete, plays a sound and blocks automatic hiding
 * animation until the next day starts. A newer advance interrupts an older one and continues from
 * the bar's current fill.
 */
using System.Collections;
using UnityEngine;

public class SideBarUI : HidingMenuHandler
{
    private static readonly int Cutoff = Shader.PropertyToID("_Cutoff");
    public Material material;
    private bool _isCompleted;

    public bool IsCompleted => _isCompleted;

    private bool _isAlreadyAnimating;
    private Coroutine _barCO;
    private int _advanceId;

    public override void Initialise()
    {
        base.Initialise();
        Game.I.onStartNewDay += StartNewDay;
    }
    
    private void StartNewDay()
    {
        autoControlIsBlockingAnimation = false;
    }

    public virtual void ForceFull()
    {
        StopAllCoroutines();
        SetBarGraphicsTo(1);
    }
    public virtual void ForceEmpty(int target)
    {
        StopAllCoroutines();
        SetBarGraphicsTo(0);
    }
    
    public void ForcePoints(int points, int target)
    {
        StopAllCoroutines();
        // Example: 3 of 4 points gives fill 0.75, so _Cutoff 0.25.
        SetBarGraphicsTo(points/(float) target);
    }

    public IEnumerator AdvanceCompletionCO(int fromValue, int addedValue, int toLimit, bool completed = false)
    {
        float state = fromValue / ((float)toLimit);

        // When an advance is already running, its bar coroutine is stopped and the new one starts
        // from the fill the material currently shows, so the bar does not jump back to fromValue.
        if (_isAlreadyAnimating)
        {
            if (_barCO != null) StopCoroutine(_barCO);
            state = CurrentGraphicsPercent();
        }

        // Each call takes a new id, so after waiting only the latest call may complete the bar or
        // clear the animating flag.
        int id = ++_advanceId;

        _isAlreadyAnimating = true;
        
        int target = fromValue + addedValue;
        // Example: from 6 adding 5 with limit 10 animates from 0.6 to min(11, 10) / 10 = 1.0.
        _barCO = StartCoroutine(CompleteBarFromTo_PercentCO(state, Mathf.Min(target, toLimit) / ((float)toLimit)));
        yield return _barCO;
        if (id != _advanceId) yield break;
        if (completed)
        {
            Complete();
        }

        _isAlreadyAnimating = false;
    }

    private IEnumerator CompleteBarFromTo_PercentCO(float fromPercent, float toPercent)
    {
        SetBarGraphicsTo(fromPercent);
        float t = 0;
        float period = 0.25f;
        while (t < 1)
        {
            // t can pass 1 on the last frame; Mathf.Lerp clamps it, so the final fill is exactly
            // toPercent.
            t += Time.deltaTime / period;
            SetBarGraphicsTo(Mathf.Lerp(fromPercent, toPercent, t));
            yield return null;
        }
    }


    private void Complete()
    {
        _isCompleted = true;
        Game.I.audioController.Play("ui_research_complete", 0, 0, false, false, 1, false, SfxType.UI, false);
        autoControlIsBlockingAnimation = true;
    }

    private void SetBarGraphicsTo(float v)
    {
        material.SetFloat(Cutoff, 1f - v);
    }

    private float CurrentGraphicsPercent()
    {
        return 1f - material.GetFloat(Cutoff);
    }
}
