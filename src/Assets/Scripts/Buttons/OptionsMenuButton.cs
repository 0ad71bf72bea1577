/*
 * Opens the shared options message on click; when marked as a main-menu button, it also stays
 * enabled while paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class OptionsMenuButton : AbstractMenuButton
{
    public bool mainMenu;
    
    public OptionsMessage optionsMessage => OptionsMessage.I;

    public override void Awake()
    {
        if (mainMenu) isEnabledDuringPause = true;
        base.Awake();
    }

    public override void PerformLogic(bool isOn)
    {
        optionsMessage.OpenMenu();
    }
}
