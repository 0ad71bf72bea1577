/*
 * Serializable set of criteria that decides which buildings an event may target. It is used both
 * to filter buildings and to describe that selection for the UI. MatchesFilter first runs direct
 * state checks, then a chain of FilterBy helpers that each return true to reject; a building
 * passes only when nothing rejects it. Within an array filter any one entry may match, while
 * separate filters must all pass. GetPrettyName and Icon describe the selection using the first
 * filter that is set, in a fixed priority order.
 */
using Cat.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuildingSelectionFilters
{
    [Header("Filters")]
    public BuildingDefinition[] onlyOfDefinitions;
    public BuildingTrait[] onlyWithTraits;
    public BuildingType[] onlyWithTypes;
    public BuildingType2[] onlyWithType2s;
    public ResourceType[] onlyProducingDef;
    public ResourceTrait[] onlyProducingTrait;
    public bool onlyActive;
    public bool onlyProducing;
    public bool canBeRuined;
    public bool onlyRuined;
    public bool onlyDamaged = false;
    public bool onlyWithWorker = false;
    /// <summary>
    /// None disables this check; Good or Bad require the building to have any special state of that
    /// alignment.
    /// </summary>
    public Alignment onlyWithAnySS = Alignment.None;
    public BuildingSpecialStateDefinition onlyWithBSS = null;
    /// <summary>
    /// The value BuildingState.Planned means "no state filter" in MatchesFilter.
    /// </summary>
    public BuildingState onlyOfState;
    public BuildingFamily onlyOfFamily;
    public BuildingSpecialCategory onlyOfSpecialCategory;

    /// <summary>
    /// When set, MatchesFilter accepts every building and GetPrettyName returns the generic
    /// building name.
    /// </summary>
    public bool all = false;
    public bool withoutDynTraitAlready = false;
    public string onlyTagged;
    public bool defineResPostSelection;

    public Ref<ResourceType> overridenProducingDef;


    /// Fast path accessor: either the overriden producing def or the first onlyProducing if only 1
    public Sprite ProducedResIcon
    {
        get
        {
            if (overridenProducingDef.isSet) return overridenProducingDef.reference.SpecificIcon;
            if (onlyProducingDef.HasElements()) return onlyProducingDef[0].SpecificIcon;
            return SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.ResourceType);
        }
    }

    /// Fast path accessor: either the overriden producing def or the first onlyProducing if only 1
    public string ProducedResPrettyName
    {
        get
        {
            if (overridenProducingDef.isSet) return overridenProducingDef.reference.GetPrettyName();
            if (onlyProducingDef.HasElements()) return onlyProducingDef[0].GetPrettyName();
            return Cat.Localization.LocalizationEngine.GetText("any_resource");
        }
    }

    /// <summary>
    /// Looks only at the first onlyProducingDef entry and ignores overridenProducingDef.
    /// </summary>
    public bool ProducesPips => onlyProducingDef.HasElements() && onlyProducingDef[0].IsPip;

    [Header("Placement")]
    public bool onlyIsolated;
    public bool onlyFullNeighbours;
    public bool canBeUnreachable;

    /// <summary>
    /// Returns something like "Random building", "Cabin", "Trading Post", "Water Producer", "RESIN PIP", etc
    /// </summary>
    public string GetPrettyName(bool forceNoColor = false, bool withArticle = false, bool forEventRecap = false)
    {
        if (overridenProducingDef.isSet)
        {
            // resource-producing dynamic filter
            return overridenProducingDef.reference.IsPip
                ? LocalizationEngine.GetText("name_building_pips")
                : LocalizationEngine.GetText("name_building_producing", overridenProducingDef.reference.GetPrettyName(forceNoColor));
        }
        // The article is used only in the type, type2, producing and random branches.
        string article = withArticle ? LocalizationEngine.GetText("article") + " " : "";
        string active = onlyActive ? $"{LocalizationEngine.GetText("building_filter_active")} " : "";

        if (all) return LocalizationEngine.GetText("def_building");
        if (onlyOfDefinitions.HasElements()) return $"{active}{onlyOfDefinitions[0].GetPrettyName(forceNoColor)}";
        if (onlyWithTraits.HasElements()) return $"{active}{onlyWithTraits[0].GetPrettyName(forceNoColor)}";
        if (onlyWithTypes.HasElements()) return $"{article}{active}{LocalizationEngine.GetText("name_building_type", LocalizationEngine.GetText($"building_type1_{onlyWithTypes[0]}")).Colorize(GameDefinitionType.BuildingDefinition)}";
        if (onlyWithType2s.HasElements())
        {
            string type = "";
            for (int i = 0; i < onlyWithType2s.Length; i++)
            {
                BuildingType2 wtype2 = onlyWithType2s[i];
                type += LocalizationEngine.GetText($"building_type2_{wtype2}");
                if (i < onlyWithType2s.Length - 1) type += ", ";
            }
            return $"{article}{active}{LocalizationEngine.GetText("name_building_type", type).Colorize(GameDefinitionType.BuildingDefinition)}";
        }
        // forEventRecap switches to the key with the "_event" suffix. Pip producers ignore that
        // flag.
        if (onlyProducingDef.HasElements()) return $"{article}{active}{(ProducesPips ? LocalizationEngine.GetText("name_building_pips") : LocalizationEngine.GetText("name_building_producing"+(forEventRecap ? "_event" : ""), onlyProducingDef[0].GetPrettyName(forceNoColor)))}";
        if (onlyProducingTrait.HasElements()) return $"{article}{active}{LocalizationEngine.GetText("name_building_producing", onlyProducingTrait[0].GetPrettyName(forceNoColor))}";
        if (onlyWithBSS != null) return $"{active}{onlyWithBSS.GetPrettyName(forceNoColor)}";
        if (onlyOfFamily != BuildingFamily.None) return $"{active}{onlyOfFamily.ToString()}";
        if (onlyOfSpecialCategory != BuildingSpecialCategory.None) return $"{active}{onlyOfSpecialCategory.ToString()}";
        if (!onlyTagged.IsNullOrEmpty()) return $"{active}{onlyTagged}";

        return $"{article}{active}{LocalizationEngine.GetText("random_building")}";
    }

    /// <summary>
    /// The order differs from GetPrettyName: here overridenProducingDef is checked after the types.
    /// Returns null when no listed filter is set.
    /// </summary>
    public Sprite Icon
    {
        get
        {
            if (all) return SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.BuildingDefinition);
            if (onlyOfDefinitions.HasElements()) return onlyOfDefinitions[0].SpecificIcon;
            if (onlyWithTraits.HasElements()) return onlyWithTraits[0].SpecificIcon;
            if (onlyWithTypes.HasElements()) return Resources.Load<Sprite>($"Sprites/BuildingTypes/BuildingType_{onlyWithTypes[0]}");
            if (onlyWithType2s.HasElements()) return Resources.Load<Sprite>($"Sprites/BuildingTypes/{onlyWithType2s[0]}");
            if (overridenProducingDef.isSet) return overridenProducingDef.reference.SpecificIcon;
            if (onlyProducingDef.HasElements()) return onlyProducingDef[0].SpecificIcon;
            if (onlyProducingTrait.HasElements()) return onlyProducingTrait[0].SpecificIcon;

            return null;
        }
    }

    /// <summary>
    /// Clears cache and refills it with the matches, so the returned list is cache itself.
    /// buildings must not be that same list, or Clear would empty the input before it is read.
    /// </summary>
    public List<Building> ApplyFilters(List<Building> buildings, List<Building> cache = null)
    {
        if (cache == null)
        {
            cache = new List<Building>();
        }
        else
        {
            cache.Clear();
        }

        for (int i = 0; i < buildings.Count; i++)
        {
            Building b = buildings[i];
            if (MatchesFilter(b))
            {
                cache.Add(b);
            }
        }

        return cache;
    }

    /// <summary>
    /// Lets FilterByDefinition also accept buildings whose upgrade chain contains a listed
    /// definition.
    /// </summary>
    public bool checkUpgradesToo = true;

     /// <summary>
     /// Every resource must pass each filter that is set, and an empty array returns true. When
     /// overridenProducingDef is set, only the first resource is compared and its result is
     /// returned.
     /// </summary>
     public bool MatchesResources(Resource[] resources)
     {
        for (int i = 0; i < resources.Length; i++)
        {
            var resource = resources[i];
            if (overridenProducingDef.isSet)
                return resource.type.ID == overridenProducingDef.reference.ID;

            if (onlyProducingDef.HasElements())
            {
                bool found = false;
                for (int k = 0; k < onlyProducingDef.Length; k++)
                {
                    ResourceType rt = onlyProducingDef[k];
                    if (resource.type.ID == rt.ID)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) return false;
            }

            if (onlyProducingTrait.HasElements())
            {
                bool found = false;
                for (int j = 0; j < onlyProducingTrait.Length; j++)
                {
                    ResourceTrait rt = onlyProducingTrait[j];
                    if (resource.type.HasTrait(rt))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) return false;
            }
        }
        return true;
    }
     /// <summary>
     /// With cropFix, ruins that carry the crop trait do not count as ruined.
     /// </summary>
     public static bool CountsAsRuined(Building b, bool cropFix = false)
     {
         bool isRuined = b.IsState(BuildingState.Ruins);
         if (isRuined && cropFix)
         {
             if (b.HasTrait(Game.I.traitsHandler.CropTrait))
             {
                 isRuined = false;
             }
         }
         return isRuined;

    }

    /// <summary>
    /// Planned and Planning buildings are rejected unless forTraits is true. cropFix is passed on
    /// to the ruin check.
    /// </summary>
    public bool MatchesFilter(Building b, bool cropFix = false, bool forTraits = false)
    {
        if (all) return true;

        if (!forTraits)
        {
            if (b.IsState(BuildingState.Planned) || b.IsState(BuildingState.Planning)) return false;
        }
        if (onlyProducing && !b.MayProduceForSelectionFilter)
            return false;

        if (onlyRuined && !b.IsState(BuildingState.Ruins))
            return false;

        if (!canBeRuined && CountsAsRuined(b, cropFix))
            return false;

        if (onlyDamaged && !b.IsDamaged)
            return false;

        // Skipped when onlyOfState is Planned, which serves as the unset value.
        if (onlyOfState != BuildingState.Planned && !b.IsState(onlyOfState))
            return false;

        if (onlyOfFamily != BuildingFamily.None && b.definition.Family != onlyOfFamily)
            return false;

        if (onlyOfSpecialCategory != BuildingSpecialCategory.None && b.definition.SpecialCategory != onlyOfSpecialCategory)
            return false;

        if (!onlyTagged.IsNullOrEmpty() && !b.definition.buildingTags.Contains(onlyTagged))
            return false;

        if (onlyWithWorker && !b.HasWorkers())
            return false;

        if (!canBeUnreachable && b.IsUnreachable)
            return false;

        if (withoutDynTraitAlready && b.definition.AlreadyHasDynTraits)
            return false;



        // Each helper returns true to reject. Order affects only cost, because any rejection ends
        // the check.
        if (FilterByDefinition(b.definition)) return false;
        if (FilterByTypes(b.definition)) return false;
        if (FilterByActive(b)) return false;
        if (FilterByTrait(b)) return false;
        if (FilterByIsolated(b)) return false;
        if (FilterByFullNeighbours(b)) return false;
        if (FilterByBSS(b)) return false;
        if (FilterByProductionDefs(b)) return false;
        if (FilterByProductionTraits(b)) return false;

        return true;
    }
    /// <summary>
    /// Definition-only overload: checks the definition list and the types, and ignores every other
    /// criterion.
    /// </summary>
    public bool MatchesFilter(BuildingDefinition bDef)
    {
        if (FilterByDefinition(bDef))
        {
            return false;
        }
        if (FilterByTypes(bDef)) return false;
        return true;
    }

    /// <summary>
    /// When set, overridenProducingDef replaces the onlyProducingDef list entirely.
    /// </summary>
    private bool FilterByProductionDefs(Building b)
    {
        if (overridenProducingDef.isSet)
            return !b.definition.CanProduceResourceType(overridenProducingDef.reference);

        if (!onlyProducingDef.HasElements())
            return false;

        bool found = false;
        for (int j = 0; j < onlyProducingDef.Length; j++)
        {
            ResourceType rt = onlyProducingDef[j];
            if (b.definition.CanProduceResourceType(rt))
            {
                found = true;
                break;
            }
        }

        return !found;
    }

    private bool FilterByProductionTraits(Building b)
    {
        if (!onlyProducingTrait.HasElements())
            return false;

        bool found = false;

        for (int j = 0; j < onlyProducingTrait.Length; j++)
        {
            ResourceTrait rt = onlyProducingTrait[j];
            if (b.definition.CanProduceResourceTrait(rt))
            {
                found = true;
                break;
            }
        }

        return !found;
    }

    private bool FilterByIsolated(Building b)
    {
        if (!onlyIsolated)
            return false;

        return EventSelectorHelper.GetNeighbouringBuildings(b).Count != 0;
    }

    private bool FilterByFullNeighbours(Building b)
    {
        if (!onlyFullNeighbours)
            return false;

        return EventSelectorHelper.GetNeighbouringBuildings(b).Count != 4;
    }

    /// <summary>
    /// onlyWithAnySS takes precedence; onlyWithBSS applies only when the alignment is None.
    /// </summary>
    private bool FilterByBSS(Building b)
    {
        if (onlyWithAnySS != Alignment.None)
        {
            return !b.HasAnySpecialState(onlyWithAnySS);
        }
        else if (onlyWithBSS != null)
        {
            return !b.HasSpecialState(onlyWithBSS);
        }

        return false;
    }

    /// <summary>
    /// Matches by ID. With checkUpgradesToo, a building also matches when any definition in its
    /// upgrade chain is listed. For example, a filter listing X accepts a building whose chain
    /// contains X.
    /// </summary>
    private bool FilterByDefinition(BuildingDefinition b)
    {
        if (!onlyOfDefinitions.HasElements()) return false;
        bool found = false;
        foreach (BuildingDefinition bDef in onlyOfDefinitions)
        {
            if (bDef.ID == b.ID)
            {
                found = true;
                break;
            }
        }

        if (!found && checkUpgradesToo)
        {
            // also include match for upgrades of the building, since users likely expect it to still match for the filter too
            foreach (BuildingDefinition chainedDefs in b.RecursiveGetWholeUpgradeChain_Fast())
            {
                bool upgradeFound = false;
                foreach (BuildingDefinition bDef in onlyOfDefinitions)
                {
                    if (bDef.ID == chainedDefs.ID)
                    {
                        upgradeFound = true;
                        break;
                    }
                }

                if (upgradeFound)
                {
                    found = true;
                    break;
                }
            }
            
        }

        return !found;
    }

    /// <summary>
    /// onlyWithTypes takes precedence: onlyWithType2s is ignored whenever the first list has
    /// entries.
    /// </summary>
    private bool FilterByTypes(BuildingDefinition b)
    {
        bool found = false;
        if (onlyWithTypes != null && onlyWithTypes.Length != 0)
        {
            for (int j = 0; j < onlyWithTypes.Length; j++)
            {
                BuildingType bT = onlyWithTypes[j];
                if (b.buildingType1 == bT)
                {
                    found = true;
                    break;
                }
            }

            return !found;
        }
        else if (onlyWithType2s != null && onlyWithType2s.Length != 0)
        {
            for (int j = 0; j < onlyWithType2s.Length; j++)
            {
                BuildingType2 bT = onlyWithType2s[j];
                if (b.buildingType2 == bT)
                {
                    found = true;
                    break;
                }
            }

            return !found;
        }

        return false;
    }

    private bool FilterByTrait(Building b)
    {
        bool found = false;

        if (onlyWithTraits != null && onlyWithTraits.Length != 0)
        {
            for (int j = 0; j < onlyWithTraits.Length; j++)
            {
                BuildingTrait bT = onlyWithTraits[j];
                if (b.HasTrait(bT))
                {
                    found = true;
                    break;
                }
            }

            return !found;
        }

        return false;
    }

    /// <summary>
    /// A dwelling counts as active when it is built and has dwellers, instead of being built and
    /// Activated.
    /// </summary>
    private bool FilterByActive(Building b)
    {
        if (!onlyActive)
            return false;

        bool isActive = b.IsBuilt && b.Activated;
        if (b is BuildingDwelling bd)
        {
            isActive = b.IsBuilt && bd.HasDwellers();
        }

        return !isActive;
    }

    /// <summary>
    /// Filters every building the buildings handler returns, reusing cache when one is given.
    /// </summary>
    public List<Building> GetFromAll(List<Building> cache = null)

    {
        return ApplyFilters(Game.I.buildingsHandler.AllBuildings(), cache);
    }
}
