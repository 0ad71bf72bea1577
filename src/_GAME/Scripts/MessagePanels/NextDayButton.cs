/*
 * Menu button whose press advances the game to the next day, ignoring isOn.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextDayButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        Game.I.ActionGoToNextDay(false);
    }
}
