/*
 * Reads the building rows of a balance spreadsheet grid into existing building definition assets,
 * then audits the whole building set for tier problems. ReadBuildings loads the grid, or takes a
 * supplied one. For each row marked for use, it looks up the definition by its lower-cased name in
 * building_dict and overwrites its stats, costs, traits, job links, production exchanges and
 * research settings. Outside balance-only mode it also rewrites sprite-derived offsets and audio.
 * The class-wide dictionaries are shared state that must be filled before any row is read. After
 * the rows, a second pass links alternative buildings to their targets and the assets are saved.
 * In full mode the code then compares production, unlock and class tiers, logs warnings or errors,
 * and raises build stage counts where an upgrade is not longer to build than the building it
 * upgrades from.
 */
using Cat;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Cat.Debug;

/// <summary>
/// The CSV Asset interpreter consists of a collections of methods to read, convert, and transform data bewteen CSV and C# representations. 
/// This collection also allows us to interpret / re-generate data for a number of game assets.
/// This can be used to apply bulk changes throughout the project.
/// </summary>
public partial class CSVAssetInterpreter
{

    #region Buildings
    /// <summary>
    /// balanceOnly skips sprite, texture and audio loading, the per-row SetDirty, SaveAssets and
    /// the whole tier audit, so only numeric and linked data are rewritten. fromAsync true skips
    /// SetupDicts and the definition load, so the caller must already have filled building_dict and
    /// the other dictionaries read below. customCsvGrid, when not null, replaces the grid that
    /// ReadBalanceData would load for the given version.
    /// </summary>
    public static void ReadBuildings(bool balanceOnly = false, string version = "", bool fromAsync = false, string[,] customCsvGrid = null)
    {
        eventSelectBonus = "";
        if (SKIP_EXPANSIONS) Debug.LogError("SKIPPING EXPANSIONS!");
		if (!fromAsync)
        {

            // Everything below reads building_dict, resource_dict, job_dict and the trait, terrain
            // and creature dictionaries, so these two calls must run first. FindObjectOfType is
            // dereferenced directly, so without a BuildingsHandler in the loaded scene this line
            // throws a NullReferenceException.
            SetupDicts();
            UnityEngine.Object.FindObjectOfType<BuildingsHandler>().LoadDefinitions();
        }

        Debug.LogWarning("READING BUILDINGS " + version);
        string[,] buildingsCsvGrid = null;
        // A supplied grid wins; otherwise the sheet named "Buildings - Buildings" is read for the
        // requested version string.
        if (customCsvGrid != null)
            buildingsCsvGrid = customCsvGrid;
        else
            buildingsCsvGrid = ReadBalanceData("Buildings - Buildings", version);

        // Setup and obtain values
        StopWatchHelper.StartWatch("ReadBuildingTOT");
        // Rows 0 and 1 are never read as buildings. Each later row is one building, addressed by
        // fixed column indices throughout the loop, so moving or inserting a sheet column means
        // updating every index below.
        for (int row = 2; row < buildingsCsvGrid.GetLength(0); row++)
        {
            StopWatchHelper.StartWatch("ReadBuildingSINGLE");
            // A null name cell becomes "EMPTY". Every name is lower-cased so it matches the
            // building_dict keys and the "job_" name built later.
            var name = buildingsCsvGrid[row, 3] == null ? "EMPTY" : buildingsCsvGrid[row, 3].ToLower();

            // Only rows whose column 103 is exactly "d" or "x" are read. Any other value skips the
            // row, with a log only when the name is not empty, so blank-name rows stay silent
            // while a null-name row logs as "EMPTY".
            if (buildingsCsvGrid[row, 103] != "d" && buildingsCsvGrid[row, 103] != "x")
            {
                if (name != "")
                {
                    Debug.LogWarning(name +" Skipping as not used.");
                }

                continue;
            }

            // No definition is created here: a row whose name has no entry in building_dict is
            // reported and skipped, so a new building needs an existing asset first.
            if (!building_dict.ContainsKey(name))
            {
                Debug.LogWarning("Could not find definition " + name);
                continue;
            }

            var curBuilding = building_dict[name];
            curBuilding.ID = ParseInt(buildingsCsvGrid[row, 0]);
            var expansion = StringToGameExpansion(buildingsCsvGrid[row, 2]);
            curBuilding.expansion = expansion;
            // With nobles enabled, noble buildings count as base content. Experimental buildings
            // are likewise set to base when version equals "v" followed by
            // UNIQUE_VERSION_EXPERIMENTAL. Both overrides run before the ownership check below, so
            // the check never skips these buildings.
            if (GConfig.I.enableNobles && curBuilding.expansion == GameExpansion.NOBLES)
            {
                curBuilding.expansion = GameExpansion.BASE;
            }
            if (curBuilding.expansion == GameExpansion.Experimental && version == "v" + VersionChecker.UNIQUE_VERSION_EXPERIMENTAL)
            {
                curBuilding.expansion = GameExpansion.BASE;
            }

            // When SKIP_EXPANSIONS is on and the expansion is not owned, the asset is only marked
            // dirty. It keeps its previous data apart from the ID and expansion just written.
            if (SKIP_EXPANSIONS && !ExpansionChecker.HasExpansion(curBuilding.expansion))
            {
                SetDirty(curBuilding);
                continue;
            }

            if (Application.isEditor)
                Debug.Log("Reading design data for BuildingDefinition " + curBuilding.name);

            curBuilding.InitialiseData();

            // The progress bar is shown only outside play mode. Its fraction is row over total
            // rows; for example, row 50 of a 200-row grid shows 0.25.
            if (!Application.isPlaying)
                DisplayProgressBar("Reading Buildings data", String.Format("Reading BuildingDefinition {0}({1}/{2})", curBuilding.name, row, buildingsCsvGrid.GetLength(0)), (row / (float)buildingsCsvGrid.GetLength(0)));

            // The unlock trigger is read before the mechanic column and well before the creature
            // spawn section. That section later checks curBuilding.UnlockingMechanic to register
            // the spawned creature with the same mechanic.
            ReadBuildingUnlockTrigger(curBuilding, 123, buildingsCsvGrid, row);

            int MECHANIC_COL = 125;
            AddToMechanic(buildingsCsvGrid[row, MECHANIC_COL], curBuilding);

            // In balance-only mode the existing sprite array is kept as it was.
            if (!balanceOnly)
                curBuilding.sprites = Resources.LoadAll<Sprite>("BuildingSprites/" + curBuilding.name + "/");

            curBuilding.buildingType1 = StringToBuildingType(buildingsCsvGrid[row, 4]);
            curBuilding.buildingType2 = StringToBuildingType2(curBuilding.buildingType1, buildingsCsvGrid[row, 5]);

            // Dwellings are resource dependent whatever column 6 holds. This flag decides below
            // whether production outputs are multiplied by the tier ratio.
            var isResourceDependent = ParseBool(buildingsCsvGrid[row, 6], true);
            if (curBuilding.IsDwelling())
                isResourceDependent = true;

            // Fields are planted only when they are not tasks, while fruit buildings are planted
            // whether or not they are tasks.
            curBuilding.IsPlanted = (!curBuilding.IsTask() && curBuilding.buildingType2 == BuildingType2.Food_Field) || curBuilding.buildingType2 == BuildingType2.Food_Fruits;
            curBuilding.buildingTags = StringToBuildingTags(buildingsCsvGrid[row, 7]);
            curBuilding.nBuildingStages = ParseInt(buildingsCsvGrid[row, 95]);

            // Column 57 holds "E" for a single elder worker, a range such as "2-4" (min 2, max 4),
            // or one number such as "3" (min and max 3). Any non-"E" value means Pip workers.
            var workersStr = buildingsCsvGrid[row, 57];
            if (workersStr == "E")
            {
                curBuilding.neededWorkersMin = 1;
                curBuilding.neededWorkersMax = 1;
                curBuilding.workerType = WorkerType.Elder;
            }
            else
            {
                var spl = workersStr.Split('-');
                curBuilding.neededWorkersMin = ParseInt(spl[0]);
                curBuilding.neededWorkersMax = spl.Count() > 1 ? ParseInt(spl[1]) : curBuilding.neededWorkersMin;
                curBuilding.workerType = WorkerType.Pip;
            }

            // Resource cap and road distance feed generated traits further down when they are
            // above zero.
            curBuilding.ResourceCap = ParseInt(buildingsCsvGrid[row, 52]);
            
            curBuilding.Hitpoints = ParseInt(buildingsCsvGrid[row, 58]);
            curBuilding.RoadDistance = ParseInt(buildingsCsvGrid[row, 96]);

            // Building costs
            curBuilding.buildCost = new List<Resource>();
            // The eight fixed cost columns start at 84, and cellCursor advances by one per call:
            // wood reads column 84, water 85, and so on up to tool at 91. Columns 92 and 93 add
            // one extra amount and type. Only wood passes 1.5 as the last argument.
            int cellCursor = 0;
            var cost = 84;

            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "wood", 1f, 1.5f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "water", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "straw", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "stone", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "plank", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "brick", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "nail", 1f, 1f);
            AddBuildingCost(curBuilding, ParseInt(buildingsCsvGrid[row, cost + (cellCursor++)]), "tool", 1f, 1f);

            var costResType = buildingsCsvGrid[row, 93].ToLower();
            var costResAmount = ParseInt(buildingsCsvGrid[row, 92]);
            AddBuildingCost(curBuilding, costResAmount, costResType, 1f, 1f);

            // More than three cost entries is logged as an error, but the list is kept unchanged.
            if (ListUtilities.HasElements(curBuilding.buildCost) && curBuilding.buildCost.Count > 3)
            {
                UnityEngine.Debug.LogError(name + " requires " + curBuilding.buildCost.Count + " resources for building, above max possible!");
            }

            if(curBuilding.buildingType2 == BuildingType2.Food_Field && !curBuilding.IsTask())
            {
                // Non-task fields give back four seeds when removed.
                curBuilding.removalGain = new List<Resource> { new Resource(resource_dict["seeds"], 4) };
            }
            // Non-task fruit buildings also give four seeds, except the two IDs listed here.
            if (curBuilding.buildingType2 == BuildingType2.Food_Fruits && !curBuilding.IsTask() && curBuilding.ID != 509 && curBuilding.ID != 513)
            {
                curBuilding.removalGain = new List<Resource> { new Resource(resource_dict["seeds"], 4) };
            }

            // Parse remaining data
            try
            {
                // A tier cell that makes parsing throw falls back to tier 0. Tier 0 buildings are
                // skipped by every check in the tier audit at the end.
                curBuilding.tierIndex = ParseInt(buildingsCsvGrid[row, 98]);
            }
            catch (Exception)
            {
                curBuilding.tierIndex = 0;
            }
            try
            {
                // The tier slot index falls back to 0 in the same way when parsing throws.
                curBuilding.tierSlotIndex = ParseInt(buildingsCsvGrid[row, 100]);
            }
            catch (Exception)
            {
                curBuilding.tierSlotIndex = 0;
            }


            // A "tag_" prefix, such as "tag_mill", stores "mill" as upgradingFromTag and leaves
            // upgradingFrom null. Otherwise, an empty cell gives null and any other name is looked
            // up in building_dict. Both fields are reset first, so stale links never survive a
            // read.
            string upgradingFromName = buildingsCsvGrid[row, 101].ToLower();
            curBuilding.upgradingFromTag = "";
            curBuilding.upgradingFrom = null;
            if (upgradingFromName.StartsWith("tag_"))
            {
                curBuilding.upgradingFromTag = upgradingFromName.Replace("tag_", "");
            }
            else
            {
                curBuilding.upgradingFrom = upgradingFromName == "" ? null : building_dict.SafeGet(upgradingFromName);
            }
            string prereq1 = buildingsCsvGrid[row, 107];
            string prereq2 = buildingsCsvGrid[row, 108];

            // For buildings with an alternativeToStr, the prerequisite switches set here are later
            // overwritten from the target building in the alternative pass after the loop.
            HandlePrerequisiteSwitches(curBuilding, prereq1, prereq2);

            // Column 109 is either plain text or "Elder:Name" / "ElderTotExc:Name", resolved to
            // the key "elder_name". Both prefixed forms must contain the colon part, or indexing
            // [1] throws. ElderTotExc also sets elderExclusiveNoRandom.
            var elderOccupation = buildingsCsvGrid[row, 109].Split(':');
            curBuilding.elderExclusive = false;
            curBuilding.elderExclusiveNoRandom = false;
            string first = elderOccupation[0];
            curBuilding.exclusiveToElder = null;
            if (first == "Elder")
            {
                string second = elderOccupation[1];
                curBuilding.elderExclusive = true;
                curBuilding.exclusiveToElder = elder_dict.SafeGet("elder_" + second.ToLower());
            }
            else if (first == "ElderTotExc")
            {
                string second = elderOccupation[1];
                curBuilding.elderExclusive = true;
                curBuilding.elderExclusiveNoRandom = true;
                curBuilding.exclusiveToElder = elder_dict.SafeGet("elder_" + second.ToLower());
            }

            // Job definitions.
            curBuilding.hatAlternateDefinition = null;
            curBuilding.jobDefinition = null;
            curBuilding.toolAlternateDefinition = null;
            // Job links are resolved only for buildings that need workers and are neither Pip
            // dwellings nor for elders. Otherwise all three job references stay null.
            if (!curBuilding.IsPipDwelling() && !curBuilding.IsForElder() && curBuilding.NeedsWorkers())
            {
                string jobName = "Job_" + name;
                jobName = jobName.ToLower();

                string colJob = buildingsCsvGrid[row, 110].ToLower();
                string buildingDirectJob = "Job_" + colJob;
                buildingDirectJob = buildingDirectJob.ToLower();
                // An empty column 110 leaves the default, so a building "mill" looks up
                // "job_mill". A value such as "baker" looks up "job_baker" instead. "-" means no
                // job is looked up at all, and jobDefinition stays null.
                if (buildingDirectJob != "job_")
                {
                    jobName = buildingDirectJob;
                }
                if (colJob != "-")
                {
                    if (job_dict.ContainsKey(jobName))
                    {
                        curBuilding.jobDefinition = job_dict[jobName];
                    }
                    else
                    {
                        Debug.LogWarning("No job of name " + jobName);
                    }
                }

                // Column 111 names the alternate tool job the same way. An empty cell leaves
                // "job_", so nothing is looked up.
                string alternateJobrName = "Job_" + buildingsCsvGrid[row, 111].ToLower();
                alternateJobrName = alternateJobrName.ToLower();
                if (alternateJobrName != "job_")
                {
                    if (job_dict.ContainsKey(alternateJobrName))
                    {
                        curBuilding.toolAlternateDefinition = job_dict[alternateJobrName];
                    }
                    else
                    {
                        Debug.LogWarning("No job of name " + alternateJobrName + " for alternate tool");
                    }
                }
            }

            curBuilding.specialCreatureActionKey = buildingsCsvGrid[row, 112];
            var terrainPlacement = buildingsCsvGrid[row, 60];

            // "pavnear" and "pavbelow" values keep only their last character. For example,
            // "pavnear2" becomes "pavement2" and then resolves to "buildable_pavement2" in the
            // switch.
            if (terrainPlacement.Contains("pavnear"))
            {
                terrainPlacement = string.Format("pavement{0}", terrainPlacement.Last());
            }
            if (terrainPlacement.Contains("pavbelow"))
            {
                terrainPlacement = string.Format("pavement{0}", terrainPlacement.Last());
            }

            // "plain" and "wetland" map to keys that differ from their text. Every other value is
            // prefixed with "buildable_" and lower-cased. The explicit cast throws if a found
            // trait is not a BuildableOnTerrain_BuildingTrait.
            switch (terrainPlacement)
            {
                case "plain":
                    curBuilding.buildableTrait = (BuildableOnTerrain_BuildingTrait)building_trait_dict.SafeGet("buildable_plains");
                    break;
                case "wetland":
                    curBuilding.buildableTrait = (BuildableOnTerrain_BuildingTrait)building_trait_dict.SafeGet("buildable_wet");
                    break;
                default:
                    curBuilding.buildableTrait = (BuildableOnTerrain_BuildingTrait)building_trait_dict.SafeGet(("buildable_" + terrainPlacement).ToLower());
                    break;
            }

            // Traits are cleaned before anything is added, so every trait appended below comes
            // from this read.
            curBuilding.CleanupTraits();

            // Apply traits
            for (int i = 0; i < 3; i++)
                CheckTagTrait(buildingsCsvGrid, row, 61 + i, curBuilding);

            // Positive road distance and resource cap each become a regenerated "Tag" trait that
            // carries the number as text, for example a cap of 20 passes "20".
            if (curBuilding.RoadDistance > 0)
            {
                TraitDefinition singleTrait = RegenerateTrait("Tag", curBuilding.RoadDistance.ToString(), "Road", "", "");
                curBuilding.traits.Add(singleTrait as BuildingTrait);
            }

            if (curBuilding.ResourceCap > 0)
            {
                TraitDefinition singleTrait = RegenerateTrait("Tag", curBuilding.ResourceCap.ToString(), "ResourceCap", "", "");
                curBuilding.traits.Add(singleTrait as BuildingTrait);
            }

            // Animal dwellings always receive a LureCreature tag trait with the value "4".
            if (curBuilding.IsAnimalDwelling())
            {
                TraitDefinition singleTrait = RegenerateTrait("Tag", "4", "LureCreature", "", "");
                curBuilding.traits.Add(singleTrait as BuildingTrait);
            }

            // The four general trait blocks start five columns apart, at 64, 69, 74 and 79.
            CheckTrait(buildingsCsvGrid, row, 64, curBuilding);
            CheckTrait(buildingsCsvGrid, row, 69, curBuilding);
            CheckTrait(buildingsCsvGrid, row, 74, curBuilding);
            CheckTrait(buildingsCsvGrid, row, 79, curBuilding);

            // Only the first Pip-welcoming trait supplies SpecificPipFilters. When no such trait
            // exists, the previous value is left in place.
            if (curBuilding.traits.Any(cTrait => cTrait is PipWelcoming_BuildingTrait))
            {
                var trait = curBuilding.traits.First(cTrait => cTrait is PipWelcoming_BuildingTrait) as PipWelcoming_BuildingTrait;
                curBuilding.SpecificPipFilters = trait.pipFilters;
            }

            if (curBuilding.buildingType2 == BuildingType2.Special_Exploration)
            {
                // Only exploration buildings read column 72 as their expedition terrain name.
                var terrainName = buildingsCsvGrid[row, 72].ToLower();
                curBuilding.expeditionTerrain = terrain_dict.SafeGet(terrainName);

            }


            // Both exchange lists are rebuilt on every read. infoExchanges holds what is shown per
            // slot, and resourceExchanges holds every concrete resource combination.
            curBuilding.infoExchanges = new List<ResourceExchange>();
            curBuilding.resourceExchanges = new List<ResourceExchange>();
            // Hunting buildings list their concrete combinations as info instead of one summary
            // per slot.
            var asExchangeCreatureGroup = curBuilding.buildingType2 == BuildingType2.Food_Hunting;

            int subCount = 4;
            for (int sub = 0; sub < subCount; sub++)
            {
                // The four production slots start 11 columns apart, at 8, 19, 30 and 41. Relative
                // to the start: +0/+1 are input amount and type, +2/+3 the second input, +4 the
                // output amount, +5 the locked flag, +6 the output type, +7 the second output
                // amount, +8 the input-tag flag, +9 the second output type and +10 the production
                // stages.
                int subCol = 8;
                if (sub == 1) subCol = 19;
                if (sub == 2) subCol = 30;
                if (sub == 3) subCol = 41;

                // A slot with an empty production-stages cell is skipped entirely.
                if (buildingsCsvGrid[row, subCol + 10] == "") continue;

                int cellCount = 0;
                var inResAmount = ParseInt(buildingsCsvGrid[row, subCol]);
                var inRes = buildingsCsvGrid[row, subCol + 1].ToLower();
                // An input written as "type-o" sets invert, which moves the tag value conversion
                // from the input amount to the output amount.
                var splits = inRes.Split('-');
                inRes = splits[0];
                bool invert = false;
                if (splits.Length >1)  invert = splits[1] == "o";
                // cellCount counts non-zero input amounts and sizes the input array; cum counts
                // non-empty output types and sizes the output array.
                if (inResAmount != 0) cellCount++;

                var addResAmount = ParseInt(buildingsCsvGrid[row, subCol + 2]);
                var addRes = buildingsCsvGrid[row, subCol + 2 + 1].ToLower();
                if (addResAmount != 0) cellCount++;

                int cum = 0;
                // hack for a function to calculate what is the output using research, sorry traveler or future me
                int outResAmount = ParseInt(buildingsCsvGrid[row, subCol + 4]);
                float valMinBase = 2f;
                float valMaxBase = 2.35f;
                float valFactor = Mathf.Max(ParseFloat(buildingsCsvGrid[row, 160]), 1);
                float addTierValue = ParseFloat(buildingsCsvGrid[row, 161]);
                int tierOffset = 2;
                // With addTierValue 3, valMin is 2^2 = 4 and valMax is 2.35^2 ≈ 5.52, times
                // valFactor. Below tier value 2, valMax equals valMin, so the ratio applied to
                // outputs is 1.
                float valMin = Mathf.Pow(valMinBase, Mathf.Max(addTierValue - 1, 1)) * valFactor;
                float valMax = addTierValue < tierOffset ? valMin : Mathf.Pow(valMaxBase, Mathf.Max(addTierValue - 1, 1)) * valFactor;

                string outResTypeA = buildingsCsvGrid[row, subCol + 4 + 2].ToLower();
                bool isFace = ParseBool(buildingsCsvGrid[row, subCol + 4 + 1], true);

                int outDelta = 0;
                if (!String.IsNullOrEmpty(outResTypeA))
                {
                    cum++;
                    // FilterScales receives the signed amount before it is made positive, and the
                    // result is lower-cased again.
                    outResTypeA = FilterScales(outResTypeA, outResAmount).ToLower();
                    outResAmount = Mathf.Abs(outResAmount);
                    // scales double their gains with upgrades so that they skip the 2* scale calculated
                    if (!isResourceDependent)
                    {
                        // For buildings that are not resource dependent, the output grows by
                        // valMax/valMin. With the tier-3 ratio of about 1.38, an output of 10
                        // becomes (int)13.8 = 13.
                        outResAmount = (int)(outResAmount * valMax / valMin);
                    }
                    outResAmount = AdjustProductionOutputOnTraits(curBuilding, outResAmount);
                    // After the trait adjustment, amounts of 60 or more go to Cat.Math.Round with
                    // 10, and 25 to 59 with 5. Amounts of 15 to 24 are halved, rounded and
                    // doubled, so they end even. Anything below 15 is left as it is.
                    if (outResAmount >= 60)
                    {
                        outResAmount = Cat.Math.Round((float)outResAmount, 10);
                    }
                    else if (outResAmount >= 25)
                    {
                        outResAmount = Cat.Math.Round((float)outResAmount, 5);
                    }
                    else if (outResAmount >= 15)
                    {
                        outResAmount = Cat.Math.Round((float)outResAmount / 2) * 2;
                    }
                }
                // The second output goes through exactly the same filter, scaling, trait and
                // rounding steps as the first.
                int outAddResAmount = ParseInt(buildingsCsvGrid[row, subCol + 7]);
                var outAddResTypeA = buildingsCsvGrid[row, subCol + 7 + 2].ToLower();
                int cumAdd = 0;

                if (!string.IsNullOrEmpty(outAddResTypeA))
                {
                    cum++;
                    outAddResTypeA = FilterScales(outAddResTypeA, outAddResAmount).ToLower();
                    outAddResAmount = Mathf.Abs(outAddResAmount);
                    // scales double their gains with upgrades so that they skip the 2* scale calculated
                    if (!isResourceDependent)
                    {
                        outAddResAmount = (int)(outAddResAmount * valMax / valMin);
                    }
                    outAddResAmount = AdjustProductionOutputOnTraits(curBuilding, outAddResAmount);
                    if (outAddResAmount >= 60)
                    {
                        outAddResAmount = Cat.Math.Round((float)outAddResAmount, 10);
                    }
                    else if (outAddResAmount >= 25)
                    {
                        outAddResAmount = Cat.Math.Round((float)outAddResAmount, 5);
                    }
                    else if (outAddResAmount >= 15)
                    {
                        outAddResAmount = Cat.Math.Round((float)outAddResAmount / 2) * 2;
                    }
                }

                var nProductionStages = ParseInt(buildingsCsvGrid[row, subCol + 10]);

                // Resources are resolved only after all amounts are computed. A lookup issue in
                // any of the four resources skips the slot before anything is added for it.
                var resType = ExtractResource(inRes, out var gotIssue);
                if (gotIssue) 
                {
                    UnityEngine.Debug.LogWarning(curBuilding.name +": Skipping exchange " + sub + " as a resource could not be found");
                    continue;
                } 

                var isInputTag = ParseBool(buildingsCsvGrid[row, subCol + 7 + 1], true);
                // A tagged input is swapped for the tag resource that its type points to. The
                // type's SubclassTrait must then be a ResourceTagTrait, or the cast gives null and
                // this line throws.
                if (isInputTag)
                {
                    resType = (resType.SubclassTrait as ResourceTagTrait).RelatedTagResource;
                }
                var resAddType = ExtractResource(addRes, out gotIssue);
                if (gotIssue)
                {
                    UnityEngine.Debug.LogWarning(curBuilding.name + ": Skipping exchange " + sub + " as a resource could not be found");
                    continue;
                }
                var outResType = ExtractResource(outResTypeA, out gotIssue);
                if (gotIssue)
                {
                    UnityEngine.Debug.LogWarning(curBuilding.name + ": Skipping exchange " + sub + " as a resource could not be found");
                    continue;
                }
                var outAddResType = ExtractResource(outAddResTypeA, out gotIssue);
                if (gotIssue)
                {
                    UnityEngine.Debug.LogWarning(curBuilding.name + ": Skipping exchange " + sub + " as a resource could not be found");
                    continue;
                }

                // privTagTrait is set only when the raw input name is itself a resource trait key,
                // and is null otherwise.
                var privTagTrait = resource_trait_dict.ContainsKey(inRes) ? resource_trait_dict.SafeGet(inRes) as ResourceTagTrait : null;

                // First check for alternate resource exchanges based on tag substitution
                ResourceExchange exchangeDef = new ResourceExchange
                {
                    nProductionStages = nProductionStages,
                    inputResources = new Resource[cellCount],
                    outputResources = new Resource[cum],
                    StartsLocked = isFace,
                    bDefID = curBuilding.ID,
                    sequentialID = sub
                };
                if (cellCount > 0 && ObjectUtils.NotNull(resType))
                {
                    var minInResAmount = inResAmount;
                    if(ObjectUtils.NotNull(privTagTrait) && !invert)
                    {
                        // For tag inputs without invert, the amount is scaled by the tag value
                        // over the resource value and rounded up, with a minimum of 1. For
                        // example, 5 × (3 / 2) = 7.5 becomes 8.
                        minInResAmount = Mathf.CeilToInt((float)inResAmount * (privTagTrait.genericResourceValue / resType.ActionValue));
                        minInResAmount = Mathf.Max(1, minInResAmount);
                    }
                    exchangeDef.inputResources[0] = new Resource(resType, minInResAmount);
                }
                    
                if (cellCount > 1 && ObjectUtils.NotNull(resAddType))
                    exchangeDef.inputResources[1] = new Resource(resAddType, addResAmount);
                if (cum > 0 && ObjectUtils.NotNull(outResType))
                {
                    var outResAmountCorrect = outResAmount;
                    // With invert, the output is scaled by the resource value over the tag value
                    // and rounded up, with a minimum of 1. For example, 6 × (2 / 3) = 4. This
                    // branch needs privTagTrait to be set.
                    if(invert)
                    {
                        outResAmountCorrect = Mathf.CeilToInt((float)outResAmount * (resType.ActionValue / privTagTrait.genericResourceValue));
                        outResAmountCorrect = Mathf.Max(1, outResAmountCorrect);
                        Debug.LogWarning($"Res {resType.name} has value {resType.ActionValue}, trait has value {privTagTrait.genericResourceValue} which transform out {outResAmount} to a total output value of {outResAmountCorrect}");
                    }
                    exchangeDef.outputResources[0] = new Resource(outResType, outResAmountCorrect) { delta = outDelta };
                }
                if (cum > 1 && ObjectUtils.NotNull(outAddResType))
                    exchangeDef.outputResources[1] = new Resource(outAddResType, outAddResAmount) { delta = cumAdd };
                // When scales are not treated like products, any scale output forces a single
                // production stage for the whole exchange.
                for (int i = 0; i < exchangeDef.outputResources.Count(); i++)
                {
                    if (exchangeDef.outputResources[i].IsScale() && !GConfig.I.scalesLikeProducts)
                        exchangeDef.nProductionStages = 1;
                }
                if (!asExchangeCreatureGroup)
                    curBuilding.infoExchanges.Add(exchangeDef);

                // Each input and output type is expanded into the concrete resource types it
                // covers. A slot that stays null counts as one choice, so one input covering 3
                // types and one output covering 2 yields 6 exchanges.
                var allResources = new List<ResourceType>[2] { null, null };
                var allResults = new List<ResourceType>[2] { null, null };
                for (int i = 0; i < exchangeDef.inputResources.Count(); i++)
                {
                    var resTypes = ExtractResources(exchangeDef.inputResources[i].type);
                    allResources[i] = resTypes;
                }
                for (int i = 0; i < exchangeDef.outputResources.Count(); i++)
                {
                    var resTypes = ExtractResources(exchangeDef.outputResources[i].type);
                    allResults[i] = resTypes;
                }
                var rCount = allResources[0]?.Count ?? 1;
                var rsCount = allResources[1]?.Count ?? 1;
                var rrCount = allResults[0]?.Count ?? 1;
                var rrsCount = allResults[1]?.Count ?? 1;
                for (int r = 0; r < rCount; r++)
                {
                    for (int rs = 0; rs < rsCount; rs++)
                    {
                        for (int rr = 0; rr < rrCount; rr++)
                        {
                            for (int rrs = 0; rrs < rrsCount; rrs++)
                            {
                                // Each combination is a new exchange with the slot's sequential
                                // ID. nProductionStages is read from the previous exchangeDef, so
                                // the value set above carries through every copy. The amounts are
                                // taken from inResAmount and outResAmount as read above.
                                exchangeDef = new ResourceExchange
                                {
                                    nProductionStages = exchangeDef.nProductionStages,
                                    StartsLocked = isFace,
                                    bDefID = curBuilding.ID,
                                    sequentialID = sub,
                                    inputResources = new Resource[cellCount],
                                    outputResources = new Resource[cum]
                                };
                                if (allResources[0] != null) exchangeDef.inputResources[0] = new Resource(allResources[0][r], inResAmount);
                                if (allResources[1] != null) exchangeDef.inputResources[1] = new Resource(allResources[1][rs], addResAmount);
                                if (allResults[0] != null) exchangeDef.outputResources[0] = new Resource(allResults[0][rr], outResAmount);
                                if (allResults[1] != null) exchangeDef.outputResources[1] = new Resource(allResults[1][rrs], outAddResAmount);
                                curBuilding.resourceExchanges.Add(exchangeDef);

                                if (asExchangeCreatureGroup)
                                    curBuilding.infoExchanges.Add(exchangeDef);
                            }
                        }
                    }
                }
            }

            // The production type is refreshed only after every slot's exchanges are in place.
            curBuilding.RefreshProductionType();

            // Task buildings move their first exchange into taskEndOutput (its outputs) and
            // buildCost (its inputs), then clear all exchanges. A task row must therefore yield at
            // least one exchange, or indexing [0] throws.
            if (curBuilding.buildingTags.Contains("task"))
            {
                curBuilding.taskEndOutput = new List<Resource>();
                curBuilding.taskEndOutput.AddRange(curBuilding.resourceExchanges[0].outputResources);
                curBuilding.buildCost = new List<Resource>();
                curBuilding.buildCost.AddRange(curBuilding.resourceExchanges[0].inputResources);
                curBuilding.resourceExchanges.Clear();
            }

            curBuilding.nonConsumableResources = new List<Resource>();
            string checkResType = buildingsCsvGrid[row, 119].ToLower();
            // A type in column 119 adds one unit of that resource as non-consumable. An empty cell
            // leaves the list empty.
            if (checkResType != string.Empty)
            {
                var res = new Resource(resource_dict.SafeGet(checkResType), 1);
                curBuilding.nonConsumableResources.Add(res);
            } 


            // Spawn a creature
            string spawnCreatureName = buildingsCsvGrid[row, 59].ToLower();
            // An unknown creature name only logs a warning. autoSpawnsChildren is still set to
            // false whenever column 59 is not empty.
            if (spawnCreatureName != "")
            {
                if (!creature_dict.ContainsKey(spawnCreatureName))
                {
                    Debug.LogWarning("Could not find the creature of name " + spawnCreatureName);
                }
                else
                {
                    curBuilding.spawnedCreatureDefinition = creature_dict[spawnCreatureName];
                    if (curBuilding.UnlockingMechanic != null)
                    {
                        // The spawned creature joins the building's unlocking mechanic, so both
                        // unlock together.
                        AddToMechanic(curBuilding.UnlockingMechanic, curBuilding.spawnedCreatureDefinition);
                    }
                }

                curBuilding.autoSpawnsChildren = false;
            }

            string producedName = buildingsCsvGrid[row, 118];
            if (producedName != string.Empty)
            {
                curBuilding.producedMachineDef = creature_dict.SafeGet(producedName.ToLower());
            }

            // Research stuff
            var researchComp = buildingsCsvGrid[row, 104].Split(':');
            string researchUsage = researchComp[0];
            string researchTag = "";
            curBuilding.researchUsageGroupId = buildingsCsvGrid[row, 105];
            curBuilding.researchUsageGroupIdSlot = ParseInt(buildingsCsvGrid[row, 106]);
            if (researchComp.Length > 1) researchTag = researchComp[1];
            var altTo = buildingsCsvGrid[row, 102];
            curBuilding.hiddenInTree = false;
            // Alternative buildings skip the usage switch. Their usage and tag are copied from the
            // target building in the pass after the loop, and the value "HIDDEN" also hides them
            // in the tree.
            if (altTo != "")
            {
                curBuilding.alternativeToStr = altTo;
                curBuilding.researchUsageTag = researchTag;
                if (altTo == "HIDDEN") curBuilding.hiddenInTree = true;
            }
            else
            {
                curBuilding.alternativeToStr = "";
                curBuilding.researchUsageTag = researchTag;
                // Standard handling for non - alternative buildings
                switch (researchUsage)
                {
                    // Sheet codes map as: "X" Always, "or" Alternate, "0" Initial, "hidden"
                    // Hidden, "bonus" Bonus, "auto" Auto. The hidden and bonus codes also log a
                    // warning.
                    case "X":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Always;
                        break;
                    case "or":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Alternate;
                        break;
                    case "0":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Initial;
                        break;
                    case "hidden":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Hidden;
                        Debug.LogWarning("REMOVE HIDDEN ResearchUsageTag!");
                        break;
                    case "bonus":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Bonus;
                        Debug.LogWarning("REMOVE BONUS ResearchUsageTag!");
                        break;
                    case "auto":
                        curBuilding.researchUsage = BuildingDefinition.ResearchUsage.Auto;
                        break;
                    // An unknown code keeps whatever research usage the asset already had.
                    default:
                        Debug.LogWarning("Found wrong research usage for building " + curBuilding.name);
                        break;
                }
            }

            curBuilding.lightStrength = ParseInt(buildingsCsvGrid[row, 121]);
            curBuilding.propsCleanupThreshold = ParseInt(buildingsCsvGrid[row, 122]);
            // Columns 113 and 114 count as set when they hold any text at all.
            curBuilding.flagEnterable = buildingsCsvGrid[row, 113] != "";
            curBuilding.flagWalkable = buildingsCsvGrid[row, 114] != "";
            curBuilding.worksHiddenInside = ParseBool(buildingsCsvGrid[row, 117], true);
            curBuilding.workPositioning = ParseWorkPositioning(buildingsCsvGrid[row, 115]);
            curBuilding.worksOnTerrain = null;
            curBuilding.worksOnTerrainWithTrait = null;
            switch (curBuilding.workPositioning)
            {
                case BuildingDefinition.WorkPositioning.Inside:
                    break;
                case BuildingDefinition.WorkPositioning.AtTerrain:
                    // Only the AtTerrain positioning reads column 116. A name containing "trait-"
                    // sets the terrain trait field; anything else sets the terrain field, and the
                    // other field stays null.
                    var worksOnTerrainName = buildingsCsvGrid[row, 116].ToLower();
                    if (worksOnTerrainName.Contains("trait-"))
                    {
                        curBuilding.worksOnTerrainWithTrait = terrain_trait_dict.SafeGet(ToTerrainTrait(worksOnTerrainName));
                    }
                    else
                    {
                        curBuilding.worksOnTerrain = terrain_dict.SafeGet(worksOnTerrainName);
                    }
                    break;
                case BuildingDefinition.WorkPositioning.InOutFlow:
                    break;
                case BuildingDefinition.WorkPositioning.Herding:
                    break;
            }


            // Offsets
            if (!balanceOnly)
            {
                // Tagged pixels in the data textures are matched by the hash of these exact
                // colours: yellow for the entrance, white for work spots, grey for smoke and
                // magenta for the machine slot.
                Color entranceColor = ColorHelper.ColorFromInts(255, 255, 0, 255);
                Color workingColor = ColorHelper.ColorFromInts(255, 255, 255, 255);
                Color smokeColor = ColorHelper.ColorFromInts(100, 100, 100, 255);
                Color machineSlotColor = ColorHelper.ColorFromInts(255, 100, 255, 255);
                int entranceColorId = TaggedPixelData.ColToHash(entranceColor);
                int workingColorId = TaggedPixelData.ColToHash(workingColor);
                int smokeColorId = TaggedPixelData.ColToHash(smokeColor);
                int machineSlotColorId = TaggedPixelData.ColToHash(machineSlotColor);
                var sprites = Resources.LoadAll<Texture2D>("BuildingSprites/" + curBuilding.name + "/");

                // A null array, or one holding only (-12, -10), is reset to empty. It is replaced
                // only when the data textures provide work positions.
                if (curBuilding.workOffsets == null || (curBuilding.workOffsets.Length == 1 && curBuilding.workOffsets[0] == new Vector2(-12, -10)))
                    curBuilding.workOffsets = new Vector2[0];
                var applyPositions = new List<Vector2>();
                foreach (var spr in sprites)
                {
                    // Only textures whose name contains " Data" are scanned. Work spots
                    // accumulate, while entrance, smoke and machine slot keep the last matching
                    // pixel found.
                    if (spr.name.Contains(" Data"))
                        foreach (var data in TextureDataReader.ReadTextureData(spr))
                        {
                            if (data.tagId == workingColorId)
                                applyPositions.Add(data.pos);
                            else if (data.tagId == entranceColorId)
                                curBuilding.entranceOffset = data.pos;
                            else if (data.tagId == smokeColorId)
                                curBuilding.smokePosition = data.pos;
                            else if (data.tagId == machineSlotColorId)
                                curBuilding.producedMachineSlot = data.pos;
                        }
                }
                if (applyPositions.Count > 0)
                    curBuilding.workOffsets = applyPositions.ToArray();
                // A zero occupied rectangle defaults to 50 by 40.
                if (curBuilding.OccupiedRect == Vector2.zero)
                    curBuilding.OccupiedRect = new Vector2(50, 40);
                if (curBuilding.IsTask())
                    curBuilding.OccupiedRectForcedMiddle = true;

                // Buildings with workers but no work offsets are only warned about, except
                // terrain-working ones, which do not need them.
                if (curBuilding.NeedsWorkers() && !ListUtilities.HasElements(curBuilding.workOffsets) && curBuilding.workPositioning != BuildingDefinition.WorkPositioning.AtTerrain)
                    Debug.LogWarning(curBuilding.name + ": Work offsets are zero");


                // Column 129 holds "-" for no clips, or a comma list such as "hammer, saw". Each
                // trimmed name is tried in the Buildings, then Events, then Creatures sound
                // folders, and names found in none are dropped from the array.
                var workingClipRaw = buildingsCsvGrid[row, 129];
                if (workingClipRaw == "-")
                {
                    curBuilding.workingClips = Array.Empty<AudioClip>();
                }
                else
                {
                    var workingClipSplit = workingClipRaw.Split(',');
                    curBuilding.workingClips = new AudioClip[workingClipSplit.Length];
                    for (int i = 0; i < workingClipSplit.Length; i++)
                    {
                        var stepWoSpaces = workingClipSplit[i].Trim();
                        curBuilding.workingClips[i] = Resources.Load<AudioClip>("Sfx/Buildings/" + stepWoSpaces);
                        if (curBuilding.workingClips[i] == null)
                        {
                            curBuilding.workingClips[i] = Resources.Load<AudioClip>("Sfx/Events/" + stepWoSpaces);
                        }
                        if (curBuilding.workingClips[i] == null)
                        {
                            curBuilding.workingClips[i] = Resources.Load<AudioClip>("Sfx/Creatures/" + stepWoSpaces);
                        }
                    }
                    curBuilding.workingClips = curBuilding.workingClips.Where((clip) => ObjectUtils.NotNull(clip)).ToArray();
                }
            }



            // The unique flag depends on the traits added above, so it must stay after the trait
            // section.
            curBuilding.unique = curBuilding.HasTrait(traits_dict.SafeGet("unique"));


            if (!balanceOnly)
                SetDirty(curBuilding);

            StopWatchHelper.StopWatch("ReadBuildingSINGLE");
            // The running total is printed after every row, then stopped once the loop ends.
            StopWatchHelper.PrintWatch("ReadBuildingTOT");
        }

