/*
 * Opens the shared changelog message on click; when marked as a main-menu button, it also stays
 * enabled while paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class ChangelogMenuButton : AbstractMenuButton
{
    public bool mainMenu;
    
    public ChangelogMessage message => ChangelogMessage.I;

    public override void Awake()
    {
        if (mainMenu) isEnabledDuringPause = true;
        base.Awake();
    }

    public override void PerformLogic(bool isOn)
    {
        message.OpenMenu();
    }
}
