using Cat.GameLoop;
using EasyCharacterMovement;
using I2.Loc;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using static Game;
using static GameEvents;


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
