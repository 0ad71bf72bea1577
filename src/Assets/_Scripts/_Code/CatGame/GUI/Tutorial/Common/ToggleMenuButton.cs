/*
 * Lets a toggle button show or hide a sliding menu, and closes that menu when back is pressed
 * while it is fully shown.
 */
using UnityEngine;

public class ToggleMenuButton : MonoBehaviour
{
    public HidingMenuHandler HidingMenu;

    public ToggleActionButton ToggleButton;

    public void Start() {
        ToggleButton.actionToggle = (b) => {
            HidingMenu.ToggleVisibility();
        };
    }

    public void Update() {
        if (HidingMenu.IsPhase(HidingMenuHandler.HidingMenuPhase.SHOWN)) {
            if(StaticInput.InputDown(GameInput.back)) {
                HidingMenu.ToggleVisibility();
            }
        }
    }
}
