/*
 * Focus group specialised for ValuedIconUI elements, adding nothing to its generic base.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValuedIconUIFocusGroup : InputFocusGroupUI<ValuedIconUI> {
}
