/*
 * Turns short text codes from CSV rows into selection filters for pips, creatures, buildings,
 * terrain and resources, and into event effect components. The codes are split on '_', '-', ':',
 * ';' and ',' as each method needs. Each filter parser fills an existing filter object in place:
 * it first clears the fields it owns, then a switch on the subtype sets one criterion, then
 * dash-separated bonus flags adjust it. Names are looked up in shared static dictionaries, often
 * with a prefix such as "css_", "bss_", "label_" or "tag_" added to the key. Building parsing and
 * CheckBonusEffects also read the static fields eventSelectBonus, eventEffectType and
 * eventEffectBonus and append to wantedEffects, so those fields must hold the current row's values
 * before the calls.
 */
using EnumUtils = Cat.EnumUtils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CSVAssetInterpreter 
{
    /// <summary>
    /// Splits a joined building code into subtype and name, then passes them to the three-argument
    /// overload. For "def_farm_big" the subtype is "def" and the name is "farm_big", because
    /// everything after the first token is kept. A single token such as "farm" is treated as the
    /// name, with subtype "def". The overload's forSelector is left false.
    /// </summary>
    static void ParseBuildingFilters(BuildingSelectionFilters buildingSelectionFilters, string filter)
    {
        if (filter.IsNullOrEmpty())
        {
            // Empty input still goes through the overload so that the filter fields are cleared.
            // An empty subtype matches no case, so no criterion is set.
            ParseBuildingFilters(buildingSelectionFilters, "", "");
            return;
        }

        string[] joinedString = filter.Split('_');
        string selectSubtype = joinedString[0];
        if (joinedString.Length > 1)
        {
            // Replace removes every occurrence of the subtype followed by '_', not only the
            // leading one.
            var selectName = filter.Replace(selectSubtype + "_", "");
            ParseBuildingFilters(buildingSelectionFilters, selectSubtype, selectName);
        }
        else
        {
            ParseBuildingFilters(buildingSelectionFilters, "def", selectSubtype);
        }
    }

    /// <summary>
    /// Sets a single creature criterion from an already split subtype and name. Nothing is cleared
    /// first, and an unknown subtype leaves the filters unchanged.
    /// </summary>
    private static void ParseCreatureFilters(CreatureSelectionFilters creatureSelectionFilters, string selectSubtype, string selectName)
    {
        switch (selectSubtype)
        {
            case "def":
                creatureSelectionFilters.definitions = new CreatureDefinition[] { creature_dict.SafeGet(selectName) };
                break;
            case "trait":
                // The "as" cast stores null in the one-element array when the trait found is not a
                // CreatureTrait.
                creatureSelectionFilters.traits = new CreatureTrait[] { traits_dict.SafeGet(selectName) as CreatureTrait };
                break;
            case "css":
                // Creature special-state keys carry a "css_" prefix in the dictionary, so "sick"
                // is looked up as "css_sick".
                creatureSelectionFilters.withCSS = creature_ss_dict.SafeGet("css_" + selectName);
                break;
        }
    }

    /// <summary>
    /// Builds a pip constraint filter from a joined code such as "job_farmer" or "farmer". A single
    /// token defaults to the "def" subtype. The call always passes isConstraint true and an empty
    /// bonus, so no bonus flags are applied.
    /// </summary>
    static void ParseConstraintPipFilters(PipSelectionFilters pipSelectionFilters, string joined_string)
    {
        string[] constraintString = joined_string.Split('_');
        if (constraintString.Length > 1)
        {
            string selectSubtype = constraintString[0];
            string selectName = joined_string.Replace(selectSubtype + "_", "");
            ParsePipFilters(pipSelectionFilters, constraintString[0], selectName, "", true);
        }
        else
        {
            ParsePipFilters(pipSelectionFilters, "def", constraintString[0], "", true);
        }
    }

    /// <summary>
    /// Clears the shared pip criteria, sets one criterion from the lower-cased subtype, then
    /// applies dash-separated flags from selectBonus. The reset does not cover raceDefinition,
    /// classDefinition, onlyIfInVillageForTurns, the tag-link fields or deathType. Those fields are
    /// written only by their own cases. The name itself is not lower-cased, so "any" has to match
    /// exactly.
    /// </summary>
    static void ParsePipFilters(PipSelectionFilters pipSelectionFilters, string selectSubtype, string selectName, string selectBonus, bool isConstraint = false)
    {
        pipSelectionFilters.jobDefinition = null;
        pipSelectionFilters.morphDefinition = null;
        pipSelectionFilters.vipDefinition = null;
        pipSelectionFilters.withCSS = null;
        pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Any;
        pipSelectionFilters.onlyWithTags = new TraitDefinition[0];
        pipSelectionFilters.anyClass = false;
        pipSelectionFilters.anyProfession = false;
        pipSelectionFilters.anyRace = false;

        // Only the subtype is normalised, so "Job" and "job" both reach the same case.
        selectSubtype = selectSubtype.ToLower();
        switch (selectSubtype)
        {
            case "job":
                if (selectName == "any")
                {
                    pipSelectionFilters.anyProfession = true;
                }
                else
                {
                    pipSelectionFilters.jobDefinition = GetJob(selectName);
                }

                // For constraints, most criterion cases narrow the pip state to Movable. The
                // "css", "state" and "dead" cases do not.
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }
                break;

            case "morph":
                pipSelectionFilters.morphDefinition = morph_dict.SafeGet(selectName);
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }
                break;

            case "vip":
                pipSelectionFilters.vipDefinition = GetVip(selectName);
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }
                break;

            case "race":
                if (selectName == "any")
                {
                    pipSelectionFilters.anyRace = true;
                }
                else
                {
                    pipSelectionFilters.raceDefinition = GetRace(selectName);
                }
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;
            case "class":
                if (selectName == "any")
                {
                    pipSelectionFilters.anyClass = true;
                }
                else
                {
                    pipSelectionFilters.classDefinition = GetClass(selectName);
                }
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "tag":
                pipSelectionFilters.onlyWithTags = new TraitDefinition[] { traits_dict.SafeGet("tag_" + selectName) };
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "villagedays":
                // int.Parse throws a FormatException when the name is not a whole number. For
                // example, "villagedays_3" yields 3.
                pipSelectionFilters.onlyIfInVillageForTurns = int.Parse(selectName);
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "taglink":
                // Tag-link labels are stored under "label_" + name. Here the bonus does double
                // duty: a numeric bonus such as "5" sets the link turns, and the same string is
                // later split for flags. A non-numeric bonus leaves onlyWithTagLinkTurns as it
                // was.
                pipSelectionFilters.onlyWithTagLink = labels_dict.SafeGet("label_" + selectName);
                if (int.TryParse(selectBonus, out int taglink_bonus_int))
                {
                    pipSelectionFilters.onlyWithTagLinkTurns = taglink_bonus_int;
                }
                // Plain "taglink" accepts both sides of the link, so the actor-only and
                // passive-only flags are both cleared.
                pipSelectionFilters.getOnlyActorForTagLink = false;
                pipSelectionFilters.getOnlyPassiveForTagLink = false;
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "taglink-actor":
                pipSelectionFilters.onlyWithTagLink = labels_dict.SafeGet("label_" + selectName);
                if (int.TryParse(selectBonus, out int taglink_bonus_int2))
                {
                    pipSelectionFilters.onlyWithTagLinkTurns = taglink_bonus_int2;
                }
                pipSelectionFilters.getOnlyActorForTagLink = true;
                pipSelectionFilters.getOnlyPassiveForTagLink = false;
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "taglink-passive":
                pipSelectionFilters.onlyWithTagLink = labels_dict.SafeGet("label_" + selectName);
                if (int.TryParse(selectBonus, out int taglink_bonus_int3))
                {
                    pipSelectionFilters.onlyWithTagLinkTurns = taglink_bonus_int3;
                }
                pipSelectionFilters.getOnlyActorForTagLink = false;
                pipSelectionFilters.getOnlyPassiveForTagLink = true;
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            // This case ends with actor-only and first-only set. It does not touch the
            // passive-only flag.
            case "taglink-actor-first":
                pipSelectionFilters.onlyWithTagLink = labels_dict.SafeGet("label_" + selectName);
                if (int.TryParse(selectBonus, out int taglink_bonus_int4))
                {
                    pipSelectionFilters.onlyWithTagLinkTurns = taglink_bonus_int4;
                }
                pipSelectionFilters.getOnlyActorForTagLink = true;
                pipSelectionFilters.getOnlyFirstForTagLink = false;

                pipSelectionFilters.getOnlyFirstForTagLink = true;
                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;


            case "taglink-passive-first":
                pipSelectionFilters.onlyWithTagLink = labels_dict.SafeGet("label_" + selectName);
                if (int.TryParse(selectBonus, out int taglink_bonus_int5))
                {
                    pipSelectionFilters.onlyWithTagLinkTurns = taglink_bonus_int5;
                }
                pipSelectionFilters.getOnlyActorForTagLink = false;
                pipSelectionFilters.getOnlyFirstForTagLink = true;
                pipSelectionFilters.getOnlyPassiveForTagLink = true;

                if (isConstraint)
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Movable;
                }

                break;

            case "css":
                // The name becomes the special-state type and the bonus becomes its subtype. With
                // "any", the bonus is read as an Alignment, for example "bad". The same bonus
                // string is still checked for flags afterwards.
                ParsePipCSS(pipSelectionFilters, selectName, selectBonus);
                break;

            case "state":
                // The value produced by EnumUtils.TryParse is used whether or not the parse
                // succeeded.
                pipSelectionFilters.pipState = ParsePipState(selectName);
                break;

            case "dead":
                pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Dead;
                // The name gives the death type, for example "dead_Disappear". The pip state is
                // set to Dead regardless of isConstraint.
                pipSelectionFilters.deathType = selectName.Parse<DeathType>();
                break;

        }
        // isChild and nonVipOnly are cleared on every call. noProfession is written only when a
        // bonus is present, so without a bonus it keeps its earlier value.
        pipSelectionFilters.isChild = false;
        pipSelectionFilters.nonVipOnly = false;
        if (!string.IsNullOrEmpty(selectBonus))
        {
            // Bonus flags are joined by '-', as in "child-novips". That sets isChild and
            // nonVipOnly and leaves noProfession false.
            string[] bonus_string = selectBonus.Split('-');
            if (bonus_string.Length != 0)
            {
                pipSelectionFilters.isChild = bonus_string.Contains("child");
                pipSelectionFilters.nonVipOnly = bonus_string.Contains("novips");
                pipSelectionFilters.noProfession = bonus_string.Contains("nojob");
                // This runs after the switch, so "disappeared" replaces any pip state set above,
                // including Movable for constraints, with Dead by disappearance.
                if (bonus_string.Contains("disappeared"))
                {
                    pipSelectionFilters.pipState = PipSelectionFilters.PipStateType.Dead;
                    pipSelectionFilters.deathType = DeathType.Disappear;
                }
            }
        }
    }

    /// <summary>
    /// Configures the creature special-state criterion. "any" matches by alignment, parsed from
    /// subType. Any other type names one special state. An empty type leaves both criteria cleared.
    /// </summary>
    public static void ParseCreatureCSS(CreatureSelectionFilters filters, string type, string subType)
    {
        filters.withCSS = null;
        filters.onlyWithAnySS = Alignment.NONE;
        // The "any" check ignores case, but the dictionary key is built from type exactly as
        // given.
        if (!string.IsNullOrEmpty(type))
        {
            if (type.ToLower() == "any")
            {
                //subType bad/good
                filters.onlyWithAnySS = subType.Parse<Alignment>();
            }
            else
            {
                filters.withCSS = creature_ss_dict.SafeGet("css_" + type);
            }
        }
    }

    /// <summary>
    /// Pip counterpart of ParseCreatureCSS. It writes withAnyCSS instead of onlyWithAnySS and uses
    /// the same "css_" key convention.
    /// </summary>
    public static void ParsePipCSS(PipSelectionFilters filters, string type, string subType)
    {
        filters.withCSS = null;
        filters.withAnyCSS = Alignment.NONE;
        if (!string.IsNullOrEmpty(type))
        {
            if (type.ToLower() == "any")
            {
                //subType bad/good
                filters.withAnyCSS = subType.Parse<Alignment>();
            }
            else
            {
                filters.withCSS = creature_ss_dict.SafeGet("css_" + type);
            }
        }
    }

    /// <summary>
    /// Converts a state name into PipStateType for the "state" subtype. The method does not check
    /// the success result of TryParse.
    /// </summary>
    private static PipSelectionFilters.PipStateType ParsePipState(string selectName)
    {
        PipSelectionFilters.PipStateType result;
        EnumUtils.TryParse(selectName, out result);

        return result;
    }

    /// <summary>
    /// Clears the building definition, trait, type, special-state and production criteria, then
    /// sets one from the subtype. onlyTagged and onlyOfSpecialCategory are not cleared and keep
    /// values from earlier calls unless their own case sets them. The flags come from the static
    /// eventSelectBonus field, not from a parameter.
    /// </summary>
    static void ParseBuildingFilters(BuildingSelectionFilters buildingSelectionFilters, string selectSubtype, string selectName, bool forSelector = false)
    {
        buildingSelectionFilters.onlyOfDefinitions = null;
        buildingSelectionFilters.onlyWithTraits = null;
        buildingSelectionFilters.onlyWithTypes = null;
        buildingSelectionFilters.onlyWithType2s = null;
        buildingSelectionFilters.onlyWithBSS = null;
        buildingSelectionFilters.onlyProducingDef = null;
        buildingSelectionFilters.onlyProducingTrait = null;
        buildingSelectionFilters.onlyOfFamily = BuildingFamily.None;

        switch (selectSubtype)
        {
            case "tagged":
                buildingSelectionFilters.onlyTagged = selectName;
                break;
            case "specialcategory":
                buildingSelectionFilters.onlyOfSpecialCategory = selectName.Parse<BuildingSpecialCategory>();
                break;
            case "family":
                buildingSelectionFilters.onlyOfFamily = selectName.Parse<BuildingFamily>();
                break;
            case "def":
                buildingSelectionFilters.onlyOfDefinitions = new BuildingDefinition[] { building_dict.SafeGet(selectName) };
                break;
            case "trait":
                buildingSelectionFilters.onlyWithTraits = new BuildingTrait[] { building_trait_dict.SafeGet(selectName) };
                break;
            case "type":
                buildingSelectionFilters.onlyWithTypes = new BuildingType[] { selectName.Parse<BuildingType>() };
                break;
            // The name "dwelling_pipsany" expands to five dwelling subtypes: basic, middle, noble,
            // poor and center. Any other name is parsed as one BuildingType2.
            case "sub":
                if (selectName == "dwelling_pipsany")
                {
                    buildingSelectionFilters.onlyWithType2s = new BuildingType2[] { BuildingType2.Dwelling_PipsBasic, BuildingType2.Dwelling_PipsMiddle, BuildingType2.Dwelling_PipsNoble, BuildingType2.Dwelling_PipsPoor, BuildingType2.Dwelling_Center };
                }
                else
                {
                    buildingSelectionFilters.onlyWithType2s = new BuildingType2[] { selectName.Parse<BuildingType2>() };
                }
                break;
            case "bss":
                // Building special states are stored under a "bss_" prefix.
                buildingSelectionFilters.onlyWithBSS = building_ss_dict.SafeGet("bss_" + selectName);
                break;
            case "prod-def":
                buildingSelectionFilters.onlyProducingDef = new ResourceType[] { resource_dict.SafeGet(selectName) };
                break;
            case "prod-trait":
                buildingSelectionFilters.onlyProducingTrait = new ResourceTrait[] { resource_trait_dict.SafeGet(selectName) };
                break;

        }

        //START Bonus parse
        buildingSelectionFilters.onlyProducing = false;
        // The flags apply only when eventSelectBonus is non-empty. Otherwise onlyActive,
        // onlyRuined, canBeRuined, onlyDamaged, onlyIsolated and onlyFullNeighbours keep their
        // previous values, and onlyProducing stays false.
        if (!string.IsNullOrEmpty(eventSelectBonus))
        {
            string[] bonus_string = eventSelectBonus.Split('-');
            if (bonus_string.Length != 0)
            {
                buildingSelectionFilters.onlyActive = bonus_string.Contains("active");
                buildingSelectionFilters.onlyRuined = bonus_string.Contains("ruined");
                // A single "ruined" flag sets both onlyRuined and canBeRuined.
                buildingSelectionFilters.canBeRuined = bonus_string.Contains("ruined");
                buildingSelectionFilters.onlyDamaged = bonus_string.Contains("damaged");
                buildingSelectionFilters.onlyIsolated = bonus_string.Contains("isolated");
                buildingSelectionFilters.onlyFullNeighbours = bonus_string.Contains("full");
                // "prod" and "prodnodyn" both turn production filtering on. "noprod" gives the
                // same false value as the reset above.
                if (bonus_string.Contains("prod") || bonus_string.Contains("prodnodyn"))
                {
                    buildingSelectionFilters.onlyProducing = true;
                }
                else if (bonus_string.Contains("noprod"))
                {
                    buildingSelectionFilters.onlyProducing = false;
                }
            }
        }

        if (forSelector)
        {
            // Only selector parsing sets this field. It becomes true when the current row's effect
            // type is "deftrait".
            buildingSelectionFilters.withoutDynTraitAlready = eventEffectType == "deftrait";
        }
        //END Bonus Parse
    }

    /// <summary>
    /// Splits a terrain code on '_' into up to three parts: subtype, name and bonus.
    /// "trait_rocky_free" gives ("trait", "rocky", "free"). "forest" gives ("def", "forest", "").
    /// Only the second token is used as the name, so a name cannot contain '_' here. Tokens after
    /// the third are ignored.
    /// </summary>
    static void ParseTerrainFilters(TerrainSelectionFilters terrainSelectionFilters, string joinedString)
    {
        string[] terrFilters = joinedString.Split('_');

        ParseTerrainFilters(terrainSelectionFilters, terrFilters.Length > 1 ? terrFilters[0] : "def", terrFilters.Length > 1 ? terrFilters[1] : terrFilters[0], terrFilters.Length > 2 ? terrFilters[2] : "");
    }

    /// <summary>
    /// Clears the definition, trait and supporting-building criteria, then sets one from the
    /// subtype. onlyFreeCells is not cleared. It is set by the support cases and by the bonus.
    /// </summary>
    static void ParseTerrainFilters(TerrainSelectionFilters terrainSelectionFilters, string selectSubtype, string selectName, string eventSelectBonus)
    {
        terrainSelectionFilters.onlyOfDefinitions = null;
        terrainSelectionFilters.onlyWithTraits = null;
        terrainSelectionFilters.onlySupportingBuildings = null;
        terrainSelectionFilters.onlySupportingTaggedBuilding = null;

        switch (selectSubtype)
        {
            case "def":
                terrainSelectionFilters.onlyOfDefinitions = new TerrainDefinition[] { terrain_dict.SafeGet(selectName) };
                break;
            case "trait":
                // Terrain trait keys use a suffix instead of a prefix, so "rocky" is looked up as
                // "rocky_terraintrait".
                terrainSelectionFilters.onlyWithTraits = new TerrainTrait[] { terrain_trait_dict.SafeGet(selectName + "_terraintrait") };
                break;
            case "support":
                // Support filters look for cells where a building could be placed, so they require
                // free cells. A non-empty bonus below can overwrite that choice.
                terrainSelectionFilters.onlyFreeCells = true;
                terrainSelectionFilters.onlySupportingBuildings = new BuildingDefinition[] { building_dict.SafeGet(selectName) };
                break;
            case "support_tagged":
                terrainSelectionFilters.onlyFreeCells = true;
                terrainSelectionFilters.onlySupportingTaggedBuilding = selectName;
                break;
        }

        if (!string.IsNullOrEmpty(eventSelectBonus))
        {
            string[] bonus_string = eventSelectBonus.Split('-');
            if (bonus_string.Length != 0)
            {
                // onlyFreeCells becomes true only when "free" appears among the '-' flags. With
                // "support_farm_full", for example, it ends up false.
                terrainSelectionFilters.onlyFreeCells = bonus_string.Contains("free");
            }
        }
    }

    /// <summary>
    /// Reads a resource code into a resource filter, testing the forms in a fixed order. "rnd"
    /// means random resources. A code starting with "any_" means a random type among those with the
    /// trait, so "any_trait_food" looks up "food". A code containing "trait_" filters by that
    /// trait. Anything else is a type name, with "type_" or "def_" removed. The "any_" test has to
    /// come before the "trait_" test, because "any_trait_x" also contains "trait_".
    /// </summary>
    static void ParseResourceFilters(ResourceSelectionFilters resourceFilters, string s)
    {
        resourceFilters.useRandomResources = false;
        resourceFilters.useRandomResType = false;
        resourceFilters.onlyOfTypes = null;
        resourceFilters.onlyWithTraits = null;

        if (s == "rnd")
        {
            resourceFilters.useRandomResources = true;
            return;
        }

        if (s.StartsWith("any_"))
        {
            resourceFilters.useRandomResType = true;
            resourceFilters.onlyWithTraits = new ResourceTrait[] { resource_trait_dict.SafeGet(s.Replace("any_trait_", "")) };
            return;
        }

        if (s.Contains("trait_"))
        {
            resourceFilters.onlyWithTraits = new ResourceTrait[] { resource_trait_dict.SafeGet(s.Replace("trait_", "")) };
            return;
        }

        string type = s.Replace("type_", "");
        type = type.Replace("def_", "");

        resourceFilters.onlyOfTypes = new ResourceType[] { resource_dict.SafeGet(type) };
    }

    /// <summary>
    /// Fills a resource amount as either a fraction or a flat value. "25%" gives percent 0.25.
    /// "99%" is mapped to exactly 1. "30" with multiplier 1.5 gives value 45 after rounding. The
    /// multiplier applies only to flat values. Both fields are zeroed first, so only one of them is
    /// non-zero afterwards.
    /// </summary>
    static void ParseResValue(ResourceAtPipoEffect resEffect, string s, float multiplier = 1f)
    {
        resEffect.percent = 0;
        resEffect.value = 0;
        resEffect.threatBased = false;

        // Any 't' in the string marks the amount as threat-based, and the part after '*' is
        // parsed, so "t*20" becomes "20". The string must then contain a '*', or indexing the
        // split throws.
        if (s.Contains('t'))
        {
            resEffect.threatBased = true;
            s = s.Split('*')[1];
        }

        if (s.Contains('%'))
        {
            if (s == "99%")
            {
                resEffect.percent = 1f;
            }
            else
            {
                resEffect.percent = int.Parse(s.Replace("%", "")) / 100f;
            }
            return;
        }
        resEffect.value = int.Parse(s);

        resEffect.value = Mathf.RoundToInt(resEffect.value * multiplier);
    }

    /// <summary>
    /// Applies the bonus part of the current row's effect, read from eventEffectBonus, to the event
    /// definition and its logic GameObject. Entries are separated by ';'. Each entry is "key:data",
    /// with items in the data separated by ','. For example, "res:wood,10;kill" produces a resource
    /// effect and a kill effect. Effect components created or reused here are appended to the
    /// shared wantedEffects list. Unknown keys are ignored.
    /// </summary>
    static void CheckBonusEffects(EventDefinition def, GameObject eventLogicInstance, bool isCheckingChoiceBranch)
    {
        // Both assignment arrays are cleared first, so an event without bonus entries for them
        // ends up with null.
        def.TagAssignments = null;
        def.ConnectionAssignments = null;

        if (StringExtensions.IsNullOrEmpty(eventEffectBonus))
        {
            return;
        }

        string[] effect_bonus_string = eventEffectBonus.Split(';');
        foreach (string e in effect_bonus_string)//split by bonus
        {
            string[] bonus_string_data = e.Split(':');
            var effect_points_data_type = bonus_string_data[0];
            // An entry without ':' is treated as a key with empty data, as "kill" and "disappear"
            // are.
            var bonus_data = bonus_string_data.Length > 1 ? bonus_string_data[1] : "";
            switch (effect_points_data_type)
            {
                case "removetag":
                    {
                        var parsedTags = bonus_data.Split(',');
                        // An existing RemoveTagEffect on the object is reused. Two "removetag"
                        // entries therefore configure the same component, and the later tag wins.
                        var removeTagEffect = FindOrAddEffect<RemoveTagEffect>(out EventEffect foundEffect, eventLogicInstance);


                        // Only the first comma-separated tag is used, lower-cased. When a label
                        // with the same name exists, its link type is copied onto the effect.
                        removeTagEffect.tag = parsedTags[0].ToLower();

                        var label = labels_dict.SafeGet("label_" + removeTagEffect.tag);
                        if (label != null)
                        {
                            removeTagEffect.linkType = label.TagLinkType;
                        }

                        wantedEffects.Add(removeTagEffect);
                    }
                    break;

                case "tag":
                case "taginv":
                    var parsedTags2 = bonus_data.Split(',');
                    var tagAssignments = new List<TagAssignment>();

                    foreach (var tag in parsedTags2)
                    {
                        // Each tag item has the form "name-param-level". For example, "sick-bad-2"
                        // gives trait "tag_sick", a subset parsed from "bad" and level 2. The
                        // parameter and level are optional, and level defaults to 1.
                        var paramSplit = tag.Split('-');

                        // This is a direct cast, so a trait that exists but is not a
                        // ParameterizableTraitDefinition throws instead of being logged below.
                        var tagTrait = (ParameterizableTraitDefinition)traits_dict.SafeGet("tag_" + paramSplit[0]);

                        if (tagTrait == null)
                        {
                            Debug.LogError("Could not find tag trait named " + tag);
                        }
                        else
                        {
                            var subset = ParseSubset(tagTrait, tagTrait.TargetDefType, paramSplit.Length > 1 ? paramSplit[1] : "");
                            // int.Parse throws when the third part is present but not numeric.
                            var level = paramSplit.Length > 2 ? int.Parse(paramSplit[2]) : 1;

                            tagAssignments.Add(new TagAssignment() { Trait = tagTrait, Level = level, OptionsSubset = subset });
                        }
                    }
                    // "taginv" differs from "tag" only by marking the tag link as inverted on the
                    // definition.
                    def.TagLinkInverted = effect_points_data_type == "taginv";
                    def.TagAssignments = tagAssignments.ToArray();
                    break;

                case "tagact":
                case "tagconn":
                    var parsedTags3 = bonus_data.Split(',');
                    var connAssignments = new List<LabelDefinition>();

                    foreach (var tag in parsedTags3)
                    {
                        var label = labels_dict.SafeGet("label_" + tag);

                        if (label == null)
                        {
                            Debug.LogError("Could not find label named " + tag);
                        }
                        else
                        {
                            connAssignments.Add(label);
                        }
                    }
                    def.TagLinkInverted = false;
                    def.ConnectionAssignments = connAssignments.ToArray();

                    // When checking a choice branch, the connections move from the definition onto
                    // an AddTagEffect component, and the definition keeps an empty array. The
                    // effect takes its link type from the first label found. With no labels found,
                    // the effect's link type is left unchanged.
                    if (isCheckingChoiceBranch)
                    {
                        def.ConnectionAssignments = new LabelDefinition[0];

                        var addTagEffect = FindOrAddEffect<AddTagEffect>(out EventEffect foundEffect, eventLogicInstance);
                        if (connAssignments.Count > 0)
                        {
                            addTagEffect.linkType = connAssignments[0].TagLinkType;
                        }
                        addTagEffect.ConnectionAssignments = connAssignments.ToArray();
                        wantedEffects.Add(addTagEffect);
                    }
                    else
                    {
                        def.ConnectionAssignments = connAssignments.ToArray();
                    }
                    break;

                case "tagactinv":
                    var parsedTags4 = bonus_data.Split(',');
                    var connAssignmentsInv = new List<LabelDefinition>();

                    foreach (var tag in parsedTags4)
                    {
                        var label = labels_dict.SafeGet("label_" + tag);

                        if (label == null)
                        {
                            Debug.LogError("Could not find label named " + tag);
                        }
                        else
                        {
                            connAssignmentsInv.Add(label);
                        }
                    }
                    // Inversion is set only on the definition path. In a choice branch the labels
                    // go to the AddTagEffect, and TagLinkInverted keeps whatever value it already
                    // had.
                    if (isCheckingChoiceBranch)
                    {
                        def.ConnectionAssignments = new LabelDefinition[0];

                        var addTagEffect = FindOrAddEffect<AddTagEffect>(out EventEffect foundEffect, eventLogicInstance);
                        if (connAssignmentsInv.Count > 0)
                        {
                            addTagEffect.linkType = connAssignmentsInv[0].TagLinkType;
                        }
                        addTagEffect.ConnectionAssignments = connAssignmentsInv.ToArray();
                        wantedEffects.Add(addTagEffect);
                    }
                    else
                    {
                        def.TagLinkInverted = true;
                        def.ConnectionAssignments = connAssignmentsInv.ToArray();
                    }
                    break;

                case "gem":
                    {
                        // The data has the form "name,amount". "ruby,20" gives resource "ruby_gem"
                        // with amount 20. A missing amount makes gemString[1] throw.
                        string[] gemString = bonus_data.Split(',');
                        string gemDef = gemString[0];
                        string gemValue = gemString[1];
                        var resType = resource_dict.SafeGet(gemDef + "_gem");
                        // "gem" and "res" use the same component type through GetOrAddComponent,
                        // so both in one bonus configure a single component, and the later entry
                        // wins.
                        var gemEffP = eventLogicInstance.GetOrAddComponent<GiveResourcesAtPipoEventEffect>();
                        ParseResValue(gemEffP, gemValue);
                        gemEffP.resourceFilters = new ResourceSelectionFilters() { onlyOfTypes = new ResourceType[] { resType } };
                        wantedEffects.Add(gemEffP);
                    }
                    break;

                case "res":
                    {
                        string[] res_effect = bonus_data.Split(',');
                        string type = res_effect[0];
                        string s = res_effect[1];
                        var resType = resource_dict.SafeGet(type);

                        var resEffP = eventLogicInstance.GetOrAddComponent<GiveResourcesAtPipoEventEffect>();
                        ParseResValue(resEffP, s);
                        resEffP.resourceFilters = new ResourceSelectionFilters() { onlyOfTypes = new ResourceType[] { resType } };
                        wantedEffects.Add(resEffP);
                    }
                    break;

                case "disappear":
                    {
                        var effP = eventLogicInstance.GetOrAddComponent<DisappearPipoEffect>();
                        wantedEffects.Add(effP);
                    }
                    break;

                case "kill":
                    {
                        var effKill = eventLogicInstance.GetOrAddComponent<KillPipoEffect>();
                        wantedEffects.Add(effKill);
                    }
                    break;

                case "pipcure":
                    {
                        string[] bonusStrings = bonus_data.Split(',');
                        var cure = eventLogicInstance.GetOrAddComponent<CureCSSPipoEffect>();
                        // Only the first comma-separated value is used, as a creature
                        // special-state name.
                        cure.curedCSSDef = creature_ss_dict.SafeGet("css_" + bonusStrings[0]);
                        wantedEffects.Add(cure);
                    }
                    break;

                case "terrainbss":
                    {
                        string[] bonusStrings = bonus_data.Split(',');
                        var cure = eventLogicInstance.GetOrAddComponent<SpecialStateTerrainEffect>();
                        // Named cure like the line above, but this is a terrain special-state
                        // effect, configured with a building special state under the "bss_" key.
                        cure.bssDef = building_ss_dict.SafeGet("bss_" + bonusStrings[0]);
                        wantedEffects.Add(cure);
                    }
                    break;

                case "attract":
                    {
                        var bonusStrings = bonus_data.Split(',');
                        var effect = eventLogicInstance.GetOrAddComponent<ChangeEventChanceEventEffect>();
                        // The data has the form "trait,percent". "storm,50" gives event trait
                        // "event_tag_storm" with Chance 0.5. The "as" cast leaves Trait null when
                        // the entry is not an EventTrait.
                        effect.Trait = traits_dict.SafeGet("event_tag_" + bonusStrings[0]) as EventTrait;
                        effect.Chance = int.Parse(bonusStrings[1]) / 100f;
                        wantedEffects.Add(effect);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Turns a tag's parameter into the set of definitions the tag applies to, chosen by the
    /// trait's target type. An empty parameter gives an empty array. Lookups lower-case the
    /// parameter, except that the event keywords are compared as written.
    /// </summary>
    private static GameElementDefinition[] ParseSubset(ParameterizableTraitDefinition tagTrait, GameDefinitionType type, string paramStr)
    {
        var results = new List<GameElementDefinition>();
        if (paramStr.IsNullOrEmpty())
        {
            return results.ToArray();
        }

        switch (type)
        {
            case GameDefinitionType.ResourceType:
                results.Add(resource_dict.SafeGet(paramStr.ToLower()));
                break;

            case GameDefinitionType.CreatureDefinition:
                results.Add(creature_dict.SafeGet(paramStr.ToLower()));
                break;

            case GameDefinitionType.EventDefinition:
                // "bad", "good" and "weather" collect every matching EventTrait in the traits
                // dictionary. Any other value names one event tag under the "event_tag_" key.
                switch (paramStr)
                {
                    case "bad":
                        results.AddRange(traits_dict.Values.Where(x => x is EventTrait && (x as EventTrait).Alignment == Alignment.Bad));
                        break;
                    case "good":
                        results.AddRange(traits_dict.Values.Where(x => x is EventTrait && (x as EventTrait).Alignment == Alignment.Good));
                        break;
                    case "weather":
                        results.AddRange(traits_dict.Values.Where(x => x is EventTrait && (x as EventTrait).IsWeatherTag));
                        break;
                    default:
                        results.Add(traits_dict.SafeGet("event_tag_" + paramStr.ToLower()));
                        break;
                }
                break;

            case GameDefinitionType.BuildingDefinition:
                results.Add(building_dict.SafeGet(paramStr.ToLower()));
                break;

            case GameDefinitionType.CSSDefinition:
                // "all" selects every creature special state. Anything else names one state under
                // "css_".
                if (paramStr == "all")
                {
                    results.AddRange(creature_ss_dict.Values);
                }
                else
                {
                    results.Add(creature_ss_dict.SafeGet("css_" + paramStr.ToLower()));
                }

                break;

            case GameDefinitionType.BSSDefinition:
                if (paramStr == "all")
                {
                    results.AddRange(building_ss_dict.Values);
                }
                else
                {
                    results.Add(building_ss_dict.SafeGet("bss_" + paramStr.ToLower()));
                }

                break;

            // Terrain targets take no subset, and neither do types not listed here, so the result
            // is empty.
            case GameDefinitionType.TerrainDefinition:
                break;
        }

        return results.ToArray();
    }

    /// <summary>
    /// Returns the component of type T already on the prefab, and also passes it out as an
    /// EventEffect. When none is present, it logs a warning and returns null without adding
    /// anything.
    /// </summary>
    static T FindEffect<T>(out EventEffect foundEffect, GameObject eventLogicPrefab) where T : EventEffect
    {
        var searchedComponent = eventLogicPrefab.GetComponent<T>();
        if (searchedComponent == null)
        {
            Cat.Debug.LogWarning($"Could not find {typeof(T)} in {eventLogicPrefab.name}");
        }
        foundEffect = searchedComponent;
        return searchedComponent;
    }

    /// <summary>
    /// Like FindEffect, but adds a new T when none is present. The result is therefore never
    /// missing, and repeated calls for the same type share one component.
    /// </summary>
    static T FindOrAddEffect<T>(out EventEffect foundEffect, GameObject go) where T : EventEffect
    {
        var searchedComponent = go.GetComponent<T>();
        if (searchedComponent == null)
        {
            searchedComponent = go.AddComponent<T>();
        }
        foundEffect = searchedComponent;
        return searchedComponent;
    }
}
