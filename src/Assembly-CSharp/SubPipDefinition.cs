/*
 * Base data for sub-pips: a skill level reported as at least 1, an optional single diet food, and
 * a dynamic skill filter that InitDynamicData clears.
 */
using UnityEngine;

public abstract class SubPipDefinition : GameElementDefinition
{
    public int ActualSkillLevel => Mathf.Max(1, SkillLevel);

    public virtual ResourceType DietBaseFood => null;

    public BuildingSelectionFilters DynamicSkill;

    public int SkillLevel;

    public override void InitDynamicData()
    {
        DynamicSkill = null;
    }

    public bool CanEat(ResourceType foodType)
    {
        // When there is no base food, any food is accepted.
        if (DietBaseFood == null)
        {
            return true;
        }
        return DietBaseFood.ID == foodType.ID;
    }
}
