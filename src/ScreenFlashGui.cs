using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen colour overlays: one over the game world only (under the interface), one over everything.
/// Flashes show a colour and fade it out; the game overlay can also be held at a colour, or faded to black and back.
/// </summary>
public class ScreenFlashGui : MonoBehaviour
{
    public Image gameFlashImage;
    public Image allFlashImage;

    public float shortFlashPeriod = 0.2f;
    public float slowFlashPeriod = 1f;
    public float fastFadePeriod = 0.3f;

    private Coroutine gameRoutine;
    private Coroutine allRoutine;

    /// <summary> Holds the game overlay at a colour until reset. </summary>
    public void ForceGameColor(Color color)
    {
        StopRoutine(ref gameRoutine);
        Show(gameFlashImage, color);
    }

    /// <summary> Clears the game overlay. </summary>
    public void ResetGameColor()
    {
        StopRoutine(ref gameRoutine);
        Hide(gameFlashImage);
    }

    public void FlashGameShort(Color color, Action onEnd = null)
    {
        StopRoutine(ref gameRoutine);
        gameRoutine = StartCoroutine(FadeCO(gameFlashImage, color, 1f, 0f, shortFlashPeriod, onEnd));
    }

    public void FlashAllShort(Color color, Action onEnd = null)
    {
        StopRoutine(ref allRoutine);
        allRoutine = StartCoroutine(FadeCO(allFlashImage, color, 1f, 0f, shortFlashPeriod, onEnd));
    }

    public IEnumerator FlashGameShortCO(Color color) => FadeCO(gameFlashImage, color, 1f, 0f, shortFlashPeriod, null);
    public IEnumerator FlashGameSlowCO(Color color) => FadeCO(gameFlashImage, color, 1f, 0f, slowFlashPeriod, null);
    public IEnumerator FlashAllShortCO(Color color) => FadeCO(allFlashImage, color, 1f, 0f, shortFlashPeriod, null);
    public IEnumerator FlashAllSlowCO(Color color) => FadeCO(allFlashImage, color, 1f, 0f, slowFlashPeriod, null);

    /// <summary> Darkens the game to black. </summary>
    public IEnumerator FadeOutGameFastCO()
    {
        StopRoutine(ref gameRoutine);
        yield return FadeCO(gameFlashImage, Color.black, 0f, 1f, fastFadePeriod, null);
    }

    /// <summary> Brings the game back from black. </summary>
    public IEnumerator FadeInGameFastCO()
    {
        StopRoutine(ref gameRoutine);
        yield return FadeCO(gameFlashImage, Color.black, 1f, 0f, fastFadePeriod, null);
    }

    private IEnumerator FadeCO(Image image, Color color, float fromAlpha, float toAlpha, float period, Action onEnd)
    {
        float t = 0f;
        while (t < 1f)
        {
            color.a = Mathf.Lerp(fromAlpha, toAlpha, t);
            Show(image, color);
            yield return null;
            t += Time.deltaTime / period;
        }
        color.a = toAlpha;
        if (toAlpha > 0f) Show(image, color);
        else Hide(image);
        onEnd?.Invoke();
    }

    private void StopRoutine(ref Coroutine routine)
    {
        if (routine != null) StopCoroutine(routine);
        routine = null;
    }

    private static void Show(Image image, Color color)
    {
        image.color = color;
        image.enabled = true;
    }

    private static void Hide(Image image)
    {
        Color c = image.color;
        c.a = 0f;
        image.color = c;
        image.enabled = false;
    }
}
