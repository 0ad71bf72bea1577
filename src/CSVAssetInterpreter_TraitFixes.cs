/*
 * Turns one CSV row of trait keys into a configured TraitDefinition. RegenerateTrait reads a trait
 * name, an optional numeric bonus, a target, a productivity column and a grid, and builds a lookup
 * key from them. It takes the trait already held in traits_dict under that key and sets its fields
 * according to the name. FixAffinityTrait, CheckConditionChoice and CheckEffectChoice map affinity
 * names to condition and effect choices, and ParseSeasonSelector fills season lists. The static
 * flags generatingPipTraits and generatingLabels change which trait class a name maps to.
 * FixTraits calls FixTraitGraphics for each stored trait before saving.
 */
using System;
using System.Linq;
using UnityEngine;
using EnumUtils = Cat.EnumUtils;


// Generation of assets from csv files
public partial class CSVAssetInterpreter
{
    /// <summary>
    /// The columns after the name are [bonus], target, productivity and grid. The bonus column is
    /// optional and is detected by parsing. A trait whose bonus is not 0 or 1 also gets a
    /// unit-bonus copy, linked through mergedWithDef.
    /// </summary>
    private static TraitDefinition RegenerateTrait(params string[] keys)
    {
        StopWatchHelper.StartWatch("RegenerateTrait1");

        var traitName = keys[0].ToLower();
        var isActive = false;
        // The name keeps its "active" prefix. The flag only sets buildingFilters.onlyActive for
        // building targets.
        if (traitName.StartsWith("active")) isActive = true;
        // The rename happens before the key is built, so softrequiresone rows share keys and
        // settings with bonusone rows.
        if (traitName == "softrequiresone") traitName = "bonusone";

        int bonus = 0;
        int i = 1;
        // keys[1] counts as the bonus column when it is empty or an integer. Otherwise TryParse
        // leaves bonus at 0 and keys[1] is read as the target. Example:
        // ["bonusone","2","terrain","ice"] gives bonus 2, target "terrain", productivity "ice" and
        // the default grid "slf".
        if (keys.Length > 1) 
        {
            if (string.IsNullOrEmpty(keys[1]) || int.TryParse(keys[1], out bonus))
                i = 2;
        }
        string traitTarget = string.Empty;
        if (keys.Length > i) traitTarget = keys[i++].ToLower();
        var traitTargetProductivity = string.Empty;
        if (keys.Length > i) traitTargetProductivity = keys[i++].ToLower();
        var grid = "slf";
        if (keys.Length > i) grid = keys[i++];

        // Pip generation overrides any grid column with "pip", so in that mode every key ends in
        // "_pip".
        if (generatingPipTraits) grid = "pip";

        // Each non-empty part is appended with an underscore, so the example above becomes
        // "bonusone_2_terrain_ice_slf". A zero bonus adds no part, so a blank bonus and a "0"
        // bonus give the same key.
        var finalName = traitName;
        if (bonus != 0) finalName += $"_{bonus}";
        if (!string.IsNullOrEmpty(traitTarget)) finalName += $"_{traitTarget}";
        if (!string.IsNullOrEmpty(traitTargetProductivity)) finalName += $"_{traitTargetProductivity}";
        if (!string.IsNullOrEmpty(grid)) finalName += $"_{grid}";

        var traitKey = finalName.ToLower();
        TraitDefinition trait = null;
        if (traits_dict.TryGetValue(traitKey, out var tTrait))
            trait = tTrait;

        // In pip mode, a missing "_pip" key falls back to the trait stored without "_pip", unless
        // that trait is a BuildingTrait. Replace removes every "_pip" in the key, not only the
        // suffix.
        if (generatingPipTraits && trait == null && traits_dict.ContainsKey(traitKey.Replace($"_pip", "")))
        {
            var tt = traits_dict[traitKey.Replace($"_pip", "")];
            if (tt != null && !(tt is BuildingTrait)) trait = tt;
        }

        string path = traitGenerationPath;
        path += "Generated/";

        // Names with no case leave the looked-up trait unchanged, and it is still stored and
        // post-processed below.
        switch (traitName)
        {
            case"activebonuseach":
            case"activebonusone":
            case"activerequiresone":
            case"requiresone":
            case"requiresfree":
            case"malusone":
            case"bonusone":
            case"bonuseach":
            case"bonushug":
            case"full":
            case"requiresall":
            case"requireszero":
            case"extracting":
            case"depleting":
            {
                // Only "building" and "terrain" targets are configured; any other target leaves
                // the trait as found. For these names the productivity column holds the filter
                // text.
                switch (traitTarget)
                {
                    case "building":
                    {
                        var t = GetOrGenerateTrait<AffinityBuilding_BuildingTrait>(ref trait, path, finalName);
                        ParseBuildingFilters(t.buildingFilters, traitTargetProductivity);
                        t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                        t.bonus = bonus;
                        t.buildingFilters.onlyActive = isActive;
                        FixAffinityTrait(t, traitName);
                        break;
                    }
                    case "terrain":
                    {
                        var t = GetOrGenerateTrait<AffinityTerrain_BuildingTrait>(ref trait, path, finalName);
                        ParseTerrainFilters(t.terrainFilters, traitTargetProductivity);
                        // Only requiresfree limits the match to free cells. The assignment also
                        // clears the flag for every other name.
                        t.terrainFilters.onlyFreeCells = traitName == "requiresfree";
                        t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                        t.bonus = bonus;
                        t.conditionChoice = CheckConditionChoice(traitName);
                        t.effectChoice = CheckEffectChoice(traitName);
                        // requireszero is the only inverted terrain affinity, and inversion is
                        // what shows the cross.
                        t.inverted = traitName == "requireszero";
                        t.showCross = t.inverted;
                        t.ForceNotVisualizedOnTerrain = traitName == "bonushug";
                        t.customEffectName = "";
                        t.nRequiredForBonus = 1;
                        // bonushug forces a bonus of 1 and two matches, whatever the bonus column
                        // says, and it is hidden on the terrain. Every other name resets the
                        // custom effect name and requires one match.
                        if (traitName == "bonushug")
                        {
                            t.customEffectName = "bonushug";
                            t.bonus = 1;
                            t.nRequiredForBonus = 2;
                        }
                        break;
                    }
                }
                break;
            }
            case"softconnecting":
            case "connecting":
            {
                // Here the target column holds the building filters. The last character of the
                // productivity column picks the pavement, so "x3" looks up "pavement3". An empty
                // productivity column makes Last() throw.
                var t = GetOrGenerateTrait<ConnectedWithPavement_BuildingTrait>(ref trait, path, finalName);
                t.IsSoft = traitName == "softconnecting";
                t.desiredTerrainDef = terrain_dict.SafeGet($"pavement{traitTargetProductivity.Last()}");
                ParseBuildingFilters(t.connectTo, traitTarget);
                t.SoftValue = bonus;
                break;
            }
            case"bonusraw":
            case"space":
            {
                var t = GetOrGenerateTrait<AffinityBuilding_BuildingTrait>(ref trait, path, finalName);
                // The target is rewritten into a "prod-def_" filter, so target "x" filters with
                // "prod-def_x". Without a target, the building filters are left as they were.
                if (StringExtensions.Exists(traitTarget))
                {
                    traitTargetProductivity = $"prod-def_{traitTarget}";
                    ParseBuildingFilters(t.buildingFilters, traitTargetProductivity);
                }
                // The grid column is ignored here. A zero bonus becomes 1 on the trait, but the
                // local bonus stays 0, so no merged copy is made below.
                t.conditionGridType = SelectionGridTypeEnum.slf;
                t.bonus = bonus;
                if (bonus == 0) t.bonus = 1;
                FixAffinityTrait(t, traitName);
                break;
            }
            case "removeterrain":
            {
                var t = GetOrGenerateTrait<RemoveTerrain_BuildingTrait>(ref trait, path, finalName);
                ParseTerrainFilters(t.terrainFilters, traitTargetProductivity);
                break;
            }
            case "addterrain":
            {
                var t = GetOrGenerateTrait<AddTerrain_BuildingTrait>(ref trait, path, finalName);
                ParseTerrainFilters(t.terrainFilters, traitTargetProductivity);
                break;
            }
            case "enhancing":
                // Resource filters come from the productivity column; the bonus and grid are
                // copied as given.
                var et = GetOrGenerateTrait<EnhancingResource_BuildingTrait>(ref trait, path, finalName);
                ParseResourceFilters(et.resourceFilters, traitTargetProductivity);
                et.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                et.bonus = bonus;
                break;
            
            case "refills":
                // The target column is an underscore-separated season list. Only the productivity
                // value "offseasonbuild" allows building off season.
                var ref1 = GetOrGenerateTrait<Refills_BuildingTrait>(ref trait, path, finalName);
                ParseSeasonSelector(traitTarget, ref1.Selector);
                ref1.AllowBuildingOffSeasons = traitTargetProductivity == "offseasonbuild";
                break;
            case "producesx":
                // producesx only looks the trait up; no field is set from the row.
                var pt = GetOrGenerateTrait<ProducesX_BuildingTrait>(ref trait, path, finalName);
                break;
            case "seasonal":
            {
                var st = GetOrGenerateTrait<AffinitySeason_BuildingTrait>(ref trait, path, finalName);
                var tSelector = st.Selector;
                ParseSeasonSelector(traitTarget, tSelector);
                // Seasonal traits always use the slf grid and draw their effect on top, whatever
                // the grid column says.
                st.conditionGridType = SelectionGridTypeEnum.slf;
                st.effectOnTop = true;
                break;
            }
            case "customaction":
                var ct = GetOrGenerateTrait<CustomAction_BuildingTrait>(ref trait, path, finalName);
                // The target column is parsed as a WorkAction name.
                ct.Action = EnumUtils.Parse<WorkAction>(traitTarget);
                break;
            case "tag":
            {
                // With generatingLabels set, a tag row yields a label trait whose label key is the
                // final name without "tag_". For example, a blank bonus and target "x" give
                // "tag_x_slf" and look up "label_x_slf". Otherwise the row becomes a building tag
                // that shows its number only when the bonus is non-zero.
                if (generatingLabels)
                {
                    var t = GetOrGenerateTrait<LabelTraitDefinition>(ref trait, path, finalName);
                    t.LabelDef = labels_dict.SafeGet($"label_{finalName.Replace("tag_", "").ToLower()}");
                }
                else
                {
                    var t = GetOrGenerateTrait<Tagging_BuildingTrait>(ref trait, path, finalName);
                    t.conditionGridType = SelectionGridTypeEnum.slf;
                    t.tagName = traitTarget;
                    t.CustomNumber = bonus;
                    t.showValue = bonus != 0;
                }

                break;
            }
            case "bonusscale":
            case "malusscale":
            {
                // The productivity column names the scale, passed through ParseScaleName. The
                // multiplier is fixed at 4, malusscale negates the bonus, and the effect ends as
                // SingleBonus, the later of the two assignments.
                var t = GetOrGenerateTrait<AffinityScale_BuildingTrait>(ref trait, path, finalName);
                t.targetScale = scales_dict.SafeGet(ParseScaleName(traitTargetProductivity.ToLower()));
                t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                t.effectChoice = AffinityEffectChoice.MultiBonus;
                t.inverted = false;
                t.showCross = false;
                int scaleMultiplier = 4;
                t.scaleMultiplier = scaleMultiplier;
                t.bonus = bonus * (traitName == "bonusscale" ? 1 : -1);
                t.effectChoice = AffinityEffectChoice.SingleBonus;
                break;
            }
            case "bonusevent":
            case "malusevent":
            case "consumedevent":
            {
                // The productivity column names the event tag. Only bonusevent keeps a positive
                // bonus, so malusevent with 2 gives -2. malusevent and consumedevent are inverted,
                // and consumedevent uses FullOrZero.
                var t = GetOrGenerateTrait<AffinityEvent_BuildingTrait>(ref trait, path, finalName);
                t.eventTrait = ParseEventTraitFromTag(traitTargetProductivity);
                t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                
                t.effectChoice = AffinityEffectChoice.SingleBonus;
                if(traitName == "consumedevent")
                    t.effectChoice = AffinityEffectChoice.FullOrZero;
                t.inverted = traitName == "malusevent" || traitName == "consumedevent";
                t.showCross = false;
                t.bonus = bonus * (traitName == "bonusevent" ? 1 : -1);
                break;
            }
            case "attracts":
            case "repels":
            {
                // In pip mode the trait gets no event or grid, only a probability. A zero bonus
                // becomes 1 before the sign is applied, so a blank repels row gives -1. Since
                // bonus is then 1, no merged copy is made below.
                if (generatingPipTraits)
                {

                    var t = GetOrGenerateTrait<AttractsEvent_AnyTrait>(ref trait, path, finalName);
                    if (bonus == 0) bonus = 1;
                    t.probabilityBonus = bonus * (traitName == "attracts" ? 1 : -1);
                }
                else
                {

                    var t = GetOrGenerateTrait<AttractsEvents_BuildingTrait>(ref trait, path, finalName);
                    t.eventTrait = ParseEventTraitFromTag(traitTargetProductivity);
                    t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                    if (bonus == 0) bonus = 1;
                    t.probabilityBonus = bonus * (traitName == "attracts" ? 1 : -1);
                }

                break;
            }
            case "sssusceptible":
            case "ssresistance":
            {
                // In pip mode only the probability is set. For buildings, the target picks the
                // state "bss_<target>"; susceptible rows are inverted and raise the probability,
                // while resistance rows lower it. A zero bonus becomes 1 first.
                if (generatingPipTraits)
                {
                    var t = GetOrGenerateTrait<SSSusceptible_CreatureTrait>(ref trait, path, finalName);
                    if (bonus == 0) bonus = 1;
                    t.probabilityBonus = bonus * (traitName == "sssusceptible" ? 1 : -1);
                }
                else
                {
                
                var isSusceptible = traitName == "sssusceptible";
                var t = GetOrGenerateTrait<SpecialStateModifier_BuildingTrait>(ref trait, path, finalName);
                t.bssDef = building_ss_dict.SafeGet($"bss_{traitTarget.ToLower()}");
                t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                t.inverted = isSusceptible;
                t.showCross = t.inverted;
                if (bonus == 0) bonus = 1;
                t.probabilityBonus = bonus * (isSusceptible ? 1 : -1);
                }
                break;
            }
            case "ssimmunity":
            {
                // Immunity always lowers the probability: a blank or 1 bonus gives -1, and a bonus
                // of 3 gives -3.
                if (generatingPipTraits)
                {
                    var t = GetOrGenerateTrait<SSImmune_CreatureTrait>(ref trait, path, finalName);
                    if (bonus == 0) bonus = 1;
                    t.probabilityBonus = -bonus;
                }
                else
                {

                var t = GetOrGenerateTrait<SSImmunity_BuildingTrait>(ref trait, path, finalName);
                t.bssDef = building_ss_dict.SafeGet($"bss_{traitTarget.ToLower()}");
                t.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                if (bonus == 0) bonus = 1;
                t.probabilityBonus = -bonus;
                }
                break;
            }
            case "cures":
            {
                // The target picks the creature state "css_<target>", the bonus goes to NCurable,
                // and the productivity column names ResourceToCure.
                var t = GetOrGenerateTrait<CuresCreatures_BuildingTrait>(ref trait, path, finalName);
                t.specificCuredCSS = creature_ss_dict.SafeGet($"css_{traitTarget.ToLower()}");
                t.NCurable = bonus;
                t.ResourceToCure = resource_dict.SafeGet(traitTargetProductivity.ToLower() ?? "");
                t.conditionGridType = SelectionGridTypeEnum.slf;
                break;
            }
            case "welcomespip":
                var t1 = GetOrGenerateTrait<PipWelcoming_BuildingTrait>(ref trait, path, finalName);
                // Pip filters read the target and productivity columns, with an empty third
                // argument; the bonus becomes the value.
                ParsePipFilters(t1.pipFilters, traitTarget, traitTargetProductivity, string.Empty);
                t1.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                t1.value = bonus;
                break;
            case "welcomescreature":
                var t2 = GetOrGenerateTrait<CreatureWelcoming_BuildingTrait>(ref trait, path, finalName);
                ParseCreatureFilters(t2.creatureFilters, traitTarget, traitTargetProductivity);
                t2.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                t2.value = bonus;
                break;
            case "damageresistance":
                var tdr = GetOrGenerateTrait<DamageModifier_BuildingTrait>(ref trait, path, finalName);
                tdr.bonus = bonus;
                tdr.conditionGridType = EnumUtils.Parse<SelectionGridTypeEnum>(grid);
                break;
        }

        // The result is stored under the key even when it is null, so the next call with the same
        // key finds that null.
        traits_dict[traitKey] = trait;

        if (trait != null) SetDirty(trait);
        
        if(trait == null)
        { 
            Cat.Debug.LogError("No trait generated for name: " + finalName + ". Check!");
        }

        // Graphics are refreshed only outside play mode. A trait with ID 0 uses the dictionary's
        // last index instead, so 40 entries give 39.
        if (trait != null && !Application.isPlaying)
        {
            var id = trait.ID;
            if (id == 0) id = traits_dict.Count - 1;
            FixTraitGraphics(trait, id);
        }


        // Bonus can only be non-zero here when it was parsed from keys[1], so index 1 is the bonus
        // column. The row is regenerated with "1" there: ["bonusone","3","terrain","ice"] also
        // builds "bonusone_1_terrain_ice_slf" and links it as mergedWithDef. The recursion stops
        // at that depth because its bonus is 1. A negative bonus also links to the +1 version.
        if (bonus != 0 && bonus != 1 && trait != null)
        {
            var twvList = keys.ToList();
            twvList[1] = "1";
            trait.mergedWithDef = RegenerateTrait(twvList.ToArray());
        }

        return trait;
    }

