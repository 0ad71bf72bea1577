/*
 * Keeps a main TextUI and its shadow copies showing the same text. OnValidate offsets the first
 * four shadows by ShadowSize. EnumerateAllTexts builds and caches an array with the main text
 * first, followed by the shadows.
 */
using UnityEngine;

//Add more shadows as needed in a hierarchically sequential order
public class ShadowedText : MonoBehaviour
{
    public TextUI mainTextUI;
    public int ShadowSize = 1;
    public TextUI[] shadows;

    public TextUI[] AllTexts;

    public TextUI[] EnumerateAllTexts
    {
        get
        {
            // Built only when null or empty, so later changes to shadows are not reflected once it
            // is filled.
            if (AllTexts == null || AllTexts.Length == 0)
            {
                AllTexts = new TextUI[ 1 + shadows.Length ];
                AllTexts[0] = mainTextUI;
                for (int i = 0; i < shadows.Length; i++)
                {
                    AllTexts[ 1 + i ] = shadows[i];
                }
            }
            return AllTexts;
        }
    }
    


    public void OnValidate()
    {
        // The first four shadows go left, right, up and down by ShadowSize; any further shadows
        // keep their positions.
        if (shadows.Length > 0) shadows[0].transform.localPosition = new Vector3(-1, 0, 0) * ShadowSize;
        if (shadows.Length > 1) shadows[1].transform.localPosition = new Vector3(1, 0, 0) * ShadowSize;
        
        if (shadows.Length > 2) shadows[2].transform.localPosition = new Vector3(0, 1, 0) * ShadowSize;
        if (shadows.Length > 3) shadows[3].transform.localPosition = new Vector3(0, -1, 0) * ShadowSize;
    }

    public void SetText(string s)
    {
        // Each shadow gets the same string so the copies stay in step with the main text.
        mainTextUI.Text = s;
        foreach (var shadow in shadows)
        {
            shadow.Text = s;
        }
    }

    public void AnimateText(string s)
    {
        // Shadows run the same animation type so their reveal matches the main text.
        mainTextUI.AnimateText(s, TextBoxType.InGameCharacter);
        foreach (var shadow in shadows)
        {
            shadow.AnimateText(s, TextBoxType.InGameCharacter);
        }
    }
}
