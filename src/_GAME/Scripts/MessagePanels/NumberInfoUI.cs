/*
 * Shows a non-negative number as text and hides itself for any negative number, so -1 hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Cat;

public class NumberInfoUI : GameUIElement
{
    public TextUI remainingTurnsUI;

    public void SetNumber(int number)
    {
        if (number >= 0)
        {
            remainingTurnsUI.Text = number.ToString();
            Show();
        }
        else
        {
            Hide();
        }
    }

}
