/*
 * Segmented bar that shows a set number of sections. It fills them either by an integer count or
 * by a ratio spread across stages, using each fill image's _Cutoff.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class StateBarUI : GameUIElement
{
    public Image[] barSectionImages;

    public Image[] barSectionFillImages;

    private int nSections;

    public void SetColor(Color c)
    {
        foreach (var image in barSectionFillImages)
        {
            image.color = c;
        }
    }

    public void SetupNumber(int nSections)
    {
        // nSections must not exceed the length of either image array, since both are indexed up to
        // it.
        this.nSections = nSections;
        
        barSectionImages.ForEach((x) => x.gameObject.SetActive(false));

        for (int i = 0; i < nSections; i++)
        {
            barSectionImages[i].gameObject.SetActive(true);
            barSectionImages[i].ForceNativeSize();
        }
    }

    public void SetValue(int v)
    {
        for (int i = 0; i < nSections; i++)
        {
            // Fills the first v sections: v = 2 of 4 enables fills 0 and 1.
            barSectionFillImages[i].enabled = i < v;
        }
    }

    /// <summary>
    /// Handle individually first to last stage
    /// </summary>
    public void SetRatio(float ratio, int nStages)
    {
        for (int i = 0; i < nStages; i++)
        {
            // Example: ratio 0.6 over 4 stages gives local ratios 2.4, 1.4, 0.4 and -0.6, so
            // cutoffs -1.4, -0.4, 0.6 and 1.6. The first two are full, the third is 40% filled and
            // the fourth is empty.
            float localRatio = ratio - (i * 1f / nStages);
            localRatio *= nStages;
            MaterialPropUtils.SetMaterialFloat(barSectionFillImages[i], "_Cutoff", 1 - localRatio);
        }
    }
}
