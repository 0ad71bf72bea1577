/*
 * A menu button that asks the start-game controller to retry the game.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class RetryMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.startGameController.RetryGame();
    }
}
