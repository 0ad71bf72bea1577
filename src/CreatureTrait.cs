/*
 * Defines a creature quirk with two optional building filters; each check is false when its filter
 * is unset and true only when the building matches it.
 */
using UnityEngine;

// A quirk or label of creatures and pips
public class CreatureTrait : ParameterizableTraitDefinition
{
    [Header("Creature Trait")]
    public BuildingSelectionFilters canWorkIn;
    public BuildingSelectionFilters cannotWorkIn;

    public override TraitType TraitType => TraitType.Creature_Quirk;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.CreatureDefinition; }

    public bool BonusCanWorkIn(Building b)
    {
        return canWorkIn != null && canWorkIn.MatchesFilter(b);
    }

    public bool BonusCannotWorkIn(Building b)
    {
        return cannotWorkIn != null && cannotWorkIn.MatchesFilter(b);
    }
}
