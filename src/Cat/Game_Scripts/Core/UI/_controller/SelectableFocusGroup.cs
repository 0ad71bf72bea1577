/*
 * A UI focus group over Selectables that leaves Scrollbars out of navigation.
 */
using UnityEngine.UI;

public class SelectableFocusGroup : InputFocusGroupUI<Selectable> {
    protected override bool ConsiderInList(Selectable item) {
        if (item is Scrollbar)
            return false;

        return base.ConsiderInList(item);
    }
}
