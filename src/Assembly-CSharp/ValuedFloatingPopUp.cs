/*
 * Floating pop-up that keeps an integer counter, mirrors it in a text label, and shows or hides
 * the label and its background together.
 */
using UnityEngine;

public class ValuedFloatingPopUp : FloatingPopUp
{
    public TextUI textUI;
    public UnityEngine.UI.Image textBackUI;

    int value = 0;
    
    /// <summary>
    /// Every change goes through here, so the stored value and the text stay equal.
    /// </summary>
    public void SetValue(int value)
    {
        this.value = value;
        textUI.Text = $"{value}";
    }

    public void IncreaseValue()
    {
        SetValue(value + 1);
    }

    public int GetValue()
    {
        return value;
    }

    public void ShowValue()
    {
        textUI.SetActive(true);
        textBackUI.SetActive(true);
    }

    public void HideValue()
    {
        textUI.SetActive(false);
        textBackUI.SetActive(false);
    }
}
