/*
 * Fills a threat popup table of icon and value pairs, growing it on demand, and shows it anchored
 * to a given transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIThreatValues : MonoBehaviour
{
    public List<UIThreatValuesRow> Rows;
    public Hoverer Hoverer;

    public void SetRow(int index, Sprite icon1, int value1, Sprite icon2, int value2)
    {
        // Missing rows are made by cloning the first row, so Rows must hold at least one row. For
        // example, with one row and index 2, two clones are added.
        while (index >= Rows.Count)
            Rows.Add(Rows[0].Clone());

        var row = Rows[index];
        row.Icon1.AssignSprite(icon1);
        row.Value1.Text = value1.ToString();
        row.Icon2.AssignSprite(icon2);
        row.Value2.Text = value2.ToString();
    }
    
    public void ShowAt(Transform tr)
    {
        // The popup is activated before its hoverer is anchored and CheckLimits is run.
        this.SetActive(true);
        
        Hoverer.hoverTransform = tr;
        Hoverer.CheckLimits();
    }

    public void Hide()
    {
        this.SetActive(false);
    }
}
