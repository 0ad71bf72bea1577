// Unlocks a special building when its carrier comes
public class UnlockBuilding_CreatureTrait : CreatureTrait
{
    public BuildingDefinition toUnlock;

    public override string EffectName => "unlockbuilding";
    protected override string TargetName(int[] pars) => toUnlock.GetPrettyName();
}
