/*
 * Opens whichever message panel is assigned to the panel field when clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static MonoExtensions;


public class OpenMenuButton : AbstractMenuButton
{
    public MessagePanel panel;

    public override void PerformLogic(bool isOn)
    {
        panel.OpenMenu();
    }
}
