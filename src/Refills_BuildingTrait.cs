// Refills the building's crop in the seasons of the selector
public class Refills_BuildingTrait : BuildingTrait
{
    public SeasonSelector Selector = new SeasonSelector();
    public bool AllowBuildingOffSeasons;

    public string SeasonString => Selector.SeasonString;
    public override bool VisualizedOnTerrain => false;
    public override string EffectName => "refills";
    protected override string TargetName(int[] pars) => Cat.Localization.LocalizationEngine.GetText("season_" + SeasonString);
}
