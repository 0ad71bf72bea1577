/*
 * Builds the list of creatures an event may target. CreatureEventSelector takes a subclass's
 * starting list, keeps the creatures that pass the configured CreatureSelectionFilters and then
 * the event logic's effect-based filter, and in continuous mode drops creatures the animation
 * already selected. CreatureSelectionFilters combines definition, trait, special-state, death,
 * freedom, village and VIP checks, and a creature must pass all of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class CreatureEventSelector : AliveEventSelector<Creature>
{
    protected abstract List<Creature> GetInitialConditionTargets();
    public override GameDefinitionType DefinitionType => GameDefinitionType.CreatureDefinition;

    [Header("Filters")]
    public CreatureSelectionFilters creatureSelectionFilters = new CreatureSelectionFilters();

    public override List<Creature> GetPossibleTargets()
    {
        List<Creature> possibleTargets = GetInitialConditionTargets();
        possibleTargets = creatureSelectionFilters.ApplyFilters(possibleTargets);
        // Needs CreatureEventLogic and StartSequenceGeneralAnimation on the same object; the
        // reason text from the effect filter is discarded.
        possibleTargets = GetComponent<CreatureEventLogic>().FilterTargetsOnEffects(possibleTargets, out string _);

        // special case for Continuous animations
        var ssga = GetComponent<StartSequenceGeneralAnimation>();
        // With this flag set, creatures already in the latest selectedCreatures are excluded, so
        // repeated passes pick other creatures.
        if (ssga.keepTheSameSelectionForContinuous)
        {
            possibleTargets = possibleTargets.Where(w => !ssga.LatestData.selectedCreatures.Contains(w)).ToList();
        }
        return possibleTargets;
    }
}

[System.Serializable]
public class CreatureSelectionFilters
{
    [Header("Filters")]
    public CreatureDefinition[] definitions;
    public CreatureTrait[] traits;
    public Alignment onlyWithAnySS;
    public CreatureSpecialStateDefinition withCSS;
    public VipDefinition vipDef;

    public bool onlyIfFree;
    public bool onlyWithCSS;
    public bool onlyIfDead;
    public DeathType deathType;
    public bool onlyOffVillage;
    public bool onlyInVillage;

    /// <summary>
    /// Takes the label from the first non-empty filter, in the order definitions, traits, withCSS,
    /// vipDef, and falls back to a fixed placeholder.
    /// </summary>
    public string GetPrettyName(bool forceNoColor = false)
    {
        if (definitions.HasElements())
            return definitions[0].GetPrettyName(forceNoColor);
        if (traits.HasElements())
            return traits[0].GetPrettyName(forceNoColor);
        if (withCSS != null)
            return withCSS.GetPrettyName(forceNoColor);
        if (vipDef != null)
            return vipDef.GetPrettyName(forceNoColor);
        return "C FILTERS TODO";
    }

    public List<Creature> ApplyFilters(List<Creature> list)
    {
        var filtered = new List<Creature>();
        foreach (var crea in list)
        {
            if (MatchesFilters(crea))
                filtered.Add(crea);
        }
        return filtered;
    }

    /// <summary>
    /// The FilterBy helpers return true when the creature must be rejected, so an empty filter
    /// rejects nothing. Definitions are compared by ID, and a match with any one of them keeps the
    /// creature.
    /// </summary>
    bool FilterByDefinition(Creature c)
    {
        if (definitions == null || definitions.Length == 0)
            return false; // nothing to filter
        bool defOk = false;
        foreach (var def in definitions)
        {
            if (def.ID == c.definition.ID)
            {
                defOk = true;
                break;
            }
        }
        return !defOk;
    }

    bool FilterByTrait(Creature c)
    {
        if (traits == null || traits.Length == 0)
            return false; // nothing to filter
        bool traitOk = false;
        foreach (var trait in traits)
        {
            // A match with any one trait keeps the creature.
            traitOk = c.HasTrait(trait);
            if (traitOk)
                break;
        }
        return !traitOk;
    }

    bool FilterByCSS(Creature c)
    {
        // onlyWithAnySS takes precedence: when it is not NONE, withCSS is ignored.
        if (onlyWithAnySS != Alignment.NONE)
            return !c.HasAnySpecialState(onlyWithAnySS);
        if (withCSS != null)
            return !c.HasSpecialState(withCSS);
        return false; 
    }

    public bool MatchesFilters(Creature c)
    {
        if (FilterByDefinition(c))
            return false;
        if (FilterByTrait(c))
            return false;
        if (FilterByCSS(c))
            return false;
        // A dead creature passes only when onlyIfDead is set and IsDead holds for deathType;
        // without that flag every dead creature is rejected.
        if (onlyIfDead && !c.IsDead(deathType))
            return false;
        if (!onlyIfDead && c.IsDead())
            return false;
        if (onlyIfFree && !c.Free)
            return false;
        // Setting both village flags rejects every creature.
        if (onlyOffVillage && c.InVillage)
            return false;
        if (onlyInVillage && !c.InVillage)
            return false;
        if (onlyWithCSS && !c.HasAnySpecialState())
            return false;
        // A VIP filter also rejects every creature that is not a Pipo.
        if (vipDef != null && !(c is Pipo p && p.VipDefinition == vipDef))
            return false;
        return true;
    }

    public List<Creature> GetFromAll() => ApplyFilters(Game.I.creaturesHandler.GetAllCreatures());
}
