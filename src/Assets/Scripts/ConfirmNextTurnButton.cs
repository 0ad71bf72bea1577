/*
 * A button that advances to the next day, passing true to the game's day-advance action.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;

public class ConfirmNextTurnButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.ActionGoToNextDay(true);
    }
}
