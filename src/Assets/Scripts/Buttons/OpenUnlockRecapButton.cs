/*
 * Opens the unlocks recap panel, first fetching its MessagePanel component from the same object
 * when the cached reference is unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static MonoExtensions;


public class OpenUnlockRecapButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        if (UnlocksRecapMenu.I.messagePanel == null) UnlocksRecapMenu.I.messagePanel = UnlocksRecapMenu.I.GetComponent<MessagePanel>();
        UnlocksRecapMenu.I.messagePanel.OpenMenu();
    }
}
