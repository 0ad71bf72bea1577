/*
 * Focus group specialised for UIUnlockMechanic elements, adding nothing to its generic base.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockMechanicFocusGroup : InputFocusGroupUI<UIUnlockMechanic> {
}
