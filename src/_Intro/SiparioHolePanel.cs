/*
 * Keeps the hole square and drives it through one size: CloseOn shows the panel, puts the hole on
 * a UI point and shrinks it to 0, Open grows it to openSize and hides the panel at the end, and
 * FastHide jumps straight to that end. Each start stops the running coroutine first, so at most
 * one runs, and IsAnimating reads its handle.
 */
using System.Collections;
using UnityEngine;

// The curtain (sipario) with a round hole: the hole shrinks onto a point of the screen to close the curtain
// and grows back to open it.
public class SiparioHolePanel : GameUIElement
{
    public RectTransform holeTr;
    public float openSize = 2048f;
    public float period = 1f;

    private Coroutine holeCO;

    public bool IsAnimating => holeCO != null;

    public void CloseOn(Vector2 uiPos)
    {
        Show();
        holeTr.anchoredPosition = uiPos;
        StartHole(0f, false);
    }

    public void Open()
    {
        if (!isActiveAndEnabled) return;
        StartHole(openSize, true);
    }

    public void FastHide()
    {
        StopHole();
        holeTr.sizeDelta = Vector2.one * openSize;
        Hide();
    }

    private void StartHole(float targetSize, bool hideAtEnd)
    {
        StopHole();
        holeCO = StartCoroutine(HoleCO(targetSize, hideAtEnd));
    }

    private void StopHole()
    {
        if (holeCO != null) StopCoroutine(holeCO);
        holeCO = null;
    }

    private IEnumerator HoleCO(float targetSize, bool hideAtEnd)
    {
        float startSize = holeTr.sizeDelta.x;
        // The lerp starts from the current width, so an Open during a close goes on from where the
        // hole is; the loop stops below t = 1, hence the exact size set after it.
        for (float t = 0f; t < 1f; t += Time.deltaTime / period)
        {
            holeTr.sizeDelta = Vector2.one * Mathf.Lerp(startSize, targetSize, t);
            yield return null;
        }
        holeTr.sizeDelta = Vector2.one * targetSize;
        holeCO = null;
        if (hideAtEnd) Hide();
    }
}
