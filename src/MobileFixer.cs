/*
 * Once Initialise is called, keeps its GameObject active only when Config.TEST_MOBILE_IN_EDITOR is
 * set; until then the object's active state is whatever the scene sets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MobileFixer : MonoBehaviour {
    public RadialBuildingActionMenu radialActionMenu;

    public DayTimeAnimation dayTimeAnimation;

    public CursorGui cursorGUI;

    public void Initialise() {
        if (!(Config.TEST_MOBILE_IN_EDITOR)) {
            gameObject.SetActiveFast(false);
        } else {
            gameObject.SetActiveFast(true);
        }
    }
}
