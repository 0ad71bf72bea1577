// A list of dynamic traits, each an icon with the turns it has left (none when it lasts forever) and its name as tooltip.
public class ValuedTraitListUI : GenericListUI<ValuedIconUI, DynamicTraits.TraitPair>
{
    public void AssignDynamicTraits(DynamicTraits dynamicTraits)
    {
        AssignList(dynamicTraits.Pairs);
    }

    protected override void AssignToUI(DynamicTraits.TraitPair pair, ValuedIconUI ui)
    {
        ui.SetIcon(pair.ptr.Sprite1);
        ui.HideText();
        if (!pair.lastsForever)
        {
            ui.SetNumber(pair.turnsLeft);
            ui.ShowText();
        }
        ui.autoTooltipText = pair.ptr.GetPrettyName();
    }
}
