/*
 * A menu button that starts off, then on each press selects its class UI, passing IsKeptPressed,
 * and toggles its pressed state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceClassButton : AbstractMenuButton {
    public ResourceClassPoolGUI classUI;

    public override void Awake() {
        base.Awake();
        isOn = false;
    }

    public override void PerformLogic(bool isOn) {
        classUI.Select(IsKeptPressed());
        TogglePressed();
    }
}
