/*
 * Fills a list of ValuedIconUI entries with game definitions, tagging each with this list's
 * InfoType.
 */
using UnityEngine;

public class GameDefListUI : GenericListUI<ValuedIconUI, GameElementDefinition>
{
    public InfoType InfoType;

    /// <summary>
    /// Only the definition and InfoType vary per entry; the other Assign arguments are the same for
    /// every item.
    /// </summary>
    protected override void AssignToUI(GameElementDefinition data, ValuedIconUI ui)
    {
        ui.Assign(data, default, default, default, false, true, InfoType);
    }
}
