/// <summary>
/// Lets a building produce only while the season selector matches, or only while it doesn't when
/// inverted, and otherwise zeroes its output. The check gates outputs but not placement, and the
/// selector's season string supplies the localized target name.
/// </summary>
public class AffinitySeason_BuildingTrait : BuildingTrait
{

    public SeasonSelector Selector;


    public override bool VisualizedOnTerrain { get => false; }

	
    public override bool RequiredForAnyOutputAtAll_CheckBuildable
    {
        get
        {
            return false;
        }
    }
    public override bool RequiredForAnyOutputAtAll_CheckOutputs
    {
        get
        {
            return true;
        }
    }
    public override bool ChangesOutputValues { get => true; }
    public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
    {

        bool everyNeighborIsMactching = Selector.MatchesCondition();

        if (inverted)
            everyNeighborIsMactching = !everyNeighborIsMactching;


        float newValue = 0;

        if (everyNeighborIsMactching)
            newValue = value;
        else
            newValue = 0;

        matched = everyNeighborIsMactching;

        return newValue;



    }

    protected override string TargetName(int[] pars)
    {
        return Cat.Localization.LocalizationEngine.GetText("season_" + SeasonString);
    }


    public string SeasonString => Selector.SeasonString;

	public override string EffectName
	{
		get
		{
			string name = "needer";
			if (inverted)
			{
				name = "hater";
			}
			return "season_" + name;
		}
	}

	public override bool ShowCrossOnTarget { get => inverted; }

}