        StopWatchHelper.StopWatch("ReadBuildingTOT");

        // check for alternative
        var allBds = building_dict.Values.Where((def) => def is BuildingDefinition).ToList();
        // This pass covers every definition in building_dict, including rows skipped above. It
        // runs after all rows so that a target read later in the sheet is already filled in.
        foreach (var spl in allBds)
        {
            if (spl.alternativeToStr.Exists())
            {
                // A found target supplies research tag, usage and prerequisite switches. A missing
                // target logs a warning and leaves alternativeTo null.
                var altbd = building_dict.SafeGet(spl.alternativeToStr.ToLower());
                spl.alternativeTo = altbd;
                if (spl.alternativeTo != null)
                {
                    spl.researchUsageTag = spl.alternativeTo.researchUsageTag;
                    spl.researchUsage = spl.alternativeTo.researchUsage;
                    spl.prerequisiteSwitches = spl.alternativeTo.prerequisiteSwitches;
                }
                else
                    UnityEngine.Debug.LogWarning("No alternative found for building " + spl.name);
            }
            else
                spl.alternativeTo = null;
        }

        // Assets are saved before the audit, so any stage counts the audit forces are only marked
        // dirty, not saved by this call.
        if (!balanceOnly) SaveAssets();

        ClearProgressBar();

