// Eats more food each meal
public class EatsMore_CreatureTrait : CreatureTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override string EffectName => "eatsmore";
}
