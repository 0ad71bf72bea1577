/*
 * Valued icon whose number pivot is shown only for positive counts.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationValuedIconUI : ValuedIconUI
{
    public GameObject numberPivotGo;

    public void ShowNumberIfPositive(int number)
    {
        SetNumber(number);
        // The number is always set, but zero or negative values hide its pivot.
        numberPivotGo.SetActiveFast(number > 0);
    }
}
