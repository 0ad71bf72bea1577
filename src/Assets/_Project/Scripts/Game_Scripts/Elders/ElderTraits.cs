/*
 * Holds the trait definitions an elder can carry. Each class is a TraitDefinition subclass with
 * serialized fields that other game code reads to change map generation, starting state, events or
 * resources. Where a class overrides EffectName, that value is a localization key.
 * GetCustomLocParameters turns the trait's own fields into the string arguments for that text and
 * never reads the pars argument it is given. Classes that override neither member keep the base
 * TraitDefinition behaviour and act only as data holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

public class BonusTerrainLayerTrait : TraitDefinition
{
    public MapNoiseLayer Layer;
}

/// <summary>
/// One building choice for ChangeBuildingElderTrait, with an optional research tag override string.
/// </summary>
[Serializable]
public class ChangeBuildingElderTraitPair
{
    public string ResearchTagOverride;

    public BuildingDefinition ChosenBuilding;

}

public class ChangeBuildingElderTrait : TraitDefinition
{
    /// <summary>
    /// Starting traits use the key el_startbuilding and all others use el_forcebuilding, so one
    /// class covers both cases.
    /// </summary>
    public override string EffectName
    {
        get
        {
            if (isStarting)
            {
                return "el_startbuilding";
            }
            return "el_forcebuilding";
        }
    }

    public override string[] GetCustomLocParameters(int[] pars)
    {
        // Joins the ChosenBuilding of every pair into one string and ignores ResearchTagOverride.
        return new string[] {ListUtilities.ToJoinedStringGame<BuildingDefinition>(List.Select((x) => x.ChosenBuilding))};
    }

    public bool isStarting;
    public ChangeBuildingElderTraitPair[] List;

}

public class ChangeCreaturesChanceElderTrait : TraitDefinition
{
    /// <summary>
    /// Shows the creature spawned by the Bounty terrain and Delta as a percentage. A Delta of 0.25
    /// appears as "25". The value is not rounded before ToString.
    /// </summary>
    public override string EffectName => "el_creatures_more";
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[]
        {
            Bounty.spawnedCreature.GetPrettyName(), (Delta * 100f).ToString()
        };
    }

    public TerrainDefinition Bounty;
    public float Delta;
}

/// <summary>
/// One terrain chance change. DisableIt, Delta and an optional custom noise layer are each applied
/// to TerrainDef.
/// </summary>
[Serializable]
public class ChangeTerrainChanceElderTrait_Pair
{

    public TerrainDefinition TerrainDef;
    public bool DisableIt;
    public float Delta;
    public bool UseCustomLayer;
    public MapNoiseLayer CustomLayer;

}

public class ChangeTerrainChanceElderTrait : TraitDefinition
{
    public ChangeTerrainChanceElderTrait_Pair[] List;

}

public class CustomElderTrait : TraitDefinition
{

    public CustomElderTraitTag customTag;

}

/// <summary>
/// An event trait paired with a chance value given as a fraction.
/// </summary>
[Serializable]
public class EventsChancePair
{
    public EventTrait Trait;
    public float Value;
}

public class EventsChanceElderTrait : TraitDefinition
{
    /// <summary>
    /// Reads only the first pair, so Pairs needs at least one entry. A Value of 0.25 becomes "25"
    /// after Mathf.RoundToInt.
    /// </summary>
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[] {Pairs[0].Trait.GetPrettyName(), Mathf.RoundToInt(Pairs[0].Value*100f).ToString() };
    }

    public override string EffectName => "el_events_chance";
    public EventsChancePair[] Pairs;
}

public class ForcedBossEventElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[] {ListUtilities.ToJoinedStringGame<EventDefinition>(Events) };
    }

    public override string EffectName => "el_forced_boss";
    public EventDefinition[] Events;

}

/// <summary>
/// Serialized data pairing a source resource type with a target resource type.
/// </summary>
public class JuxtaposingElderTrait : TraitDefinition
{

    public override string EffectName => "el_juxtaposing";
    public ResourceType FromType;
    public ResourceType ToType;

}

public class KnownBuildingsElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[] {ListUtilities.ToJoinedStringGame<BuildingDefinition>(KnownBuildings) };
    }

    public override string EffectName => "el_alreadyknown";
    public BuildingDefinition[] KnownBuildings;

}

/// <summary>
/// Has no EffectName override. Its one parameter is the integer cap as plain text.
/// </summary>
public class ResourceCapElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[]
        {
            Value.ToString()
        };
    }

    public int Value;

}

public class ScaleOffsetElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        // Parameters are the scale's pretty name and the signed integer Delta.
        return new string[]{Scale.GetPrettyName(), Delta.ToString()};
    }
    public override string EffectName => "el_scaleoffset";
    public ScaleDefinition Scale;
    public int Delta;
    public bool ForceScenarioWithThis;
    /// <summary>
    /// The trait takes its icon from its scale, so Scale must be assigned.
    /// </summary>
    public override Sprite SpecificIcon => Scale.SpecificIcon;
}

/// <summary>
/// Separate animal bounty sets for forest, plains and water spawning.
/// </summary>
public class SpawningAnimalsElderTrait : TraitDefinition
{
    public MapController.BountyData[] forestAnimalBounties;
    public MapController.BountyData[] plainsAnimalBounties;
    public MapController.BountyData[] waterAnimalBounties;
}

public class SpecialYearDataElderTrait : TraitDefinition
{

    public override string EffectName => "el_special_year";

    public SeasonPeriodList Seasons;
}

public class StartingEventsElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[] {ListUtilities.ToJoinedStringGame<EventDefinition>(StartEvents) };
    }

    public override string EffectName => "el_starting_events";
    public EventDefinition[] StartEvents;
}

public class StartPipsElderTrait : TraitDefinition
{
    /// <summary>
    /// Each selection becomes "&lt;filter name&gt; x&lt;Number&gt;", with colour turned off in the
    /// filter name, and the results are joined.
    /// </summary>
    public override string[] GetCustomLocParameters(int[] pars)
    {
        return new string[] {ListUtilities.ToJoinedString<string>(StartPipSelections.Select((StartPipSelection x) => $"{x.Filters.GetPrettyName(forceNoColor: true)} x{x.Number}")) };
    }

    public override string EffectName => "el_start_pips";
    public List<StartPipSelection> StartPipSelections;
}

public class StartResourcesElderTrait : TraitDefinition
{
    public override string[] GetCustomLocParameters(int[] pars)
    {
        // Each resource is shown as its max amount followed by its type's pretty name, so a max of
        // 5 becomes "5" and then the name.
        return new string[] {ListUtilities.ToJoinedString<string>(Resources.Select((Resource x) => $"{x.max} {x.type.GetPrettyName()}")) };
    }

    public override string EffectName => "el_start_resources";
    public List<Resource> Resources;
}
