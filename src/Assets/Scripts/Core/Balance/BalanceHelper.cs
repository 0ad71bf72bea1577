/*
 * Gathers balance estimates and debug reports for the game as a scene singleton. Research and
 * production estimates count player actions: a research cost in points is divided by the first
 * output amount of baseScienceBuilding, building costs one action per build stage, and production
 * adds the stage count of the first exchange that outputs the resource. Event checks compare an
 * arrived event's action value and predicted danger with the limits in its definition.
 * Context-menu helpers log the action values of each definition kind, and PrintTurnRecap appends
 * one row per call to static tables and logs the whole history as CSV. Most results read live
 * state through Game.I, so they need a running game.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;


public class BalanceHelper : MonoSingleton<BalanceHelper>
{
    public float RESEARCH_POINT_DIFF_SCALING = 0.5f;
    public float RESEARCH_POINT_DIFF_SCALING_POW = 1.5f;

    public BuildingDefinition baseScienceBuilding;

    [Header("Bonus Cheat")]
    public List<Resource> bonusResources;


    /// <summary>
    /// Per-unit action values kept as static fields, so Unity does not serialize them per instance
    /// as it does the instance fields around them.
    /// </summary>
    public static int ThreatChangeAV = 20;
    public static int PipAV = 10;
    public static int CreatureAV = 3;
    public static int BuildingAV = 10;
    public static int DamageAV = -1;
    public static int TagAV = -1;
    public static int GemAV = 1;
    public int EventEstimationMaxTargets = 30;

    public EventNature Nature;



    #region Debug Estimations
    public int EventEstimationThreat = 3;



    /// <summary>
    /// Debug entry points: each resolves a name through the matching game handler, runs the
    /// estimate and logs the number.
    /// </summary>
    public void PrintTurnsToProduceResource(string rName)
    {
        int n = TurnsToProduceResource(Game.I.resourcesHandler.GetResourceTypeByName(rName));
        Debug.Log($"N turns to produce {rName}: {n}");
    }

    public void PrintTurnsToFirstBuild(string bName)
    {
        int n = TurnsToFirstBuild(Game.I.buildingsHandler.GetDefinitionByName(bName));
        Debug.Log($"N turns to first build {bName}: {n}");
    }

    public void PrintActionsToResearch(string bName)
    {
        int n = ActionsToResearch(Game.I.buildingsHandler.GetDefinitionByName(bName), true);
        Debug.Log($"N actions to research {bName}: {n}");
    }

    public int TurnsToProduceResource(ResourceType rDef)
    {
        // Picks the lowest-tier building that can output the resource, then adds the turns to
        // research and build it to the stages of its producing exchange. Example: 4 research
        // actions, 3 build stages and 2 production stages give 9.
        BuildingDefinition bDef = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc()
            .Where(x => x.CanProduceResourceType(rDef))
            .MinBy(x => x.tierIndex);

        int nTurns_FirstBuild = TurnsToFirstBuild(bDef);
        int nActions_Producing = ActionsForProducing(bDef, rDef);

        int n = nTurns_FirstBuild + nActions_Producing;
        return n;
    }
    /// <summary>
    /// Research actions include the prerequisite chain, and each build stage adds one action.
    /// </summary>
    private int TurnsToFirstBuild(BuildingDefinition bDef)
    {
        int nActions_Research = ActionsToResearch(bDef, true);
        int nActions_Building = ActionsToBuild(bDef);

        int n = nActions_Building + nActions_Research;
        return n;
    }

    public int ActionsToBuild(BuildingDefinition bDef)
    {
        // Each build stage is counted as one action, so the stage count is the action count.
        return bDef.MaxBuildingStages;
    }

    public int ActionsForProducing(BuildingDefinition bDef, ResourceType rDef)
    {
        ResourceExchange producingExchange = null;
        // Takes the first exchange in list order whose outputs include the type, and later
        // exchanges that produce the same type are not considered.
        foreach (ResourceExchange exchange in bDef.resourceExchanges)
        {
            if (exchange.outputResources.Any(r => r.type == rDef))
            {
                producingExchange = exchange;
                break;
            }
        }

        return producingExchange.nProductionStages;
    }
    #endregion


    /// <summary>
    /// Adds the research actions of every selected building. The selection can be limited to
    /// unlocked buildings and to tiers up to upToTier, and a negative upToTier (the default) means
    /// no tier limit. With sumPrerequisites each count includes that building's prerequisite chain,
    /// so a shared prerequisite is counted once for every building that leads to it.
    /// </summary>
    public int ActionsToResearchAllBuildings(bool unlockedOnly, bool inCurrentTree, bool sumPrerequisites, int upToTier = -1)
    {
        int totalAction = 0;

        List<BuildingDefinition> defToResearch;

        // For the current tree, the list holds the first definition of each container in the
        // tiers. Otherwise it holds every building definition.
        if (inCurrentTree == true)
            defToResearch = Game.I.researchHandler.GetAllBuildingContainersInTiers(true).ToList().ConvertAll(x => x.GetFirstDefinition());
        else
            defToResearch = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc();

        if (unlockedOnly == true)
            defToResearch = defToResearch.LWhere(x => x.IsUnlocked());

        foreach (BuildingDefinition bDef in defToResearch)
        {
            if (upToTier < 0 || bDef.tierIndex <= upToTier)
            {
                totalAction += ActionsToResearch(bDef, sumPrerequisites);
            }
        }

        return totalAction;
    }

    /// <summary>
    /// Counts the buildings chosen by the same tree and unlock filters as
    /// ActionsToResearchAllBuildings.
    /// </summary>
    public int NBuildings(bool unlockedOnly, bool inCurrentTree, int upToTier = -1)
    {
        List<BuildingDefinition> defToResearch;
        if (inCurrentTree == true)
            defToResearch = Game.I.researchHandler.GetAllBuildingContainersInTiers(true).ToList().ConvertAll(x => x.GetFirstDefinition());
        else
            defToResearch = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc();

        if (unlockedOnly == true)
            defToResearch = defToResearch.LWhere(x => x.IsUnlocked());

        return defToResearch.Count;
    }
    #region ActionCounting

    public int ActionsToResearch(BuildingDefinition def, bool sumPrerequisites)
    {
        // Rounds up, so leftover points cost a whole action. Example: 25 points with a science
        // output of 10 give ceil(2.5) = 3 actions.
        int totalAction = Mathf.CeilToInt((float)ScienceToResearch(def, sumPrerequisites) / ActionsToProduceScience());
        return totalAction;
    }

    public int ScienceToResearch(BuildingDefinition def, bool sumPrerequisites)
    {
        // With sumPrerequisites the recursion follows only the first prerequisite at each level
        // and adds its points down the chain. Other prerequisites in the list are not summed.
        // Example: 30 + first prerequisite 20 + its first prerequisite 10 = 60.
        int points = def.GetNeededResearchPoints();

        List<BuildingDefinition> prerequisites = def.GetAllPrerequisites();
        if (sumPrerequisites && prerequisites.Count > 0)
        {
            BuildingDefinition prerequisite = prerequisites[0];
            points += ScienceToResearch(prerequisite, sumPrerequisites);
        }

        return points;
    }

    public int ActionsToProduceScience()
    {
        // Uses the current amount of the science building's first output as the science gained per
        // action. This value is the divisor in ActionsToResearch.
        int amount = baseScienceBuilding.OutputResources().First().current;
        return amount;
    }

    #endregion

    #region Building ResourceType flow utilities
    public int BuildingsThatUseResourceAsOutput(ResourceType resType)
    {
        // Counts definitions that have at least one exchange outputting the type, so a building
        // with several such exchanges counts once.
        return Game.I.buildingsHandler.GetAllDefinitions_NoAlloc().Count(b => b.GetOutputsFromAllExchanges().Any(r => r.type == resType));
    }

    public int BuildingsThatUseResourceAsInput(ResourceType resType)
    {
        return Game.I.buildingsHandler.GetAllDefinitions_NoAlloc().Count(b => b.GetInputsFromAllExchanges().Any(r => r.type == resType));
    }
    #endregion

    #region CheatBonusStuff
    [ContextMenu("Add Bonus Resources")]
    public void AddCheatResources()
    {
        // Adds the inspector list through the resources handler, then refreshes the pop-ups shown
        // by the resource pool GUI.
        Game.I.resourcesHandler.AddCheatResources(bonusResources);
        Game.I.resourcesPoolGui.RefreshShownKnownPopUps();
    }

    [ContextMenu("Remove Bonus Resources")]
    public void RemoveCheatResources()
    {
        Game.I.resourcesPoolGui.RefreshShownKnownPopUps();
    }
    #endregion

    #region Event balance

    public float ActionValueOf(Resource res)
    {
        // A missing resource or type contributes zero. Otherwise the value is max times the type's
        // action value, so max 5 at 3 per unit gives 15.
        if (res == null || res.type == null)
            return 0f;
        return res.max * res.type.ActionValue;
    }

    public float ActionValueOf(List<Resource> list)
    {
        // Sums the same max-times-action-value product over the list, and an empty list gives 0.
        return list.Sum(r => r.max * r.type.ActionValue);
    }

    /// <summary>
    /// Holds one event-balance result for a single level. EAVResults keeps at most one result per
    /// Level.
    /// </summary>
    [System.Serializable]
    public class EAVResult
    {
        public int Level;
        /// <summary>
        /// The EAV return by the smallest target
        /// </summary>
        public float EAV;

        /// <summary>
        /// A target has AV outside of the event balance limits
        /// </summary>
        public bool OutOfRange;
        public int CorrectLevel;
    }

    [System.Serializable]
    public class EAVResults
    {
        public List<EAVResult> Results = new List<EAVResult>();

        public void Add(EAVResult result)
        {
            // Replaces any result with the same Level, then keeps the list sorted by Level. When
            // no match exists, Remove receives null and removes nothing.
            var existing = Results.FirstOrDefault(x => x.Level == result.Level);
            Results.Remove(existing);
            Results.Add(result);

            Results.SortBy(x => x.Level);
        }
    }

    /// <summary>
    /// Logs how an arrived event compares with its definition's limits, and does nothing when there
    /// is no prediction.
    /// </summary>
    public void PrintArrivedEventBalance(EventLogic el, EventPrediction incomingPrediction)
    {
        if (incomingPrediction is null)
            return;

        EventDefinition def = el.eventDefinition;
        float baseAV = el.TotalActionValue;
        // The magnitude of the total action value is what gets range-checked, so a negative total
        // counts by its size.
        float minAV = Mathf.Abs(el.TotalActionValue);


        int dangerAV = incomingPrediction.saveData.ArrivalDanger;
        int threatAV = incomingPrediction.saveData.ArrivalStrength;

        Debug.LogWarning($"Action Value for {def.name}: {baseAV}  Threat: {threatAV} Danger: {dangerAV}  vs   Event range Threat {def.MinStrength} - {def.MaxStrength}   Danger {def.MinDangerStrength} - {def.MaxDangerStrength}");

        if (dangerAV < def.MinDangerStrength)
        {
            Debug.LogError($"DANGER TOO LOW! {dangerAV} < {def.MinDangerStrength}");
        }
        else if (dangerAV > def.MaxDangerStrength)
        {
            Debug.LogError($"DANGER TOO HIGH! {dangerAV} > {def.MaxDangerStrength}");
        }

        // The action-value magnitude, like the predicted danger, is checked against the
        // danger-strength range. The strength bounds appear only in the warning above.
        if (minAV < def.MinDangerStrength)
        {
            Debug.LogError($"AV TOO LOW! {minAV} < {def.MinDangerStrength}");
        }
        else if (minAV > def.MaxDangerStrength)
        {
            Debug.LogError($"AV TOO HIGH! {minAV} > {def.MaxDangerStrength}");
        }

        if (incomingPrediction.IsLucky() == false)
        {
            int actionsTo50 = dangerAV * 1; // 1 action per enemy * nTargets (assuming all weak and 1 pip per enemy)
            // Full coverage adds the threat, scaled by the battle handler's multiplier, to the
            // danger count. Example: danger 4, threat 2 and multiplier 3 give 4 actions for 50%
            // and 10 for 100%.
            int actionsTo100 = dangerAV + PredictionBattleHandler.THREAT_DIFF_MULTIPLIER * threatAV;
            Debug.LogWarning($"Actions to get 50% for that danger: {actionsTo50}.   100%: {actionsTo100}");
        }
    }

    #endregion

    #region ActionValue

    /// <summary>
    /// Each print helper joins the name and action value of every definition of one kind, one line
    /// each, and logs the result as an error.
    /// </summary>
    [ContextMenu("Print CSS AV")]
    public void PrintActionValues_CSS()
    {
        string s = "";
        foreach (var def in DefinitionsHelper.GetAllDefinitions<CreatureSpecialStateDefinition>())
        {
            s += "\n" + def.name + ": " + def.ActionValue.ToString();
        }

        Debug.LogError("========== CSS ========\n" + s + "\n\n");
    }

    [ContextMenu("Print BSS AV")]
    public void PrintActionValues_BSS()
    {
        string s = "";
        foreach (var def in DefinitionsHelper.GetAllDefinitions<BuildingSpecialStateDefinition>())
        {
            s += "\n" + def.name + ": " + def.ActionValue.ToString();
        }

        Debug.LogError("========== BSS ========\n" + s + "\n\n");
    }

    [ContextMenu("Print Building AV")]
    public void PrintActionValues_Building()
    {
        string s = "";
        foreach (var def in DefinitionsHelper.GetAllDefinitions<BuildingDefinition>())
        {
            s += "\n" + def.name + ": " + def.ActionValue.ToString();
        }

        Debug.LogError("========== BUILDINGS ========\n" + s + "\n\n");
    }

    [ContextMenu("Print Terrain AV")]
    public void PrintActionValues_Terrain()
    {
        string s = "";
        foreach (var def in DefinitionsHelper.GetAllDefinitions<TerrainDefinition>())
        {
            s += "\n" + def.name + ": " + def.ActionValue.ToString();
        }

        Debug.LogError("========== TERRAINS ========\n" + s + "\n\n");
    }

    [ContextMenu("Print Resource AV")]
    public void PrintActionValues_Resource()
    {
        string s = "";
        foreach (var def in DefinitionsHelper.GetAllDefinitions<ResourceType>())
        {
            s += "\n" + def.name + ": " + def.ActionValue.ToString();
        }

        Debug.LogError("========== RESOURCES ========\n" + s + "\n\n");
    }

    #endregion

    #region Log turn recap

    /// <summary>
    /// The headers and both row lists are static, so recorded rows persist across calls and
    /// instances for as long as static state lives. rows and rowSpeeds grow together, one entry per
    /// call, and share indexes.
    /// </summary>
    static readonly string[] headers = new string[] { "Turn", "Flow", "Pips", "Actions", "Science", "Food", "Wood", "Gems" };
    static List<List<string>> rows = new List<List<string>>();
    static List<GameSpeedChoice> rowSpeeds = new List<GameSpeedChoice>();

    /// <summary>
    /// Appends a row for the current turn, then rebuilds and logs the CSV of all rows recorded so
    /// far.
    /// </summary>
    public void PrintTurnRecap()
    {
        int currentTurn = Game.CurrentTurn;
        int pips = Game.I.pipsHandler.NAliveAdultPips;
        EventDefinition eventDef = Game.I.eventController.GetTodayEvent();

        // Values are added in header order. So "Flow" holds today's event name, "Pips" the count
        // of alive adult pips, "Actions" the per-pip details and "Science" the research progress.
        List<string> newRow = new List<string>();
        newRow.Add(currentTurn.ToString());
        newRow.Add(eventDef != null ? eventDef.name : "");
        newRow.Add(pips.ToString());

        // Pips
        {
            // Pips work actions, who free, whos busy

            var allPips = Game.I.pipsHandler.GetAllPips();
            string pipStr = "";

            for (int i = 0; i < allPips.Count; i++)
            {
                var pip = allPips[i];
                // Each pip line reads: index from 1, job name for professionals, "free" or the
                // work action, the working building with its outputs when it will produce next
                // turn, and only the first special state with its remaining turns.
                string s = $"{i+1}";

                if (pip.IsProfessional)
                    s += " " + pip.jobDefinition.name;

                s+= " "+ (pip.Free ? "free " : pip.workAction.ToString());
                if (pip.HasWorkingBuilding())
                {
                    s += " " + pip.WorkingBuilding.definition.name;
                    if (pip.WorkingBuilding.WillProduceNextTurn())
                    {
                        s += " " + pip.WorkingBuilding.outputResources.Select(x=>$"{x.type.name} +{x.max}").ToJoinedString();
                    }
                }

                if (pip.HasAnySpecialState())
                {
                    s += $" {pip.specialStates[0].cssDef.name}({pip.specialStates[0].RemainingTurns})";
                }

                pipStr += s;
                // Adds a newline only between pips, so the cell has no trailing line break.
                if (i < allPips.Count - 1)
                {
                    pipStr += "\n";
                }
            }

            newRow.Add(pipStr);
        }

        // Actions
        {
            var currentResearchingBuilding = Game.I.researchHandler.GetCurrentResearchingBuilding();
            // Shows the current and needed research points, such as "Name 12/40", or an empty cell
            // when nothing is being researched.
            newRow.Add(currentResearchingBuilding != null ? $"{currentResearchingBuilding.name} {Game.I.researchHandler.CurrentPoints}/{currentResearchingBuilding.GetNeededResearchPoints()}" : "");
        }


        int f = Game.I.resourcesHandler.GetTotalValueForTrait(Game.I.resourcesHandler.GetTraitByName("FoodBasic"));
        newRow.Add(f.ToString());

        int w = Game.I.resourcesHandler.GetTotalValueFor(Game.I.resourcesHandler.GetResourceTypeByName("Wood"));
        newRow.Add(w.ToString());

        // Add all enabled gems balances
        {
            string gemsString = "";

            // Adds one line per enabled balance, giving the lowering gem total against the rising
            // gem total. Disabled balances are left out.
            foreach (var balance in Game.I.scalesHandler.AllBalances)
            {
                if (balance.saveData.Enabled)
                {
                    int lowering = Game.I.resourcesHandler.GetTotalValueFor(balance.scale.GetGemForLowering());
                    int rising = Game.I.resourcesHandler.GetTotalValueFor(balance.scale.GetGemForRising());
                    gemsString += $"{balance.scale.name} {lowering} VS {rising}\n";
                }
            }

            newRow.Add(gemsString);
        }

        rows.Add(newRow);
        rowSpeeds.Add(Game.I.gameSpeedHandler.CurrentSpeedChoice);

        // An array of nulls: each null formats as an empty quoted cell, so a padding row has one
        // empty field per header.
        string[] totallySkipped = new string[headers.Length];
        {
            string csv = "";
            // Every cell is wrapped in double quotes, so the multi-line pip and gem cells stay in
            // one field.
            csv += headers.Select(x=>$"\"{x}\"").ToJoinedString(separator: ",") + "\n";
            for (int i = 0; i < rows.Count; i++)
            {
                csv += rows[i].Select(x => $"\"{x}\"").ToJoinedString(separator: ",") + "\n";

                // After each row, FASTEST adds three empty rows, FAST adds one and other speeds
                // add none. Example: rows recorded at FAST then NORMAL give header, row, blank,
                // row.
                switch (rowSpeeds[i])
                {
                    case GameSpeedChoice.FASTEST:
                        csv += totallySkipped.Select(x => $"\"{x}\"").ToJoinedString(separator: ",") + "\n";
                        csv += totallySkipped.Select(x => $"\"{x}\"").ToJoinedString(separator: ",") + "\n";
                        csv += totallySkipped.Select(x => $"\"{x}\"").ToJoinedString(separator: ",") + "\n";
                        break;
                    case GameSpeedChoice.FAST:
                        csv += totallySkipped.Select(x => $"\"{x}\"").ToJoinedString(separator: ",") + "\n";
                        break;
                    default:
                        break;
                }
            }

            Debug.Log(csv);
        }
    }
    #endregion
}
