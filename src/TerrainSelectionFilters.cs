/*
 * Serialized settings that narrow map terrains by definition, by trait, by free cells, and by
 * whether a terrain can hold given buildings or buildings with a tag. ApplyFilters keeps the
 * terrains that pass MatchesFilters. When a support filter is set, it also gathers into
 * currentSupportedBuildings the buildings those terrains can hold. GetFromAll applies the filters
 * to every inner terrain and then drops the ones roads cannot reach, unless canPickFarFromVillage
 * is set. The first filter that is set, in the order definitions, traits, buildings, tag, gives
 * the name, icon name and icon.
 */
using System;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;

[Serializable]
public class TerrainSelectionFilters
{
    [Header("Filters")]
    public TerrainDefinition[] onlyOfDefinitions;
    public TerrainTrait[] onlyWithTraits;
    public BuildingDefinition[] onlySupportingBuildings;
    public string onlySupportingTaggedBuilding;
    public bool onlyFreeCells;
    public bool canPickFarFromVillage;

    /// Buildings that the terrains matched by the last ApplyFilters can hold (for the supporting filters)
    [NonSerialized]
    public List<BuildingDefinition> currentSupportedBuildings = new List<BuildingDefinition>();

    /// <summary>
    /// Support filtering is on when either a building list or a tag is given. When both are given,
    /// SupportedBuildings uses only the list.
    /// </summary>
    bool FiltersBySupport => onlySupportingBuildings.HasElements() || !onlySupportingTaggedBuilding.IsNullOrEmpty();

    public string GetPrettyName(bool forceNoColor = false)
    {
        // The first filter that is set names the whole selection. For example, with both
        // definitions and traits set, the name is the first definition's.
        if (onlyOfDefinitions.HasElements()) return onlyOfDefinitions[0].GetPrettyName(forceNoColor);
        if (onlyWithTraits.HasElements()) return onlyWithTraits[0].GetPrettyName(forceNoColor);
        if (onlySupportingBuildings.HasElements()) return LocalizationEngine.GetText("name_terrain_supporting", onlySupportingBuildings[0].GetPrettyName(forceNoColor));
        if (!onlySupportingTaggedBuilding.IsNullOrEmpty()) return LocalizationEngine.GetText("name_terrain_supporting", onlySupportingTaggedBuilding);
        return string.Empty;
    }

    /// Suffix of the "TraitTerrain_" sprites
    public string IconName
    {
        get
        {
            if (onlyOfDefinitions.HasElements()) return onlyOfDefinitions[0].name;
            // Trait names are cut at the first underscore. For example, a trait named A_B gives A.
            if (onlyWithTraits.HasElements()) return onlyWithTraits[0].name.Split('_')[0];
            if (onlySupportingBuildings.HasElements()) return onlySupportingBuildings[0].name;
            // With only a tag set, the tag itself is the icon name. A null tag gives an empty
            // string.
            return onlySupportingTaggedBuilding ?? string.Empty;
        }
    }

    public Sprite SpecificIcon
    {
        get
        {
            if (onlyOfDefinitions.HasElements()) return onlyOfDefinitions[0].SpecificIcon;
            if (onlyWithTraits.HasElements()) return onlyWithTraits[0].SpecificIcon;
            if (onlySupportingBuildings.HasElements()) return onlySupportingBuildings[0].SpecificIcon;
            // A filter by tag alone has no specific icon.
            return null;
        }
    }

    public List<MapTerrain> ApplyFilters(List<MapTerrain> terrains)
    {
        // The list is cleared on every call, so it only describes the latest ApplyFilters.
        currentSupportedBuildings.Clear();
        List<MapTerrain> matching = new List<MapTerrain>();
        for (int i = 0; i < terrains.Count; i++)
        {
            MapTerrain t = terrains[i];
            if (!MatchesFilters(t)) continue;
            matching.Add(t);
            if (FiltersBySupport)
            {
                foreach (BuildingDefinition bDef in SupportedBuildings(onlySupportingTaggedBuilding, onlySupportingBuildings, t))
                {
                    // Contains keeps each building once, even when several terrains can hold it.
                    if (!currentSupportedBuildings.Contains(bDef)) currentSupportedBuildings.Add(bDef);
                }
            }
        }
        return matching;
    }

    /// All inner terrains matching; those out of the village's road reach only if canPickFarFromVillage
    public List<MapTerrain> GetFromAll()
    {
        List<MapTerrain> terrains = ApplyFilters(Game.I.mapController.GetAllInnerTerrains());
        if (!canPickFarFromVillage)
        {
            // Reachability is checked after the filters, on the matching terrains only.
            terrains.RemoveAll(t => !t.CanBeReachedWithRoad());
        }
        return terrains;
    }

    public bool MatchesFilters(MapTerrain t)
    {
        // Each filter that is empty is skipped, and each filter that is set must pass. A terrain
        // must pass all of them.
        if (onlyOfDefinitions.HasElements() && !Array.Exists(onlyOfDefinitions, t.HasDefinition)) return false;
        if (onlyWithTraits.HasElements() && !t.HasAnyTrait(onlyWithTraits)) return false;
        if (onlyFreeCells && !t.IsFree()) return false;
        // FilterSupportingBuilding is true when nothing can be built here, so this terrain is
        // rejected.
        if (FiltersBySupport && FilterSupportingBuilding(onlySupportingTaggedBuilding, onlySupportingBuildings, t)) return false;
        return true;
    }

    public bool MatchesFilters(MapOuterTerrain t)
    {
        if (onlyOfDefinitions.HasElements() && !t.HasAnyDefinition(onlyOfDefinitions)) return false;
        if (onlyWithTraits.HasElements() && !t.HasAnyTrait(onlyWithTraits)) return false;
        return !FiltersBySupport; // nothing is built on the outer terrains
    }

    /// True when the terrain can hold none of the given buildings (or, without them, of the buildings tagged so)
    public static bool FilterSupportingBuilding(string tag, BuildingDefinition[] buildings, MapTerrain t)
    {
        // True when the terrain can hold none of the candidates. For example, if the candidates
        // are a farm and a mill and neither can be built on t, the count is 0 and the result is
        // true.
        return SupportedBuildings(tag, buildings, t).Count == 0;
    }

    static List<BuildingDefinition> SupportedBuildings(string tag, BuildingDefinition[] buildings, MapTerrain t)
    {
        // Without a building list, the candidates are all the definitions whose buildingTags
        // contain the tag. Definitions with no tags are skipped.
        IEnumerable<BuildingDefinition> candidates = buildings.HasElements()
            ? buildings
            : Game.I.buildingsHandler.GetAllDefinitions_NoAlloc().FindAll(b => b.buildingTags != null && b.buildingTags.Contains(tag));
        List<BuildingDefinition> supported = new List<BuildingDefinition>();
        foreach (BuildingDefinition bDef in candidates)
        {
            // Null entries in the given list are skipped.
            if (bDef != null && bDef.CanBuildOn(t)) supported.Add(bDef);
        }
        return supported;
    }
}
