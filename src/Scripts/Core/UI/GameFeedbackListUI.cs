/*
 * Fills a list of ValuedIconUI entries from game feedback, giving each the same width and
 * InfoType.
 */
using UnityEngine;

public class GameFeedbackListUI : GenericListUI<ValuedIconUI, GameElementFeedback>
{
    public int mainWidthWithPrefix = 70;
    public InfoType InfoType;
    protected override void AssignToUI(GameElementFeedback data, ValuedIconUI ui)
    {
        // The width is copied before Assign so that the assignment lays out with this list's
        // value.
        ui.mainWidthWithPrefix = mainWidthWithPrefix;
        ui.Assign(data, InfoType);
    }
}
