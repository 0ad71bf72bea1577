// Global: middle-aged creatures can work
public class MiddleCanWork_CreatureTrait : CreatureTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override string EffectName => "middlecanwork";
}
