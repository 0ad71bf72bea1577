using UnityEngine;
using UnityEngine.UI;

// The bar of an event's chance against a scale: the bad part and the good part share the width (by their x scale),
// a marker shows the ratio of the next turn, an insta-kill zone the share that kills at once, and the pointer rolls on it.
public class ChanceBarUI : GameUIElement
{
    public Image BadBar;
    public Image GoodBar;
    public RectTransform nextTurnMarker;
    public Image instaKillBar;
    public GameObject Pointer;
    public float preRollTime = 0.5f;
    public float postRollTimePreParticles = 0.5f;
    public float postRollTimePostParticles = 0.5f;

    public float Ratio { get; private set; }

    public void SetRatio(float ratio)
    {
        Ratio = Mathf.Clamp01(ratio);
        BadBar.transform.localScale = new Vector3(Ratio, 1f, 1f);
        GoodBar.transform.localScale = new Vector3(1f - Ratio, 1f, 1f);
    }

    public void SetNextTurnRatio(float ratio)
    {
        if (nextTurnMarker == null) return;
        var parentRect = (nextTurnMarker.parent as RectTransform).rect;
        nextTurnMarker.localPosition = Vector3.right * (Mathf.Clamp01(ratio) * parentRect.width);
    }

    public void SetInstaKillAt(float ratio)
    {
        if (instaKillBar == null) return;
        instaKillBar.SetActive(ratio > 0f);
        instaKillBar.transform.localScale = new Vector3(ratio, 1f, 1f);
    }
}
