using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static GameEvents;


public class RetryMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.startGameController.RetryGame();
    }
}
