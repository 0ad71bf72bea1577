/*
 * Defines action logic for untraining professions and for upgrading a building in place, a helper
 * that classifies build-like work actions, and the serializable choice and save data a building
 * carries. Each ActionLogic subclass uses SupportsAction to decide whether the action is offered,
 * _TryPerform to start it and _CompletePerform to apply its effect when it finishes. The upgrade
 * flow stores the target definition in building.actionBuildingDef and charges only the cost
 * difference from the current definition. On completion it rebuilds the new definition on the same
 * terrain and carries over residents, placed-inside creatures, dynamic traits and special states.
 * ActionChoice pairs a WorkAction with a param, remaining turns and a pause flag, and
 * BuildingSaveData embeds one.
 */
using Cat;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Building-side untrain, offered only when the config flag is on and the building is a built
/// professional building.
/// </summary>
public class Action_UntrainProfession : ActionLogic
{
    public override bool SupportsAction(bool pop = false)
    {
        if (!base.SupportsAction(pop))
        {
            return false;
        }
        if (!GConfig.I.EnableUntrainInBuildings)
        {
            return false;
        }
        if (!building.IsBuilt)
        {
            return false;
        }
        if (!building.IsProfessionalBuilding())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Always succeeds; the untraining itself happens in _CompletePerform.
    /// </summary>
    public override bool _TryPerform(bool pop = false)
    {
        return true;
    }
    public override bool CanPipPerformActionInBuilding(Pipo pipo)
    {
        // A pip qualifies only if it is not a VIP, is professional and the building accepts it for
        // Use work.
        return !pipo.IsVip && pipo.IsProfessional && building.CanWorkHere(pipo, WorkAction.Use);
    }

    /// <summary>
    /// Treats the first entry of targetCreatures as the Pipo to untrain, and calls
    /// UntrainProfession directly.
    /// </summary>
    protected override void _CompletePerform(Building b)
    {
        ((Pipo)b.targetCreatures[0]).UntrainProfession();
    }
}

/// <summary>
/// Creature-side untrain: the checks run on the creature itself and reject non-Pipo, dead, VIP or
/// non-professional creatures.
/// </summary>
public class Action_UntrainProfession_Creature : ActionLogic
{
    public override bool SupportsAction(bool pop = false)
    {
        if (!base.SupportsAction(pop))
        {
            return false;
        }
        Pipo pipo = creature as Pipo;
        if (pipo == null)
        {
            return false;
        }
        if (pipo.IsDead())
        {
            return false;
        }
        if (pipo.IsVip)
        {
            return false;
        }
        if (!pipo.IsProfessional)
        {
            return false;
        }
        return true;
    }

    public override bool _TryPerform(bool pop = false)
    {
        return true;
    }

    /// <summary>
    /// Calls TryUntrainProfession, unlike the building variant, which calls UntrainProfession.
    /// </summary>
    protected override void _CompletePerform(Building b)
    {
        (creature as Pipo).TryUntrainProfession();
    }
}

public class Action_Upgrade : ActionLogic
{
    /// <summary>
    /// When set, ShownAmongSideActions can offer the upgrade even while it is not assigned.
    /// </summary>
    public static bool ALLOW_UPGRADE_WITH_SIDE_ACTION;

    /// <summary>
    /// Target definition found by ShownAmongSideActions, used by _TryPerform, and cleared by
    /// Rollback and on completion.
    /// </summary>
    private BuildingDefinition upgradeDefined;

    /// <summary>
    /// Rolling back mid-action is allowed only while pausing actions is disabled.
    /// </summary>
    public override bool CanRollbackMidAction => !ALLOW_PAUSING_ACTIONS;

