/*
 * Handles the global back and pause inputs once a game has started. With mouse and keyboard, back
 * cancels an open building choice; otherwise pause opens the pause menu when the game layer is
 * topmost.
 */
using UnityEngine;

public class ClickAnywhereActions : MonoBehaviour
{
    public static bool hasClosedSomething = false;

    public PauseMenu pauseMenu;

    void Update()
    {
        if (!Game.I.GameIsStarted()) return;

        if (StaticInput.InputDown(GameInput.back) && StaticInput.CurrentInputSystem == InputSystem.MouseAndKeyboard)
        {
            if (Game.I.BuildingPlacementHandler.IsChoosingBuilding())
            {
                Game.I.BuildingPlacementHandler.HideAndDeselect(false);
                hasClosedSomething = true;
            }
        }

        if (!hasClosedSomething)
        {

            if (StaticInput.InputDown(GameInput.pause) && InputEnabler.Instance.CurrentOpenHighestLayer() == InputEnabler.InputLayer.GAME)
            {
                pauseMenu.OpenMenu(false);
            }
        }

        // The static flag blocks the pause menu only for the frame in which something was closed,
        // then resets.
        if (hasClosedSomething)
        {
            hasClosedSomething = false;
        }
    }
}