    /// <summary>
    /// Shared setup for building affinities: producing is never required, condition and effect come
    /// from the name tables, and only requireszero is inverted with a cross. Names missing from
    /// either table throw ArgumentOutOfRangeException.
    /// </summary>
    private static void FixAffinityTrait(AffinityBuilding_BuildingTrait t, string traitType)
    {
        t.buildingFilters.onlyProducing = false;
        t.conditionChoice = CheckConditionChoice(traitType);
        t.effectChoice = CheckEffectChoice(traitType);
        t.inverted = traitType == "requireszero";
        t.showCross = t.inverted;
    }

    private static void ParseSeasonSelector(string traitTarget, SeasonSelector tSelector)
    {
        // The whole array is replaced, with one entry per underscore-separated part, so "a_b"
        // gives two seasons in that order.
        string[] seasons = traitTarget.Split('_');
        tSelector.targetSeasons = new Season[seasons.Length];
        for (int i = 0; i < seasons.Length; i++)
        {
            tSelector.targetSeasons[i] = EnumUtils.Parse<Season>(seasons[i]);
        }
    }

    private static AffinityEffectChoice CheckEffectChoice(string traitType)
    {
        // Each-style names map to MultiBonus and one-style names to SingleBonus. Requires-style
        // names map to FullOrZero, extracting to ParametricBonus and depleting to Depleting. Any
        // other name throws.
        return traitType switch
        {
            "activebonuseach" => AffinityEffectChoice.MultiBonus,
            "bonuseach" => AffinityEffectChoice.MultiBonus,

            "activebonusone" => AffinityEffectChoice.SingleBonus,
            "bonusone" => AffinityEffectChoice.SingleBonus,
            "full" => AffinityEffectChoice.SingleBonus,
            "bonushug" => AffinityEffectChoice.SingleBonus,
            "bonusraw" => AffinityEffectChoice.SingleBonus,
            "space" => AffinityEffectChoice.SingleBonus,

            "activerequiresone" => AffinityEffectChoice.FullOrZero,
            "requiresall" => AffinityEffectChoice.FullOrZero,
            
            "requiresone" => AffinityEffectChoice.FullOrZero,
            "requiresfree" => AffinityEffectChoice.FullOrZero,
            "requireszero" => AffinityEffectChoice.FullOrZero,

            "extracting" => AffinityEffectChoice.ParametricBonus,
            "depleting" => AffinityEffectChoice.Depleting,
            _ => throw new ArgumentOutOfRangeException(traitType)
        };
    }

