using UnityEngine;

// The terrain holds a bounty: an amount of a resource, or creatures to hunt
public class ResourceBountyTerrainTrait : TerrainTrait
{
    public Resource bounty;
    public CreatureDefinition creatureDef;

    public bool IsCreatureBounty => creatureDef != null;
    public override int Value => bounty != null ? bounty.max : 0;
    public override string EffectName => IsCreatureBounty ? "creaturebounty" : "resourcebounty";
    protected override string TargetName(int[] pars) => IsCreatureBounty ? creatureDef.GetPrettyName() : bounty != null && bounty.type != null ? bounty.type.GetPrettyName() : "";

    public override Sprite SpecificIcon
    {
        get
        {
            if (IsCreatureBounty) return creatureDef.SpecificIcon;
            return bounty != null && bounty.type != null ? bounty.type.SpecificIcon : explainSprite;
        }
    }

    // The cap of the terrain starts at the bounty's amount
    public override void FilterStartCap(ref int cap, int[] pars)
    {
        if (bounty != null && cap < bounty.max) cap = bounty.max;
    }
}
