// Gives a gem (scale or resource points) while its condition holds on the carrier
public class IncreasesGem_AnyTrait : CreatureTrait
{
    public Resource Gem;
    public PipSelectionFilters condition;

    public override bool IsLeveled => true;
    public override int Value => Gem != null ? Gem.max : 0;
    public override string EffectName => "increasesgem";

    public bool FulfillsCondition(ParameterizedTrait ptr, Creature c)
    {
        if (condition == null) return true;
        return c is Pipo p && condition.MatchesFilter(p);
    }
}
