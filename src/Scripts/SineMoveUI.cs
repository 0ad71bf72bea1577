/*
 * Moves a UI element back and forth along direction from its anchored start. The offset is
 * magnitude times an AnimationCurve sampled on a repeating 0 to 1 cycle. Show and Hide start and
 * stop the loop coroutine by name, and OnEnable restarts it if the element was on.
 */
using System.Collections;
using UnityEngine;

public class SineMoveUI : GameUIElement
{
    public Vector3 direction;

    private Vector3 start;
    public float magnitude;
    public float frequency;
    public float phase;
    public bool autoAnimateOnAwake;
    public AnimationCurve curve;

    private bool isOn;

    public override void Awake()
    {
        base.Awake();

        if (autoAnimateOnAwake)
        {
            Init();
        }
    }

    public void Init()
    {
        // The start position must be captured before Show, because every offset is measured from
        // it.
        start = uiRectTr.anchoredPosition;
        Show();
    }

    public override void Hide()
    {
        base.Hide();

        isOn = false;
        StopCoroutine("UpdateCoroutine");
    }

    public override void Show()
    {
        base.Show();
        isOn = true;

        StartCoroutine("UpdateCoroutine");
    }

    private void OnEnable()
    {
        if (isOn)
            StartCoroutine("UpdateCoroutine");
    }

    private IEnumerator UpdateCoroutine()
    {
        float t = 0;
        while (true)
        {
            t += Time.deltaTime;

            // Example: frequency 2 and phase 0.25 at t = 0.5 s sample the curve at Repeat(1.25, 1)
            // = 0.25.
            SetPos(start + direction * magnitude * curve.Evaluate(Mathf.Repeat(t * frequency + phase, 1)));

            yield return null;
        }
    }
}
