/// <summary>
/// Fills one ValuedIconUI from an IconData. The icon is shown only when set. Non-empty txt is shown
/// as text; otherwise the number is written and shown only when above zero. The tooltip is set only
/// when non-empty.
/// </summary>
public class ValuedIconListUI : GenericListUI<ValuedIconUI, IconData>
{
    protected override void AssignToUI(IconData data, ValuedIconUI ui)
    {
        ui.SetIcon(data.icon);
        ui.iconUI.SetActive(data.icon != null);

        ui.HideText();

        if (data.txt != "")
        {
            ui.SetText(data.txt);
            ui.ShowText();
        }
        else
        {
            ui.SetNumber(data.number);
            if (data.number > 0)
            {
                ui.ShowText();
            }
        }

        if (data.tooltip != "")
        {
            ui.autoTooltipText = data.tooltip;
        }

        ui.textUI.ForceMeshUpdate();
    }
}