        if (!balanceOnly)
        {
            // Appraise the entire tree

            var allResearchTiers = Resources.LoadAll<ResearchTier>("ResearchTiers");

            // first list all produced resources and note the first building tier producing them
            var allResType = resource_dict.Values.Where((def) => def.IsGoods()).ToList();
            // Every goods type starts at 1000, which marks "never produced". Each output lowers it
            // to the lowest tier producing it; for example, outputs at tiers 3 and 1 leave 1.
            var resNeedsProduction = (new Dictionary<ResourceType, int>());

            foreach (var rType in allResType)
            {
                resNeedsProduction[rType] = 1000;
            }

            foreach (var curBuilding in allBds)
            {
                foreach (var exchange in curBuilding.infoExchanges)
                {
                    foreach (var outPutRes in exchange.outputResources)
                    {
                        if (curBuilding.tierIndex < resNeedsProduction.SafeGet(outPutRes.type))
                        {
                            resNeedsProduction[outPutRes.type] = curBuilding.tierIndex;
                        }
                    }
                }
            }

            // now grab the cumulated unlock resources of each research tier
            var resNeedsUnlock = (new Dictionary<ResourceType, int>());

            // The same 1000 marker is used for unlock needs, lowered to the lowest research tier
            // index whose unlock lists contain the resource.
            foreach (var rType in allResType)
            {
                resNeedsUnlock[rType] = 1000;
            }

            foreach (var curTier in allResearchTiers)
            {
                // The second unlock list is scanned only when the first has elements. Both
                // indexers assume every listed resource is a goods type with an entry here, or
                // they throw.
                if (curTier.ResourcesToUnlockTier.HasElements())
                {
                    foreach (var res in curTier.ResourcesToUnlockTier)
                    {
                        if (curTier.index < resNeedsUnlock[res])
                        {
                            resNeedsUnlock[res] = curTier.index;
                        }
                    }

                    foreach (var res in curTier.ResourcesToUnlockTier_Other)
                    {
                        if (curTier.index < resNeedsUnlock[res])
                        {
                            resNeedsUnlock[res] = curTier.index;
                        }
                    }
                }
            }

            // Check for class building tiering
            var classNeedsUnlockTier = (new Dictionary<string, int>());

            // Each class or creature name maps to the lowest tier of a building that welcomes it.
            // Creature traits use only their first definition.
            foreach (var curBuilding in allBds)
            {
                var cBTraits = curBuilding.traits;
                foreach (var subTrait in cBTraits)
                {
                    if (subTrait is PipWelcoming_BuildingTrait)
                    {
                        var curTrait = subTrait as PipWelcoming_BuildingTrait;
                        var specific = curTrait.pipFilters;
                        if (specific.classDefinition != null)
                        {
                            if (!classNeedsUnlockTier.ContainsKey(specific.classDefinition.name) || curBuilding.tierIndex < classNeedsUnlockTier[specific.classDefinition.name])
                                classNeedsUnlockTier[specific.classDefinition.name] = curBuilding.tierIndex;
                        }
                    }
                    if (subTrait is CreatureWelcoming_BuildingTrait)
                    {
                        var curTrait = subTrait as CreatureWelcoming_BuildingTrait;
                        var specific = curTrait.creatureFilters;
                        if (specific.definitions.HasElements())
                        {
                            if (!classNeedsUnlockTier.ContainsKey(specific.definitions[0].name) || curBuilding.tierIndex < classNeedsUnlockTier[specific.definitions[0].name])
                                classNeedsUnlockTier[specific.definitions[0].name] = curBuilding.tierIndex;
                        }
                    }
                }
            }

            // Special states

            foreach (var curSS in building_ss_dict.Values)
            {
                curSS.testCureTier = 0;
            }

            foreach (var curSS in creature_ss_dict.Values)
            {
                curSS.testCureTier = 0;
            }

            var bssList = building_ss_dict.Values.Where((def) => def.testCureTier != 0).ToList();
            bssList = bssList.OrderBy(def => def.testCureTier).ToList();
            UnityEngine.Debug.LogError("BSS Curing:\n" + ListUtilities.ToJoinedString(bssList.Select(def => def.testCureTier + ", " + def.testCure), "", "", "\n"));
            var cssList = creature_ss_dict.Values.Where((def) => def.testCureTier != 0).ToList();
            cssList = cssList.OrderBy(def => def.testCureTier).ToList();
            UnityEngine.Debug.LogError("CSS Curing:\n" + ListUtilities.ToJoinedString(cssList.Select(def => def.testCureTier + ", " + def.testCure), "", "", "\n"));

            // Tier checks

            var nbAlt = 0;
            var nbBuilding = allBds.Count;
            // Alternatives are counted before tier 0 buildings are skipped, so the final count
            // covers every building.
            foreach (var bDef in allBds)
            {
                if (bDef.alternativeTo != null)
                {
                    nbAlt++;
                }

                if (bDef.tierIndex == 0)
                {
                    continue;
                }

                // Relevant tiers are research tiers whose index is at or below this building's
                // tier.
                var relevantTiers = allResearchTiers.Where((tier) => bDef.tierIndex >= tier.index);
                var nonProducedResources = new HashSet<ResourceType>();
                foreach (var exch in bDef.resourceExchanges)
                {
                    foreach (var res in exch.inputResources)
                    {
                        // Internal, informational and wild creature inputs are ignored by the
                        // input checks.
                        if (res.type.isInternal || res.type.IsInformational || res.type.IsWildCreature)
                            continue;

                        // An input no building in a strictly lower tier can produce is gathered
                        // into a single warning for the building.
                        if (!allBds.Where((spl) => spl.tierIndex < bDef.tierIndex).Any((spl) => spl.CanProduceResourceType(res.type)))
                            nonProducedResources.Add(res.type);

                        foreach (var tier in relevantTiers)
                        {
                            if (tier.ResourcesToUnlockTier.Contains(res.type) || tier.ResourcesToUnlockTier_Other.Contains(res.type))
                            {
                                Debug.LogWarning(bDef.name + ": Input Resource " + res.name + " is required for tier " + tier.index + " but this is at tier " + bDef.tierIndex);
                            }
                        }
                    }
                }
                if (nonProducedResources.Count > 0)
                {
                    Debug.LogWarning(String.Format("{0}: Input Resources {1} not produced at previous tiers and this is at tier {2}.", bDef.name, ListUtilities.ToJoinedString(nonProducedResources, "", "", ", "), bDef.tierIndex));
                }
                // Build costs log errors when their first production tier, or their first
                // unlock-requirement tier, is later than this building. The 1000 marker keeps
                // resources that are never produced or required out of these checks.
                foreach (var res in bDef.buildCost)
                {
                    if (resNeedsProduction.SafeGet(res.type) != 1000 && bDef.tierIndex < resNeedsProduction.SafeGet(res.type))
                    {
                        Debug.LogError(String.Format("{0}: Build Resource {1} is produced at tier {2} but this is at tier {3}", bDef.name, res.name, resNeedsProduction[res.type], bDef.tierIndex));
                    }
                    if (resNeedsUnlock.SafeGet(res.type) != 1000 && bDef.tierIndex < resNeedsUnlock.SafeGet(res.type))
                    {
                        Debug.LogError(String.Format("{0}: Build Resource {1} is required for tier {2} but this is at tier {3}", bDef.name, res.name, resNeedsUnlock[res.type], bDef.tierIndex));
                    }
                }

                // FORCE_SINGLE_TOOLS chooses which tool resource names are checked against the job
                // training costs.
                var toolsBasicName = FORCE_SINGLE_TOOLS ? "ToolsBasicRes" : "ToolsBasic";
                var toolsAdvancedName = FORCE_SINGLE_TOOLS ? "ToolsAdvancedRes" : "ToolsAdvanced";

                // Check for tools, class and elder
                var toolBasicTier = resNeedsProduction[resource_dict.SafeGet(toolsBasicName.ToLower())];
                if (bDef.IsProfessional && bDef.jobDefinition.trainingCost.Resources.Any(t => t.type.name == toolsBasicName) && bDef.tierIndex < toolBasicTier)
                {
                    Debug.LogWarning(String.Format("{0}: Requires ToolsBasic for its worker, which is produced at tier {1} while this is at {2}", bDef.name, toolBasicTier, bDef.tierIndex));
                }
                var toolAdvTier = resNeedsProduction[resource_dict.SafeGet(toolsAdvancedName.ToLower())];

                if (bDef.IsProfessional && bDef.jobDefinition.trainingCost.Resources.Any(t => t.type.name == toolsAdvancedName) && bDef.tierIndex < toolAdvTier)
                {
                    Debug.LogWarning(String.Format("{0}: Requires ToolsAdvanced for its worker, which is produced at tier {1} while this is at {2}", bDef.name, toolAdvTier, bDef.tierIndex));
                }

                // Middle-class jobs may appear two tiers before the first building welcoming the
                // class. For example, a first welcome at tier 5 allows tier 3, and a building at
                // tier 2 warns.
                var middleClassTier = classNeedsUnlockTier.SafeGet("Class_Middle");
                middleClassTier = middleClassTier - 2;

                if (bDef.IsProfessional && bDef.jobDefinition.ClassDefinition.name == "Class_Middle" && bDef.tierIndex < middleClassTier)
                {
                    Debug.LogWarning(String.Format("{0}: Requires Middle Class, which is at tier {1} while this is at {2}", bDef.name, middleClassTier, bDef.tierIndex));
                }

                // Noble jobs follow the same two-tier margin, but only when nobles are enabled,
                // and they are logged as errors.
                if (GConfig.I.enableNobles)
                {
                    var nobleClassTier = classNeedsUnlockTier.SafeGet("Class_Noble");
                    nobleClassTier = nobleClassTier - 2;

                    if (bDef.IsProfessional && bDef.jobDefinition.ClassDefinition.name == "Class_Noble" && bDef.tierIndex < nobleClassTier)
                    {
                        Debug.LogError(String.Format("{0}: Requires Noble Class, which is at tier {1} while this is at {2}", bDef.name, nobleClassTier, bDef.tierIndex));
                    }
                }

                // check that pavement building are having a buildable trait with the required pavement
                CheckBuildableRequirement(allBds, bDef, "Pavement0");
                CheckBuildableRequirement(allBds, bDef, "Pavement1");
                CheckBuildableRequirement(allBds, bDef, "Pavement2");
                CheckBuildableRequirement(allBds, bDef, "Pavement3");

                // check cost and time against previous building to make sure they are not lower
                foreach (var prevBuilding in bDef.GetUpgradingFromDefs())
                {
                    foreach (var curRes in bDef.buildCost)
                    {
                        foreach (var prevRes in prevBuilding.buildCost)
                        {
                            // Cost checks compare only resources with the same type ID that appear
                            // in both buildings. A resource the previous building did not need is
                            // never flagged.
                            if (curRes.type.ID == prevRes.type.ID && curRes.max < prevRes.max)
                            {
                                Debug.LogError($"{bDef.name}: Has {curRes.type} cost at {curRes.max} but its prev building {prevBuilding.name} has cost {prevRes.max}. Must be higher!");
                            }
                        }
                    }
                    // Build stages must be strictly higher than in the building upgraded from. For
                    // example, a previous building with 4 stages and a current one with 4 sets the
                    // current nBuildingStages to 5.
                    if (bDef.MaxBuildingStages <= prevBuilding.MaxBuildingStages)
                    {
                        Debug.LogError($"{bDef.name}: Has {bDef.MaxBuildingStages} turns to build but its prev building {prevBuilding.name} has {prevBuilding.MaxBuildingStages}. Must be higher! FORCING IT +1");
                        bDef.nBuildingStages = prevBuilding.MaxBuildingStages + 1;
                        SetDirty(bDef);
                    }
                }
                // Every building above tier 0 is marked dirty after its checks, whether or not
                // anything changed.
                SetDirty(bDef);

            }
            // The summary counts alternative buildings against all building definitions, for
            // example "12/140".
            UnityEngine.Debug.LogWarning("Number of alternative buildings: " + nbAlt + "/" + nbBuilding);
        }
    }

    #endregion
}
