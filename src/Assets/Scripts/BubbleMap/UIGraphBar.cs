/*
 * Shows one bar of the chart, whose height, labels and icon are set by UIGraph.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGraphBar : MonoBehaviour
{
    public Image barImage;
    public TextMeshProUGUI labelXUI;
    public TextMeshProUGUI labelYUI;
    public Image xIcon;

    public void SetValue(float v)
    {
        // Sets only the bar's height and keeps its current anchors and width.
        barImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, v);
    }
    public void SetLabelX(string s)
    {
        labelXUI.text = s;
    }
    public void SetLabelY(string s)
    {
        labelYUI.text = s;
    }
    public void SetIconX(Sprite icon)
    {
        xIcon.sprite = icon;
        // The Image is hidden when there is no sprite, so no blank box is drawn.
        xIcon.enabled = icon != null;
    }
}
