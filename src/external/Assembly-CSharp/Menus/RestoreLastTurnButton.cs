/*
 * Reloads the saved game immediately, triggered either by the button (outside initialisation) or
 * by pressing F9, and only if save data exists.
 */
using UnityEngine;

public class RestoreLastTurnButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        if (!isInitialising)
        {
            TryReload();
        }
    }

    private void TryReload()
    {
        if (!Game.I.SaveGameData.HasGameToLoad())
        {
            Cat.Debug.LogWarning("NO DATA TO LOAD! CANNOT LOAD!");
            return;
        }
        Cat.Debug.LogError("Trying to restore last turn!");
        Game.I.startGameController.LoadGame_Immediate(true);
    }

    public override void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            TryReload();
        }
        base.Update();
    }
}