    /// <summary>
    /// Reading this property has a side effect: it stores the first known upgrade it finds in
    /// upgradeDefined.
    /// </summary>
    public override bool ShownAmongSideActions
    {
        get
        {
            if (IsAssigned)
                return true;

            if (ALLOW_UPGRADE_WITH_SIDE_ACTION)
            {
                if(ObjectUtils.IsNull(building))
                    return false;

                // The chain order decides which upgrade is picked: the first entry that differs
                // from the current definition, upgrades it and is researched wins.
                var bdefs = building.definition.RecursiveGetWholeUpgradeChain_Fast();
                foreach (var item in bdefs)
                {
                    if (item != building.definition && item.IsUpgradeOf(building.definition) && Game.I.researchHandler.HasKnowledgeOf(item))
                    {
                        Cat.Debug.LogError($"WE CAN UPGRADE {building.name} TO {item.name}");
                        upgradeDefined = item;
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Falls back to the current definition's full build cost and stage count when no target
    /// definition is set.
    /// </summary>
    public override ActionCost Cost(bool withAdditionalCosts = true)
    {
        ActionCost c = new ActionCost();
        if (building.actionBuildingDef == null)
        {
            UnityEngine.Debug.LogError("Building trying to get an upgrade with NULL upgradingToBuildingDef!!!");
            c.Turns = building.definition.MaxBuildingStages;
            c.Resources = new List<Resource>();
            c.Resources.AddRange(building.definition.buildCost);
            return c;
        }

        // Each resource in the new cost is charged its max minus the old definition's max for the
        // same type, e.g. 10 wood new and 4 wood old gives 6 wood. Types missing from the old cost
        // are charged in full, and old-only types are ignored.
        List<Resource> reses = new List<Resource>();
        for (int i = 0; i < building.actionBuildingDef.buildCost.Count; i++)
        {
            Resource res = building.actionBuildingDef.buildCost[i];
            Resource newRes = Resource.Copy(res);
            newRes.SetToMaximum();
            Resource oldRes = building.definition.buildCost.FirstOrDefault((Resource x) => x.type == res.type);
            if (oldRes != null)
            {
                int costForOld = oldRes.max;
                newRes.ForceTo(newRes.max-costForOld);
            }
            reses.Add(newRes);
        }
        c.Resources = reses;
        // Turns are the new stage count minus the building's current max stage, e.g. 5 - 3 = 2.
        int maxTurns = building.actionBuildingDef.MaxBuildingStages - building.MaxBuildingStage;
        c.Turns = maxTurns;

        // If pavement merging is on, the target can auto-build pavement and the terrain cannot
        // take it without pavement, the pavement task's cost and stages are added.
        if (withAdditionalCosts && BuildingPlacementHandler.PAVEMENT_MERGE_BUILD && building.actionBuildingDef.CanAutoBuildPavement)
        {
            BuildingDefinition actionBuildingDef = building.actionBuildingDef;
            if (!actionBuildingDef.buildableTrait.CanBuildOn_IgnorePavements(building.terrain))
            {
                BuildingDefinition pavementTask = actionBuildingDef.buildableTrait.Task;
                if (pavementTask != null)
                {
                    // Merges into c.Resources itself, which is passed as both input and output.
                    Resource.Merge(c.Resources, pavementTask.buildCost, c.Resources);
                    c.Turns += pavementTask.MaxBuildingStages;
                }
            }
        }
        return c;
    }

    public override bool SupportsAction(bool pop = false)
    {
        if (!base.SupportsAction(pop))
        {
            return false;
        }
        if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked("BuildingUpgrades"))
        {
            return false;
        }
        // The null check must come before IsBuilt reads the building.
        if(ObjectUtils.IsNull(building))
        {
            return false;
        }
        if (!building.IsBuilt)
        {
            return false;
        }
        if (!CouldPerform(pop))
        {
            return false;
        }
        return true;
    }

    public override bool CouldPerform(bool pop = false)
    {
        if (!base.CouldPerform(pop))
        {
            return false;
        }
        // Upgrades are never performable in the tutorial scene.
        if (Config.IN_TUTORIAL_SCENE)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Acts only when a target was found and the terrain is not already hiding a building, so a
    /// repeated call does not hide or prepare twice; it always reports success.
    /// </summary>
    public override bool _TryPerform(bool pop = false)
    {
        if(upgradeDefined != null && !building.terrain.HasHiddenBuilding)
        {
            building.actionBuildingDef = upgradeDefined;
            building.terrain.HideCurrentBuilding();
            Game.I.BuildingPlacementHandler.PrepareBuildingOnTerrain(building.terrain, upgradeDefined);
        }
        return true;
    }

    protected override void _StartPerform()
    {
    }

    /// <summary>
    /// Clears both places the target is stored, so a later Cost call falls back to the current
    /// definition.
    /// </summary>
    public override void Rollback()
    {
        base.Rollback();
        building.actionBuildingDef = null;
        upgradeDefined = null;
    }

    /// <summary>
    /// Takes a snapshot of the old building's state, clears the terrain, instantly builds the new
    /// definition and then restores the snapshot onto it.
    /// </summary>
    protected override void _CompletePerform(Building b)
    {
        MapTerrain terrain = b.terrain;
        BuildingDefinition newDef = b.actionBuildingDef;
        int offX = b.saveData.placeOffX;
        int offY = b.saveData.placeOffY;

        bool b_active = b.activated;

        bool oldIsDwelling = b.definition.IsDwelling();
        List<Creature> tmp_creatures = null;
        // These flags suppress status-change and homeless handling while residents are briefly
        // without a home; both are reset before traits are restored.
        BuildingsHandler.IGNORE_STATUS_CHANGES = true;
        BuildingsHandler.IGNORE_HOMELESS = true;
        if (oldIsDwelling)
        {
            // Residents are copied before RemoveAllFromHome empties the dwelling.
            BuildingDwelling bd = b as BuildingDwelling;
            tmp_creatures = new List<Creature>();
            tmp_creatures.AddRange(bd.GetCreatures());
            bd.RemoveAllFromHome();
        }
        DynamicTraits traits = terrain.Building.DynamicTraits;
        // Copied to an array so the list survives ClearBuilding.
        var placedIn = terrain.Building.PlacedInsideCreatures.ToArray();
        // defs[i] and lastingTurnsLeft[i] are parallel and are re-applied by index.
        List<int> lastingTurnsLeft = new List<int>();
        List<BuildingSpecialStateDefinition> defs = new List<BuildingSpecialStateDefinition>();
        foreach (BuildingSpecialStateLogic ss in terrain.Building.SSComponent.SpecialStates)
        {
            defs.Add(ss.bssDef);
            lastingTurnsLeft.Add(ss.LastingTurns);
        }
        // Cleared only after every piece of state has been captured.
        terrain.ClearBuilding();

        Building unpositioned = Game.I.buildingsHandler.InstantBuildBuilding(terrain, newDef, 1);
        if (oldIsDwelling)
        {
            // When the old building was a dwelling, the new one is cast to BuildingDwelling, and
            // its activation is restored only in this case.
            BuildingDwelling newBd = unpositioned as BuildingDwelling;
            for (int j = 0; j < tmp_creatures.Count; j++)
            {
                Creature item = tmp_creatures[j];
                newBd.SetAsHomeFor(item);
            }
            if (b_active)
            {
                newBd.Activate();
            }
        }
        if (placedIn != null && placedIn.Length > 0)
        {
            foreach (var item in placedIn)
            {
                unpositioned.AddPlacedInside(item);
            }
        }
        BuildingsHandler.IGNORE_HOMELESS = false;
        BuildingsHandler.IGNORE_STATUS_CHANGES = false;

        foreach (DynamicTraits.TraitPair item in traits.Pairs)
        {
            unpositioned.AddDynamicTrait(item.ptr);
        }
        for (int i = 0; i < defs.Count; i++)
        {
            BuildingSpecialStateDefinition ss2 = defs[i];
            unpositioned.AddSpecialState(ss2);
            // Special states resume with the turns they had left instead of starting fresh.
            unpositioned.GetSpecialState(ss2).ForceRemainingTurns(lastingTurnsLeft[i]);
        }

        // Restores the saved placement offsets so multi-tile buildings keep their position.
        terrain.RepositionBuilding(unpositioned, terrain.BuildingDefinition, offX, offY);
        upgradeDefined = null;
        // Runs after the ignore flags are cleared so unhoused creatures can be placed.
        Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes();
    }
}

public static class ActionUtils
{
    /// <summary>
    /// True for Build, Plant and Rebuild; false for every other action.
    /// </summary>
    public static bool IsBuildAction(this WorkAction action)
    {
        switch (action)
        {
            case WorkAction.Build:
            case WorkAction.Plant:
                return true;
        }
        return action == WorkAction.Rebuild;
    }
}

/// <summary>
/// Stores a generic choice from character action. 
/// This is NOT enough to define an action. The logic is defined in the ActionsHandler, but the param allows for more complex actions (e.g. CarryResource needs to know to which terrain it's bringing it)
/// </summary>
[System.Serializable]
public class ActionChoice
{
    /// <summary>
    /// Logs every AssignAction call when set.
    /// </summary>
    public static bool VERBOSE_ASSIGN_ACTIONS;
    /// <summary>
    /// Each action is defined by its logic in the ActionsHandler. A character is assigned an ActionChoice that tells the logic what to do and which terrain to do it in
    /// </summary>
    public WorkAction action;
    /// <summary>
    /// Interpreted by the action's logic, e.g. which terrain the action targets.
    /// </summary>
    public int param;
    public int remainingTurns;
    /// <summary>
    /// customIcon and ged are not serialized, so they are lost on save, and Icon then falls back to
    /// SpritesHandler.
    /// </summary>
    [NonSerialized]
    public Sprite customIcon;
    [NonSerialized]
    public GameElementDefinition ged;
    public bool paused;

    /// <summary>
    /// Builds a new assignment on every access.
    /// </summary>
    public ActionAssignment ActionAssignment => new ActionAssignment(action, param);

    public override string ToString()
    {
        return $"{action}_{param} ({remainingTurns} turns){(paused?" PAUSED":"")}";
    }

    /// <summary>
    /// Linear search over all ActionDefinitions; returns the first one matching action, or null if
    /// none matches.
    /// </summary>
    public ActionDefinition Definition
    {
        get
        {
            ActionDefinition ad = null;
            List<ActionDefinition> adef = DefinitionsHelper.GetAllDefinitions<ActionDefinition>();
            for (int i = 0; i < adef.Count; i++)
            {
                ActionDefinition at = adef[i];
                if (at.Action == action)
                {
                    ad = at;
                    break;
                }
            }
            return ad;
        }
    }

    public Sprite Icon
    {
        get
        {
            if (customIcon != null)
                return customIcon;
            return SpritesHandler.Instance.GetIcon(action);
        }
    }

    /// <summary>
    /// Resets everything except ged.
    /// </summary>
    public void ClearAction()
    {
        action = WorkAction.NONE;
        param = 0;
        customIcon = null;
        remainingTurns = 0;
        paused = false;
    }

    /// <summary>
    /// Also clears the pause flag; customIcon is left unchanged.
    /// </summary>
    public void AssignAction(WorkAction _action, int _param, GameElementDefinition _ged, int turnsRequired = 0)
    {
        if (VERBOSE_ASSIGN_ACTIONS)
        {
            UnityEngine.Debug.Log($"ASSIGN ACTION {_action} ged {_ged}");
        }
        action = _action;
        param = _param;
        ged = _ged;
        remainingTurns = turnsRequired;
        paused = false;
    }

    /// <summary>
    /// Returns true if it's doing an actual action
    /// </summary>
    public bool HasAction()
    {
        return action != WorkAction.NONE;
    }

    /// <summary>
    /// Returns true if it's doing a specific action that I'm asking about
    /// </summary>
    /// <param name="_action"></param>
    public bool HasAsCurrentAction(WorkAction _action)
    {
        return HasAction() && action == _action;
    }

    /// <summary>
    /// Returns true if it has an assignment for action that is available through building, with a param specific for some terrain, e.g. gathering strawberries from a strawberry plant
    /// </summary>
    public bool HasParametricAction()
    {
        // Additionally requires the buildings handler to know this action and param combination.
        return HasAction() && Game.I.buildingsHandler.HasAction(action, param);
    }

    /// <summary>
    /// Returns true if it's not a Use action. Any bonus assignment excluding a simple "use building" action
    /// </summary>
    public bool HasSpecialAction()
    {
        // Any assigned action other than Use counts as special.
        return HasAction() && action!=WorkAction.Use;
    }

    public void PauseAction()
    {
        paused = true;
    }
    public void ResumeAction()
    {
        paused = false;
    }
    public bool IsPaused()
    {
        return paused;
    }
}

[System.Serializable]
public class BuildingSaveData
{
    /// <summary>
    /// Initialized here so every save record carries a non-null choice.
    /// </summary>
    public ActionChoice actionChoice = new ActionChoice();
    public bool nolockWorker;
    [Tooltip("The offset (in tile units) of the building from the center terrain. Not centered for bigger size buildings, meaning it cannot start in 0 but 1 sometimes")]
    public int placeOffX;
    [Tooltip("The offset (in tile units) of the building from the center terrain. Not centered for bigger size buildings, meaning it cannot start in 0 but 1 sometimes")]
    public int placeOffY;
    public int UID;
    public int DefID;
    public int Cap;
    public int CurrentHitPoints;
    /// <summary>
    /// Creatures are stored by UID so the references can be resolved again after loading.
    /// </summary>
    public int[] PlacedInsideUIDs;
    public int[] TargetCreatureUIDs;
    public int makeChildCooldown;
}
