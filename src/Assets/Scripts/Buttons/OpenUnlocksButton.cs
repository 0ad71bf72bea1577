/*
 * A menu button that opens the shared unlocks menu on click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static MonoExtensions;


public class OpenUnlocksButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        UnlocksMenu.I.OpenMenu();
    }
}