    private static AffinityConditionChoice CheckConditionChoice(string traitType)
    {
        // requiresall and full use AllMustMatch, bonusraw and space use Raw, and every other
        // listed name uses AtLeastOne. Unknown names throw.
        return traitType switch
        {
            "activebonusone" => AffinityConditionChoice.AtLeastOne,
            "activebonuseach" => AffinityConditionChoice.AtLeastOne,
            "activerequiresone" => AffinityConditionChoice.AtLeastOne,
            "depleting" => AffinityConditionChoice.AtLeastOne,
            "bonuseach" => AffinityConditionChoice.AtLeastOne,
            "bonusone" => AffinityConditionChoice.AtLeastOne,
            "requiresone" => AffinityConditionChoice.AtLeastOne,
            "requiresfree" => AffinityConditionChoice.AtLeastOne,
            "requireszero" => AffinityConditionChoice.AtLeastOne,
            "bonushug" => AffinityConditionChoice.AtLeastOne,
            "extracting" => AffinityConditionChoice.AtLeastOne,
            
            "requiresall" => AffinityConditionChoice.AllMustMatch,
            "full" => AffinityConditionChoice.AllMustMatch,
            
            "bonusraw" => AffinityConditionChoice.Raw,
            "space" => AffinityConditionChoice.Raw,
            
            _ => throw new ArgumentOutOfRangeException(traitType)
        };
    }

    /// <summary>
    /// Creates nothing: it returns the trait found by the lookup, cast to T. A trait of another
    /// class makes the cast throw InvalidCastException, and a missing trait comes back as null.
    /// </summary>
    private static T GetOrGenerateTrait<T>(ref TraitDefinition trait, string path, string traitName) where T : TraitDefinition
    {
        return (T)trait;
    }
    
    /// <summary>
    /// Calls SetupDicts and ReadEventTags before reading traits_dict. Each stored trait then
    /// receives its position in the dictionary's enumeration as the index, not its ID. SaveAssets
    /// is called last.
    /// </summary>
    public static void FixTraits()
    {
        SetupDicts();
        ReadEventTags();
        var i = 0;
        foreach (var t in traits_dict.Values)
        {
            FixTraitGraphics(t, i++);
        }

        SaveAssets();
    }
}
