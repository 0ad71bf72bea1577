using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static GameEvents;

public class ConfirmNextTurnButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.ActionGoToNextDay(true);
    }
}
