/*
 * Declares the trait kind attached to resource types: it reports the Resource_Tag trait type, is
 * assigned to ResourceType definitions, and uses its explain sprite as its icon.
 */
using System.Collections.Generic;
using UnityEngine;

// A trait (class) of resources: food tiers, materials...
public class ResourceTrait : ParameterizableTraitDefinition
{
    [Header("Resource Trait")]
    public bool internalOnly;
    public bool IsBaseFood;
    public bool IsMiddleFood;
    public List<ResourceTrait> UpgradedTraits = new List<ResourceTrait>();

    public override TraitType TraitType => TraitType.Resource_Tag;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.ResourceType; }

    public override Sprite SpecificIcon => explainSprite;
}
