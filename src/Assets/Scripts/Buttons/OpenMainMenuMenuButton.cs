/*
 * Opens the pause menu on click, except while a building position is being chosen or a
 * click-anywhere handler has just closed something.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class OpenMainMenuMenuButton : AbstractMenuButton
{
    public PauseMenu midMainMenu;

    public override void PerformLogic(bool isOn)
    {
        if (I.BuildingPlacementHandler.IsChoosingPosition()) return;
        if (ClickAnywhereActions.hasClosedSomething) return;
        midMainMenu.OpenMenu();
    }
}
