// Buildings on this terrain get more hitpoints
public class BonusHitpointsTerrainTrait : TerrainTrait
{
    public int bonus = 1;

    public override int Value => bonus;
    public override string EffectName => "bonushitpoints";
    public override void FilterMaxHitpoints(ref int v, int[] pars) => v += ValueDyn(pars);
}
