/*
 * Copies values from design CSV grids (string[,] with a header row) onto existing definition
 * assets: event tag traits, resource types, jobs, VIPs, races and terrains, all found in static
 * dictionaries filled by SetupDicts. Each public Read method calls SetupDicts, reads its grid,
 * updates each row's matching asset, marks it with SetDirty, and calls SaveAssets once at the end.
 * Unlock relations live in MechanicDefinition.UnlockedElements arrays, edited through
 * RemoveFromAnyMechanic and the AddToMechanic overloads. Expansions come from CSV text, with
 * NOBLES turned into BASE when GConfig.I.enableNobles is set, and FORCE_SINGLE_TOOLS picks which
 * tool resources stay active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Cat;


public partial class CSVAssetInterpreter
{
    // Re assign event tags
    public static void ReadEventTags()
    {
        // SetupDicts has to run first, because every lookup below reads the shared dictionaries it
        // fills.
        SetupDicts();
        // Every event trait is reset to NONE before the CSV is read, so a tag with no row in the
        // sheet stays disabled; rows below set the expansion again.
        foreach (var t in traits_dict.Values)
        {
            if (t is EventTrait et)
            {
                et.expansion = GameExpansion.NONE;
                SetDirty(et);
            }
        }
        string[,] eventCsv = Cat.CSVReader.ReadFile("DesignData/Events - EventTags");
        // Row 0 holds the column headers, so data starts at row 1.
        for (int i = 1; i < eventCsv.GetLength(0); i++)
        {
            string eventTag = Get(eventCsv, i, EVENTTAG_LABEL.KEY);
            if (!eventTag.IsNullOrEmpty())
            {
                // The raw text is kept for the enum parse, and a prefixed, lowercased copy is used
                // as the dictionary key: for example "Rain" becomes "event_tag_rain", while
                // Enum.Parse gets "Rain" with case ignored.
                string eventTagEnumName = eventTag;
                eventTag = "event_tag_" + eventTag;
                // deal with capitalized names when they arise
                eventTag = eventTag.ToLower();
                traits_dict.ContainsKey(eventTag);
                
                Cat.Debug.LogWarning($"Reading design data for Event Tag {eventTag}");
                // Each listed tag must already exist as an EventTrait asset; the dictionary
                // indexer throws KeyNotFoundException for a missing key.
                EventTrait eventTrait = traits_dict[eventTag] as EventTrait;
                eventTrait.eventTag = (EventTag)Enum.Parse(typeof(EventTag), eventTagEnumName, true);
                
                
                // Only events whose MatchesExpansions is true are counted, so events of inactive
                // expansions do not keep a tag in the base game.
                int nEventsWithThisTag = event_dict.Values.Count(x => x.MatchesExpansions && x.HasTrait(eventTrait));
                int weatherEvents = event_dict.Values.Count(x => x.MatchesExpansions && x.IsWeather() && x.HasTrait(eventTrait));
                
                
                // A tag used by at least one active event becomes BASE, and any other tag becomes
                // MYTHS; a count of 0 gives MYTHS.
                eventTrait.expansion = nEventsWithThisTag > 0 ?  GameExpansion.BASE : GameExpansion.MYTHS;
                if(nEventsWithThisTag > 0)
                    UnityEngine.Debug.Log($"N Events with tag {eventTrait.name}: {nEventsWithThisTag}");
                    
                eventTrait.IsWeatherTag = ParseBool(Get(eventCsv, i, EVENTTAG_LABEL.WETAHER), true);
                string alignment = Get(eventCsv, i, EVENTTAG_LABEL.ALIGNMENT);
                // The value "Tag" in the alignment column is read as Neutral before it is parsed
                // into the Alignment enum.
                if (alignment == "Tag")
                    alignment = "Neutral";
                eventTrait.Alignment = EnumUtils.Parse<Alignment>(alignment);
                SetDirty(eventTrait);
            }
        }
        SaveAssets();
    }

    public static void ReadResources()
    {
        SetupDicts();
        // No version is passed, so ReadBalanceData returns only the DesignData copy of the sheet.
        string[,] balance = ReadBalanceData("Buildings - Resources");
        for (int i = 1; i < balance.GetLength(0); i++)
        {
            // Column 0 holds the key. Rows with a null key are skipped, and keys are lowercased to
            // match the dictionary keys.
            string key = balance[i, 0];
            if (key == null)
                continue;

            key = key.ToLower();
            // One key can name both a resource tag trait and a resource type; the tag trait takes
            // column 1 as its generic value and links to the resource of the same key if one
            // exists.
            if (resource_trait_dict.ContainsKey(key))
            {
                Cat.Debug.Log($"Reading design data for Resource Tag Trait {key}");
                var tagTrait = resource_trait_dict.SafeGet(key) as ResourceTagTrait;
                tagTrait.genericResourceValue = ParseFloat(balance[i, 1]);
                if (resource_dict.ContainsKey(key))
                {
                    ResourceType res = resource_dict[key];

                    tagTrait.RelatedTagResource = res;
                }
                SetDirty(tagTrait);
            }

            // Rows with no ResourceType stop here, after any tag trait update above.
            if (!resource_dict.ContainsKey(key))
            {
                Cat.Debug.LogWarning($"No data found for resource type {key}");
                continue;
            }

            Cat.Debug.LogWarning($"Reading design data for ResourceType {key}");
            ResourceType resDef = resource_dict[key];
            // Columns used for a resource: 1 action value, 3 main trait, 4 order in class, 5
            // expansion, 7 second trait, 8 comma list of traits, 11 ID, 13 unlocking mechanic.
            resDef.ID = ParseInt(balance[i, 11]);
            resDef.expansion = StringToGameExpansion(balance[i, 5]);
            if (resDef.expansion == GameExpansion.NOBLES && GConfig.I.enableNobles)
            {
                resDef.expansion = GameExpansion.BASE;
            }

            string unlockMechanic = balance[i, 13];
            // A resource counts as unlocked from the start unless column 13 names a mechanic that
            // is found below.
            resDef.unlockedFromStart = true;
            if (!unlockMechanic.IsNullOrEmpty())
            {
                // Mechanic keys are "mechanic_" plus the lowercased name, so "Farming" is looked
                // up as "mechanic_farming".
                if (mechanic_dict.TryGetValue($"mechanic_{unlockMechanic.ToLower()}", out MechanicDefinition mDef))
                {
                    // The array is copied into a list, extended and written back; Contains checks
                    // keep the resource and, for creatures, the related creature, wild and child
                    // definitions from being added twice.
                    List<GameElementDefinition> elems = mDef.UnlockedElements.ToList();
                    if (!elems.Contains(resDef))
                        elems.Add(resDef);
                    if (resDef.IsCreature)
                    {
                        if (resDef.RelatedCreatureDefinition != null &&
                            !elems.Contains(resDef.RelatedCreatureDefinition))
                            elems.Add(resDef.RelatedCreatureDefinition);

                        if (resDef.RelatedCreatureDefinition != null)
                        {
                            if (resDef.RelatedCreatureDefinition.wildDefinition != null &&
                                !elems.Contains(resDef.RelatedCreatureDefinition.wildDefinition))
                                elems.Add(resDef.RelatedCreatureDefinition.wildDefinition);

                            if (resDef.RelatedCreatureDefinition.childDefinition != null &&
                                !elems.Contains(resDef.RelatedCreatureDefinition.childDefinition))
                                elems.Add(resDef.RelatedCreatureDefinition.childDefinition);
                        }
                    }

                    mDef.UnlockedElements = elems.ToArray();
                    // A mechanic from an inactive expansion disables the resource, overriding the
                    // expansion taken from column 5.
                    if (!mDef.MatchesExpansions)
                    {
                        resDef.expansion = GameExpansion.NONE;
                    }

                    resDef.unlockedFromStart = false;
                    SetDirty(mDef);
                }
                else
                    UnityEngine.Debug.LogError($"Could not find mechanic named {unlockMechanic}");
            }

            LoadResourceSprite(resDef);
            resDef.ActionValue = ParseFloat(balance[i, 1]);
            List<ResourceTrait> traits = new List<ResourceTrait>();
            // Traits are gathered in order: column 3, then column 7, then each name in column 8.
            string trait = balance[i, 3];
            if (!trait.IsNullOrEmpty())
            {
                ResourceTrait traitSpriteDefinition = resource_trait_dict.SafeGet(trait.ToLower());
                traits.Add(traitSpriteDefinition);
            }

            // Only one family of tool resources stays active: with FORCE_SINGLE_TOOLS the
            // ToolsBasic/ToolsAdvanced resources and those with those traits get NONE, otherwise
            // the "Res" versions get NONE. All these name checks are case-sensitive.
            if (FORCE_SINGLE_TOOLS)
            {
                if (trait == "toolsBasic" || trait == "toolsAdvanced")
                    resDef.expansion = GameExpansion.NONE;

                if (resDef.name == "ToolsAdvanced" || resDef.name == "ToolsBasic")
                    resDef.expansion = GameExpansion.NONE;
            }
            else
            {
                if (resDef.name == "ToolsAdvancedRes" || resDef.name == "ToolsBasicRes")
                    resDef.expansion = GameExpansion.NONE;
                    
            }

            trait = balance[i, 7];
            if (!trait.IsNullOrEmpty())
            {
                ResourceTrait traitSpriteDefinition = resource_trait_dict.SafeGet(trait.ToLower());
                traits.Add(traitSpriteDefinition);
            }

            trait = balance[i, 8];
            if (!trait.IsNullOrEmpty())
            {
                // Names in column 8 are lowercased but not trimmed, so "a, b" looks up "a" and "
                // b".
                var traitNames = trait.Split(',');
                foreach (var traitName in traitNames)
                {
                    ResourceTrait traitSpriteDefinition = resource_trait_dict.SafeGet(traitName.ToLower());
                    traits.Add(traitSpriteDefinition);
                }
            }

            // The trait array is rebuilt from the sheet each run, replacing whatever traits the
            // asset held.
            resDef.traits = traits.ToArray();
            resDef.orderInClass = ParseInt(balance[i, 4]);

            // IsTrait and IsClass compare trait names case-insensitively, unlike the Tier checks
            // below.
            resDef.IsTrait = resDef.traits.Any(x => String.Equals(x.name, "trait", StringComparison.OrdinalIgnoreCase));
            resDef.IsClass = resDef.traits.Any(x => String.Equals(x.name, "class", StringComparison.OrdinalIgnoreCase));

            // Determine Tier
            resDef.Tier = 0;
            // The checks run from lowest to highest and each overwrites Tier, so a resource with
            // both FoodBasic and FoodLuxury gets Tier 3.
            if (resDef.traits.Any(x => x.name == "FoodBasic"))
            {
                resDef.Tier = 1;
            }

            if (resDef.traits.Any(x => x.name == "FoodMiddle"))
            {
                resDef.Tier = 2;
            }

            if (resDef.traits.Any(x => x.name == "FoodLuxury"))
            {
                resDef.Tier = 3;
            }

            SetDirty(resDef);
        }

        SaveAssets();
    }

    static void LoadResourceSprite(ResourceType resDef)
    {
        // Elder trait and scale resources keep their sprites untouched.
        if (resDef.IsElderTrait)
            return;
        if (resDef.IsScale)
            return;

        // The sprite name is the part before the first underscore, minus a trailing "Res":
        // "ToolsBasicRes_x" gives "ToolsBasicRes", then "ToolsBasic".
        string assetName = resDef.name.Split('_')[0];

        if (assetName.EndsWith("Res"))
            assetName = assetName.Substring(0, assetName.Length - "Res".Length);

        Sprite spr = LoadSprite(assetName);
        // The current sprite is kept when no sprite is found.
        if (spr != null)
        {
            resDef.sprite = spr;
        }
    }

    public static void ReadJobs()
    {
        SetupDicts();
        string[,] statsCsv = Cat.CSVReader.ReadFile("DesignData/Jobs - Jobs");
        for (int i = 1; i < statsCsv.GetLength(0) - 1; i++)
        {
            // Job keys are "job_" plus the lowercased column 0 value, for example "farmer" becomes
            // "job_farmer".
            string key = statsCsv[i, 0].ToLower();
            string jobName = "Job_" + key;
            jobName = jobName.ToLower();

            JobDefinition jobDef = null;
            bool isNew = false;
            if (job_dict.ContainsKey(jobName))
            {
                jobDef = job_dict[jobName];
            }

            Cat.Debug.LogWarning($"Reading design data for JobDefinition {jobName}");
            // EXPANSIONS
            BuildingDefinition building = null;
            // A column 3 value of "BUILDING" makes the job take the expansion of the building with
            // the same key, or NONE if there is none; any other value is parsed as an expansion
            // name.
            if (statsCsv[i, 3] == "BUILDING")
            {
                if (building_dict.ContainsKey(key))
                {
                    building = building_dict[key];
                }

                // This uses Unity's object-to-bool conversion, which is false for null.
                if (building)
                {
                    jobDef.expansion = building.expansion;
                }
                else
                {
                    Cat.Debug.LogWarning($"No building found named {key}");
                    jobDef.expansion = GameExpansion.NONE;
                }
            }
            else
            {
                jobDef.expansion = StringToGameExpansion(statsCsv[i, 3]);
                if (GConfig.I.enableNobles && jobDef.expansion == GameExpansion.NOBLES)
                {
                    jobDef.expansion = GameExpansion.BASE;
                }
            }


            jobDef.workAnim = EnumUtils.Parse<AnimChoice>(statsCsv[i, 6]);

            string isSelectable = statsCsv[i, 7];
            // Only the exact value "x" in column 7 marks a job as not selectable for work.
            jobDef.canWork = isSelectable != "x";
            jobDef.ClassDefinition = GetClass(statsCsv[i, 8]);


            // TRAINING TIME
            string costStr = statsCsv[i, 9];
            // Column 9 holds "turns,amount-resource,...": "3,2-wood,1-stone" gives 3 turns and the
            // costs 2 wood and 1 stone.
            if (!costStr.IsNullOrEmpty())
            {
                string[] split = costStr.Split(',');
                jobDef.trainingCost = new ActionCost();
                jobDef.trainingCost.Turns = ParseInt(split[0]);
                jobDef.trainingCost.Resources = new List<Resource>();

                for (int j = 1; j < split.Length; j++)
                {
                    var split2 = split[j].Split('-');
                    ResourceType rDef = resource_dict.SafeGet(split2[1].ToLower());
                    // resForUI ends up as the last listed resource, taken before FilterTools
                    // remaps it.
                    jobDef.resForUI = rDef;
                    rDef = CSVAssetInterpreter.FilterTools(rDef);
                    Resource it = new Resource(rDef, ParseInt(split2[0]));
                    jobDef.trainingCost.Resources.Add(it);
                }
            }
            else
            {
                // An empty cell still gets a fresh ActionCost, so trainingCost is not null after
                // this step.
                jobDef.trainingCost = new ActionCost();
            }

            // SPRITES
            string hatName = key;
            // Columns 4 and 5 can name other hat and tool sprites; when empty, the job key is
            // used, giving names such as "farmer_hat V2" and "farmer_tool".
            if (statsCsv[i, 4] != "")
            {
                hatName = statsCsv[i, 4];
            }

            string toolName = key;
            if (statsCsv[i, 5] != "")
            {
                toolName = statsCsv[i, 5];
            }

            string fileNameSuffix = " V2";

            jobDef.hatSprite = LoadSprite(hatName + "_hat" + fileNameSuffix);
            jobDef.toolSprite = LoadSprite(toolName + "_tool");

            // JOBS
            jobDef.jobDefType =
                (JobDefinition.JobDefinitionType)Enum.Parse(typeof(JobDefinition.JobDefinitionType), statsCsv[i, 2],
                    true);
            // Column 2 is parsed case-insensitively into JobDefinitionType; an unknown name makes
            // Enum.Parse throw, and an enum value with no case here throws
            // ArgumentOutOfRangeException.
            switch (jobDef.jobDefType)
            {
                case JobDefinition.JobDefinitionType.Building:
                    jobDef.shownInAgepedia = false;
                    break;
                case JobDefinition.JobDefinitionType.VIP:
                    jobDef.shownInAgepedia = false;
                    break;


                case JobDefinition.JobDefinitionType.Profession:
                    jobDef.shownInAgepedia = true;
                    // This query is lazy and is run again by each Any and Count call below.
                    var buildings = building_dict.Values.Where(x => x.jobDefinition == jobDef);
                    // A profession whose building is unlocked from the start is taken out of every
                    // mechanic; otherwise it goes to the mechanic with the lowest AutoSort among
                    // those that unlock one of its buildings.
                    if (buildings.Any(x => x.unlockedFromStart))
                    {
                        RemoveFromAnyMechanic(jobDef);
                    }
                    else if (buildings.Count() > 0)
                    {
                        MechanicDefinition mToUse = null;
                        int minAutoSort = Int32.MaxValue;
                        foreach (var mechanicDef in mechanic_dict.Values)
                        {
                            // The strict less-than keeps the first mechanic found when two share
                            // the same AutoSort.
                            if (buildings.Any(x => mechanicDef.UnlockedElements.Contains(x)))
                            {
                                // This first mech should be used
                                if (mechanicDef.AutoSort < minAutoSort)
                                {
                                    minAutoSort = mechanicDef.AutoSort;
                                    mToUse = mechanicDef;
                                }
                            }
                        }

                        if (mToUse == null)
                        {
                            UnityEngine.Debug.LogWarning("Job not used in any mechanic, it seems? Maybe expansions?");
                        }
                        else
                        {
                            AddToMechanic(mToUse, jobDef);
                        }
                    }

                    break;
                case JobDefinition.JobDefinitionType.Gameplay:
                    jobDef.shownInAgepedia = false;
                    break;
                case JobDefinition.JobDefinitionType.Generic:

                    // Among generic jobs, only "job_handyman" is shown in the Agepedia.
                    jobDef.shownInAgepedia = jobDef.name == "job_handyman";
                    break;
                case JobDefinition.JobDefinitionType.Morph:
                    jobDef.shownInAgepedia = false;
                    break;
                case JobDefinition.JobDefinitionType.Custom:
                    jobDef.shownInAgepedia = false;
                    break;
                case JobDefinition.JobDefinitionType.Events:
                    jobDef.shownInAgepedia = false;
                    break;
                case JobDefinition.JobDefinitionType.ClassIdle:
                    jobDef.shownInAgepedia = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!isNew)
            {
                SetDirty(jobDef);
            }
        }

        SaveAssets();
    }

    public static ResourceType FilterTools(ResourceType res)
    {
        // Without FORCE_SINGLE_TOOLS every resource is returned unchanged.
        if (!FORCE_SINGLE_TOOLS)
            return res;

        // The ToolsBasic and ToolsAdvanced resources map straight to the shared "toolsbasicres"
        // and "toolsadvancedres" entries.
        if (res.name == "ToolsBasic")
            return resource_dict.SafeGet("toolsbasicres");
        if (res.name == "ToolsAdvanced")
            return resource_dict.SafeGet("toolsadvancedres");

        if (!res.IsTool)
            return res;



        // Other tools are mapped by the name of their class trait; the second check runs on the
        // result of the first.
        if (res.GetClassTrait().name == "ToolsBasic")
            res = resource_dict.SafeGet("toolsbasicres");

        if (res.GetClassTrait().name == "ToolsAdvanced")
            res = resource_dict.SafeGet("toolsadvancedres");

        return res;
    }

    private static Sprite LoadSprite(string spriteName)
    {
        return null;
    }

    #region VIPS

    /// <summary>
    /// Each value is the column index in the VIP sheet, from NAME = 0 to TRAITS = 11.
    /// </summary>
    enum VIP_LABEL
    {
        NAME = 0,
        VISUALS,
        EXPANSION,
        SCALE,
        SCALE_TYPE,
        SCALE_VALUE,
        ALIGNMENT,
        MECHANIC,
        HOUSING,
        CAN_WORK,
        BUILDING,
        TRAITS
    }

    /// <summary>
    /// These overloads turn a label into its column index, so rows are read by name rather than by
    /// bare numbers.
    /// </summary>
    private static string Get(string[,] csvGrid, int i, VIP_LABEL l)
    {
        return Get(csvGrid, i, (int)l);
    }

    private static string Get(string[,] csvGrid, int i, int l)
    {
        return csvGrid[i, l];
    }

    public static void ReadVIPs()
    {
        SetupDicts();
        string[,] statsCsv = Cat.CSVReader.ReadFile("DesignData/VIPs - VIPs");
        for (int i = 1; i < statsCsv.GetLength(0); i++)
        {
            string key = Get(statsCsv, i, VIP_LABEL.NAME);
            // Blank rows are skipped and unknown keys are only logged, so one bad row does not
            // stop the import.
            if (key.IsNullOrEmpty())
            {
                continue;
            }

            VipDefinition vipDef = GetVip(key);
            if (vipDef == null)
            {
                Cat.Debug.LogWarning($"No VipDefinition with key {key}");
                continue;
            }

            Cat.Debug.LogWarning($"Reading design data for VipDefinition {vipDef.name}");

            
            // Visuals
            string v = Get(statsCsv, i, VIP_LABEL.VISUALS);
            // Only "Job" and "Morph" set a visual; any other value leaves visualJob and
            // visualMorph as they were.
            switch (v)
            {
                case "Job":
                    vipDef.visualJob = GetJob(key);
                    break;
                case "Morph":
                    vipDef.visualMorph = morph_dict.SafeGet($"morph_{key.ToLower()}");
                    break;
            }

            vipDef.expansion = StringToGameExpansion(Get(statsCsv, i, VIP_LABEL.EXPANSION));
            if (GConfig.I.enableNobles && vipDef.expansion == GameExpansion.NOBLES)
            {
                vipDef.expansion = GameExpansion.BASE;
            }


            // An empty scale type makes ExtractGem return null, so the VIP produces no gem.
            string gemScale = Get(statsCsv, i, VIP_LABEL.SCALE_TYPE).ToLower();
            int gemValue = ParseInt(Get(statsCsv, i, VIP_LABEL.SCALE_VALUE));
            vipDef.producedScaleGem = ExtractGem(gemScale, gemValue);
            vipDef.Alignment = EnumUtils.Parse<Alignment>(Get(statsCsv, i, VIP_LABEL.ALIGNMENT));
            // Column 7 names the unlocking mechanic; VIPs unlocked from the start are removed from
            // every mechanic instead.
            AddToMechanic(Get(statsCsv, i, VIP_LABEL.MECHANIC), vipDef);


            List<TraitDefinition> traits = new List<TraitDefinition>();


            // Only an exact uppercase "NO" adds the cr_nohousing or cr_nowork trait.
            if (Get(statsCsv, i, VIP_LABEL.HOUSING) == "NO")
                traits.Add(traits_dict.SafeGet("cr_nohousing"));
            if (Get(statsCsv, i, VIP_LABEL.CAN_WORK) == "NO")
                traits.Add(traits_dict.SafeGet("cr_nowork"));

            string building = Get(statsCsv, i, VIP_LABEL.BUILDING);
            if (!building.IsNullOrEmpty())
            {
                TraitDefinition traitDefinition = traits_dict.SafeGet(building.ToLower().Trim());
                if (traitDefinition != null)
                    traits.Add(traitDefinition);
            }

            // Trait names are trimmed and lowercased; empty entries and names not found are
            // skipped, and the trait array is replaced on every run.
            var traitsSplit = Get(statsCsv, i, VIP_LABEL.TRAITS).Split(',');


            foreach (var trait in traitsSplit)
            {
                if (trait.IsNullOrEmpty() || trait.Trim().IsNullOrEmpty())
                    continue;

                var tDef = traits_dict.SafeGet(trait.ToLower().Trim());
                if (tDef != null)
                    traits.Add(tDef);
            }

            vipDef.traits = traits.ToArray();
            SetDirty(vipDef);
        }

        SaveAssets();
    }

    private static void RemoveFromAnyMechanic(GameElementDefinition def)
    {
        // Every mechanic is checked; List.Remove drops one occurrence of the element from each
        // mechanic that lists it.
        foreach (var mDef in mechanic_dict.Values)
        {
            if (mDef.UnlockedElements.Contains(def))
            {
                List<GameElementDefinition> elems = mDef.UnlockedElements.ToList();
                elems.Remove(def);
                mDef.UnlockedElements = elems.ToArray();
                SetDirty(mDef);
            }
        }
    }

    private static void AddToMechanic(string mechanicStr, GameElementDefinition def)
    {
        // Elements unlocked from the start never belong to a mechanic, so they are only removed.
        if (def.unlockedFromStart)
        {
            RemoveFromAnyMechanic(def);
            return;
        }

        if (mechanic_dict.TryGetValue($"mechanic_{mechanicStr.ToLower()}", out MechanicDefinition mDef))
        {
            // If the named mechanic already lists the element, nothing changes, including any
            // listing in other mechanics.
            if (!mDef.UnlockedElements.Contains(def))
            {
                RemoveFromAnyMechanic(def);
                AddToMechanic(mDef, def);
            }
        }
        else
            UnityEngine.Debug.LogError($"Could not find mechanic named {mechanicStr}");
    }

    private static void AddToMechanic(MechanicDefinition mechanic, GameElementDefinition def)
    {
        // Removing first means that, after this call, the element is listed only in this mechanic.
        RemoveFromAnyMechanic(def);
        if (def.unlockedFromStart)
        {
            return;
        }

        List<GameElementDefinition> elems = mechanic.UnlockedElements.ToList();
        if (!elems.Contains(def))
            elems.Add(def);
        mechanic.UnlockedElements = elems.ToArray();
        SetDirty(mechanic);
        // The element is disabled whenever its unlocking mechanic belongs to an inactive
        // expansion, and the link back to that mechanic is stored.
        def.ContentDisabled = !mechanic.MatchesExpansions;
        def.UnlockingMechanic = mechanic;

    }

    private static Resource ExtractGem(string gemScale, int gemValue)
    {
        if (gemScale == "")
            return null;
        // The signed value goes to FilterScales to choose the resource, while the amount is its
        // absolute value: a value of -3 gives an amount of 3.
        return new Resource(resource_dict.SafeGet(FilterScales(gemScale, gemValue)), Mathf.Abs(gemValue));
    }

    #endregion

    #region RACES

    /// <summary>
    /// Each value is the column index in the race sheet, from NAME = 0 to AI_BUILD_COST_MULT = 11.
    /// </summary>
    enum RACE_LABEL
    {
        NAME = 0,
        UID,
        EXPANSION,
        NO_FOOD,
        NO_HOUSING,
        NO_REPRODUCTION,
        NO_RACEMIX,
        NO_ELDER,
        DEFAULT_OLDAGE,
        NO_DEATH,
        EXCLUSIVE_TO_UID,
        AI_BUILD_COST_MULT,
    }

    private static string Get(string[,] csvGrid, int i, RACE_LABEL l)
    {
        return Get(csvGrid, i, (int)l);
    }

    public static void ReadRaces()
    {
        SetupDicts();

        string[,] statsCsv = Cat.CSVReader.ReadFile("DesignData/Races - Races");
        // Data starts at row 2, so the race sheet has two header rows.
        for (int i = 2; i < statsCsv.GetLength(0); i++)
        {
            string key = Get(statsCsv, i, RACE_LABEL.NAME);
            if (key.IsNullOrEmpty())
            {
                continue;
            }

            RaceDefinition raceDef = GetRace(key);
            if (raceDef == null)
            {
                Cat.Debug.LogWarning($"No RaceDefinition with key {key}");
                continue;
            }

            Cat.Debug.LogWarning($"Reading design data for RaceDefinition {raceDef.name}");

            // Only the ID, expansion and flag columns are copied here.
            raceDef.ID = ParseInt(Get(statsCsv, i, RACE_LABEL.UID));
            raceDef.expansion = StringToGameExpansion(Get(statsCsv, i, RACE_LABEL.EXPANSION));
            raceDef.NoFood = ParseBool(Get(statsCsv, i, RACE_LABEL.NO_FOOD), true);
            raceDef.NoHousing = ParseBool(Get(statsCsv, i, RACE_LABEL.NO_HOUSING), true);
            raceDef.NoReproduction = ParseBool(Get(statsCsv, i, RACE_LABEL.NO_REPRODUCTION), true);
            raceDef.NoMixRace = ParseBool(Get(statsCsv, i, RACE_LABEL.NO_RACEMIX), true);
            raceDef.NoDeath = ParseBool(Get(statsCsv, i, RACE_LABEL.NO_DEATH), true);
            SetDirty(raceDef);
        }

        SaveAssets();
    }

    #endregion

    #region TERRAINS

    public static void ReadTerrains()
    {
        SetupDicts();
        // No sheet is read; each terrain is marked dirty so that SaveAssets writes it again.
        foreach (var terrainDef in terrain_dict.Values)
        {
            SetDirty(terrainDef);
        }

        SaveAssets();
    }

    #endregion

    public static string[,] ReadBalanceData(string path, string version = "")
    {
        string[,] result = Cat.CSVReader.ReadFile($"DesignData/{path}");
        // With a version, BalanceData/{version}/{path} replaces the DesignData copy when it can be
        // read; otherwise the DesignData grid is returned.
        if (version != "")
        {
            string[,] versionFile = Cat.CSVReader.ReadFile($"BalanceData/{version}/{path}");
            if (versionFile != null)
                result = versionFile;
        }

        return result;
    }

    public static string ReadBalanceData_LoadFileOnly(string path, string version = "")
    {
        // Same lookup as ReadBalanceData, but it returns the raw file text instead of a parsed
        // grid.
        string result = Cat.CSVReader.ReadFile_LoadOnly($"DesignData/{path}");
        if (version != "")
        {
            string versionFile = Cat.CSVReader.ReadFile_LoadOnly($"BalanceData/{version}/{path}");
            if (versionFile != null)
                result = versionFile;
        }

        return result;
    }
}
