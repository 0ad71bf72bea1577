/// <summary>
/// Valid while the highest unlocked research tier is within [minTier, maxTier] (maxTier below 0: no upper bound)
/// </summary>
public class ResearchTierEventConstraint : EventConstraint
{
    public int minTier;
    public int maxTier = -1;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        int tier = Game.I.researchHandler.CurrentMaxUnlockedTier;
        if (tier >= minTier && (maxTier < 0 || tier <= maxTier)) return true;
        errorStr = $"Research tier {tier} out of [{minTier}, {maxTier}]";
        return false;
    }
}
