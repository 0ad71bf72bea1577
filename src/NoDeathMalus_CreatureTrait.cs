// Global: dead pips give no malus
public class NoDeathMalus_CreatureTrait : CreatureTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override string EffectName => "nodeathmalus";
}
