using UnityEngine;

// A race of pips: its traits, what it eats, its look (morph) and the rules it breaks (read from the races CSV).
[CreateAssetMenu]
public class RaceDefinition : SubPipDefinition
{
    public TraitDefinition[] traits;

    public ResourceType BaseFood;

    [Header("Visuals")]
    public MorphDefinition morph;

    [Header("Rules")]
    public bool NoFood;
    public bool NoHousing;
    public bool NoReproduction;
    public bool NoMixRace;
    public bool NoDeath;

    protected override TraitDefinition[] DefaultTraits => traits;

    public override GameDefinitionType DefType => GameDefinitionType.RaceDefinition;

    public override ResourceType DietBaseFood => BaseFood;

    public bool HasTrait(TraitDefinition trait)
    {
        if (AllTraits.isSet)
        {
            for (int i = 0; i < AllTraits.r.Count; i++)
            {
                if (AllTraits.r[i].trait == trait)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
