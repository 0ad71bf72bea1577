using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The player's placing of a building: a type is chosen in the building menu (choosing building), then a
// definition, then a terrain (choosing position) where a planning building follows the cursor; confirming
// places it (Building.ConfirmPlacementAction, which starts its build action). It also keeps which terrains
// the roads reach: each present road post reaches the terrains within its road distance over walkable ground.
[DefaultExecutionOrder(-1)] // a back that cancels the placing is read before ClickAnywhereActions opens the pause menu on it
public class BuildingPlacementHandler : MonoBehaviour
{
    public class PostData
    {
        public MapTerrain postTerrain; // the closest post reaching the cell
        public int nReachedPosts;      // how many posts reach it
        public int distance;           // steps from the closest post
    }

    private enum Phase { None, ChoosingBuilding, ChoosingPosition }

    public static bool PAVEMENT_MERGE_BUILD = true; // the pavement a building needs is laid with it (cost and turns merged)
    public static bool CLICK_INSTEAD_OF_HOVER => MapTerrain.CLICK_INSTEAD_OF_HOVER;
    public static int SkipFrameDuringInteractions; // frames left during which a click on the map is not taken

    public bool BATCH_PLACEMENT; // many buildings placed by code: distances are only recomputed when forced

    public GridInputFocusGroup focusGroup;
    public GameElement TerrainSelection_Selected;
    public GameElement CreatureSelection_Selected;

    public MapTerrain hoveredTerrain;
    public MapTerrain planningTerrain;
    public MapTerrain selectedTerrain;
    public Dictionary<Cell, PostData> roadReachable = new Dictionary<Cell, PostData>();
    private Dictionary<Cell, PostData> reachWithoutPlanned = new Dictionary<Cell, PostData>(); // the roads less the planning building's

    public BuildingDefinition SelectedDefinition { get; private set; }
    public Building CurrentBuilding { get; private set; }

    private Phase phase = Phase.None;
    private bool forcedPlacement; // cannot be cancelled, and is built at once
    private bool prepared;        // CurrentBuilding is a planning building this handler put on planningTerrain
    private readonly List<(Building, MapTerrain, int, int)> lastPosts = new List<(Building, MapTerrain, int, int)>();
    private bool computedOnce;

    public void Initialise(BuildingsHandler buildingsHandler, ResearchHandler researchHandler)
    {
        if (focusGroup == null)
        {
            focusGroup = Game.I.grid.GridFocusGroup;
        }
        Game.I.buildingViewer.Initialise(buildingsHandler, researchHandler, this);
        ResetSelections();
    }

    private void Update()
    {
        if (SkipFrameDuringInteractions > 0)
        {
            SkipFrameDuringInteractions--;
        }
        if (IsChoosingPosition() && !forcedPlacement && StaticInput.InputDown(GameInput.back))
        {
            HideAndDeselect();
            ClickAnywhereActions.hasClosedSomething = true;
        }
    }

    #region Phases
    public bool IsChoosingBuilding() => phase == Phase.ChoosingBuilding;
    public bool IsChoosingPosition() => phase == Phase.ChoosingPosition;

    // Placing, or the building just placed still playing its placement
    public bool IsCurrentlyBuilding() => IsChoosingPosition()
        || (CurrentBuilding != null && CurrentBuilding.isAnimatingAction && CurrentBuilding.IsState(BuildingState.Planning));

    public void EnterPhaseChoosingBuilding()
    {
        if (IsChoosingPosition())
        {
            UnprepareCurrent();
            planningTerrain = null;
            SelectedDefinition = null;
            Game.I.mapController.ClearSelections();
            ClearAllInnerTraits();
        }
        phase = Phase.ChoosingBuilding;
    }

    public void SelectBuilding(BuildingDefinition def, bool forced = false)
    {
        if (def == null)
        {
            return;
        }
        UnprepareCurrent();
        planningTerrain = null;
        SelectedDefinition = def;
        forcedPlacement = forced;
        phase = Phase.ChoosingPosition;

        ShowBuildability(def);
        if (hoveredTerrain != null)
        {
            SwitchPlanningTerrain(hoveredTerrain);
        }
        else
        {
            RefreshBorders(false);
        }
    }

    // With a controller the grid takes the focus once a building is chosen, on the terrain the menu was opened for
    public void RefreshPostBuildingChoice()
    {
        MapTerrain t = hoveredTerrain != null ? hoveredTerrain : selectedTerrain;
        Focus(t);
        if (t != null && IsChoosingPosition())
        {
            SwitchPlanningTerrain(t);
        }
    }

    public void HideAndDeselect(bool refocusGrid = true)
    {
        if (forcedPlacement && IsChoosingPosition())
        {
            return;
        }
        bool wasPlacing = IsChoosingPosition();
        UnprepareCurrent();
        planningTerrain = null;
        SelectedDefinition = null;
        selectedTerrain = null;
        forcedPlacement = false;
        phase = Phase.None;

        Game.I.buildingViewer.Close();
        Game.I.buildingInfo.HideAndDeselect();
        if (wasPlacing)
        {
            Game.I.mapController.ClearSelections();
            ClearAllInnerTraits();
            RefreshBorders(false);
        }
        if (refocusGrid && StaticInput.CurrentInputSystem == InputSystem.Controller && Game.I.IsPlayTime())
        {
            Focus(hoveredTerrain);
        }
    }

    public void ResetIt()
    {
        phase = Phase.None;
        SelectedDefinition = null;
        CurrentBuilding = null;
        hoveredTerrain = null;
        planningTerrain = null;
        selectedTerrain = null;
        forcedPlacement = false;
        prepared = false;
        BATCH_PLACEMENT = false;
        SkipFrameDuringInteractions = 0;
        roadReachable.Clear();
        reachWithoutPlanned = roadReachable;
        lastPosts.Clear();
        computedOnce = false;
        ResetSelections();
    }

    // The selection marks leave what they were put on (a creature being destroyed takes its children along)
    public void ResetSelections()
    {
        foreach (var mark in new[] { TerrainSelection_Selected, CreatureSelection_Selected })
        {
            if (mark != null)
            {
                mark.tr.AssignParent(transform);
                mark.SetActive(false);
            }
        }
    }

    public void Focus(MapTerrain terrain)
    {
        if (focusGroup != null)
        {
            StaticInput.ForceInGameStartFocusOn(focusGroup, terrain);
        }
    }

    public void RefreshRadialMenuForCreature()
    {
        var menu = Game.I.buildingActionMenu;
        Creature creature = menu.TargetCreature;
        if (creature != null)
        {
            menu.SetTarget(null);
            menu.SetTarget(creature);
        }
    }
    #endregion

    #region Terrains
    public void EnterTerrain(MapTerrain terrain)
    {
        hoveredTerrain = terrain;
        if (IsChoosingPosition())
        {
            SwitchPlanningTerrain(terrain);
        }
    }

    public void ExitTerrain(MapTerrain terrain)
    {
        if (hoveredTerrain == terrain)
        {
            hoveredTerrain = null;
        }
        if (IsChoosingPosition() && planningTerrain == terrain)
        {
            UnprepareCurrent();
            terrain.SetGoodness(TerrainSelectionState.None);
            planningTerrain = null;
            ClearAllInnerTraits();
            RefreshBorders(false);
        }
    }

    // A click on a free terrain outside of a placement opens the building menu for it
    public void SelectTerrain(MapTerrain terrain)
    {
        if (IsChoosingPosition())
        {
            return;
        }
        selectedTerrain = terrain;
        var viewer = Game.I.buildingViewer;
        if (viewer.CanShowAt(terrain))
        {
            viewer.ShowOnTerrain(terrain);
        }
    }

    public void SwitchPlanningTerrain(MapTerrain terrain)
    {
        if (terrain == null || planningTerrain == terrain)
        {
            return;
        }
        if (planningTerrain != null)
        {
            UnprepareCurrent();
            planningTerrain.SetGoodness(TerrainSelectionState.None);
        }
        planningTerrain = terrain;
        if (SelectedDefinition != null && terrain.CanBuildHere_Something())
        {
            PrepareBuildingOnTerrain(terrain, SelectedDefinition);
            prepared = true;
        }
        else
        {
            ClearAllInnerTraits();
            RefreshBorders(false);
        }
        bool good = CanBuildOnCurrentTerrain() || UpgradedOn(terrain) != null;
        terrain.SetGoodness(good ? TerrainSelectionState.Good : TerrainSelectionState.Bad);
    }

    // The built building on the terrain that the chosen definition upgrades (an upgrade is placed on its base), if any
    private Building UpgradedOn(MapTerrain terrain)
    {
        Building b = terrain.Building;
        return SelectedDefinition != null && b != null && b.IsBuilt && SelectedDefinition.IsUpgradeOf(b.definition) ? b : null;
    }

    // The base performs the upgrade action (Action_Upgrade: the cost and turns the upgrade adds), which replaces it by the
    // upgrade once done
    private void TryUpgrade(Building upgraded)
    {
        ActionLogic upgrade = upgraded.ActionLogicFor(WorkAction.Upgrade);
        upgraded.actionBuildingDef = SelectedDefinition;
        if (!upgrade.SupportsAction(true) || !upgrade.TryPerform(true))
        {
            upgraded.actionBuildingDef = null;
            Game.I.audioController.Play("ui_error");
            return;
        }
        HideAndDeselect();
    }

    // A planning building of def on the terrain (also used to show an upgrade in place of the hidden building)
    public void PrepareBuildingOnTerrain(MapTerrain terrain, BuildingDefinition def)
    {
        planningTerrain = terrain;
        CurrentBuilding = terrain.ActionPrepareHouse(def);
        def.ShowTraitsOnMap(terrain);
        RefreshBorders(false);
    }

    private void UnprepareCurrent()
    {
        if (prepared && planningTerrain != null && CurrentBuilding != null
            && planningTerrain.Building == CurrentBuilding && CurrentBuilding.IsState(BuildingState.Planning))
        {
            planningTerrain.UnprepareBuilding();
            CurrentBuilding = null;
        }
        prepared = false;
    }

    public bool CanBuildOnCurrentTerrain()
    {
        if (planningTerrain == null || CurrentBuilding == null || !prepared || CurrentBuilding.terrain != planningTerrain)
        {
            return false;
        }
        // the planned building does not reach itself: others must reach its terrain
        return CurrentBuilding.CanBuildOnCurrentTerrain() && reachWithoutPlanned.ContainsKey(planningTerrain.cell);
    }

    public bool CanBuildBuildingOn(BuildingDefinition def, MapTerrain terrain, out bool isFree, out bool isBuildable,
        out bool isReachable, out bool fulfillsRequirements)
    {
        isFree = !terrain.HasBuilding();
        isBuildable = terrain.IsDefBuildableOn(def);
        isReachable = CanBeReachedWithRoad(terrain);
        float output = def.GetOutputResourcesValue(terrain, out fulfillsRequirements);
        bool outputOk = GConfig.I.canBuildWithZeroOutput || !def.HasAnyOutputResources() || output > 0;
        return isFree && isBuildable && outputOk;
    }

    public void TryConfirmPosition()
    {
        if (!IsChoosingPosition() || planningTerrain == null)
        {
            return;
        }
        Building upgraded = UpgradedOn(planningTerrain);
        if (upgraded != null)
        {
            TryUpgrade(upgraded);
            return;
        }
        if (!CanBuildOnCurrentTerrain())
        {
            Game.I.audioController.Play("ui_error");
            return;
        }

        Building building = CurrentBuilding;
        bool instant = forcedPlacement;
        bool multi = !forcedPlacement && AdvancedInteractionHandler.AdvancedActionOn;
        prepared = false;
        planningTerrain = null;
        if (!multi)
        {
            phase = Phase.None;
            SelectedDefinition = null;
            selectedTerrain = null;
            forcedPlacement = false;
            Game.I.buildingViewer.Close();
        }
        building.ConfirmPlacementAction(instant, multi);
    }

    private void ShowBuildability(BuildingDefinition def)
    {
        foreach (MapTerrain t in Game.I.mapController.GetAllInnerTerrains())
        {
            var state = TerrainSelectionState.None;
            if (UpgradedOn(t) != null)
            {
                state = TerrainSelectionState.Upgrade;
            }
            else if (t.CanBuildHere_Something())
            {
                state = TerrainSelectionState.Unbuildable;
                if (t.IsDefBuildableOn(def))
                {
                    state = def.HasAnyOutputResources() && def.GetOutputResourcesValue(t, out _) > 0
                        ? TerrainSelectionState.BuildableGood : TerrainSelectionState.Buildable;
                }
            }
            t.SetBuildability(state);
        }
    }

    public void ClearAllInnerTraits()
    {
        foreach (MapTerrain t in Game.I.mapController.GetAllInnerTerrains())
        {
            t.ClearBuildingTraits();
            t.SetGoodness(TerrainSelectionState.None);
        }
    }
    #endregion

    #region Roads
    public void RefreshBorders(bool forceRecompute = true)
    {
        RecomputeDistances(forceRecompute);
        Game.I.mapController.RefreshReachableBorders(Game.I.isPerformingFirstPlacement);
    }

    // showNotReachable: while placing, marks on each terrain whether the roads reach it
    public void RecomputeDistances(bool forceRecompute = true, bool showNotReachable = true)
    {
        if (BATCH_PLACEMENT && !forceRecompute)
        {
            return;
        }
        var posts = RoadPosts(null);
        var signature = posts.ConvertAll(b => (b, b.terrain, b.definition.ActualRoadDistance, b.definition.ActualRoadDistanceWater));
        if (forceRecompute || !computedOnce || !signature.SequenceEqual(lastPosts))
        {
            lastPosts.Clear();
            lastPosts.AddRange(signature);
            computedOnce = true;
            roadReachable = ComputeReach(posts);
        }
        // the planning building changes with the posts unchanged (the camp just placed, then a healer chosen)
        reachWithoutPlanned = posts.Contains(CurrentBuilding) ? ComputeReach(posts.FindAll(b => b != CurrentBuilding)) : roadReachable;
        if (showNotReachable && IsChoosingPosition())
        {
            foreach (MapTerrain t in Game.I.mapController.GetAllInnerTerrains())
            {
                t.SetReachable(roadReachable.ContainsKey(t.cell));
            }
        }
    }

    public bool CanBeReachedWithRoad(MapTerrain terrain)
    {
        return terrain != null && terrain.cell != null && roadReachable.ContainsKey(terrain.cell);
    }

    public bool CanBeReachedWithRoad(Building building)
    {
        return CanBeReachedWithRoad(building.terrain);
    }

    // Whether the building would still be reached without the excluded one
    public bool CanBeReachedWithRoad(Building building, Building excluded)
    {
        return building.terrain != null && ComputeReach(excluded).ContainsKey(building.terrain.cell);
    }

    // Whether a post on startingTerrain with roadDistance reaches terrain; data: how the roads reach it now
    public bool CanBeReachedWithRoad(out PostData data, MapTerrain terrain, MapTerrain startingTerrain, int roadDistance)
    {
        roadReachable.TryGetValue(terrain.cell, out data);
        bool reached = false;
        Flood(startingTerrain, roadDistance, 0, (c, d) => reached |= c == terrain.cell);
        return reached;
    }

    private List<Building> RoadPosts(Building excluded)
    {
        var posts = new List<Building>();
        var all = Game.I.buildingsHandler.currentBuildings;
        if (all != null)
        {
            foreach (Building b in all)
            {
                if (b != null && b != excluded && b.definition.IsRoadPost && b.terrain != null && b.CountsForReachability())
                {
                    posts.Add(b);
                }
            }
        }
        // the last placed building counts while it stands on its terrain (a cleared game's is gone from it)
        if (CurrentBuilding != null && CurrentBuilding != excluded && !posts.Contains(CurrentBuilding) && CurrentBuilding.terrain != null
            && CurrentBuilding.terrain.Building == CurrentBuilding && CurrentBuilding.definition.IsRoadPost && CurrentBuilding.CountsForReachability())
        {
            posts.Add(CurrentBuilding);
        }
        return posts;
    }

    private Dictionary<Cell, PostData> ComputeReach(Building excluded) => ComputeReach(RoadPosts(excluded));

    // With no post yet (a new map, the first placement) the ground joined to where the elder stands is reached, or to the
    // map's centre before he comes (a lake through the centre may part it from the elder's side)
    private Dictionary<Cell, PostData> ComputeReach(List<Building> posts)
    {
        var result = new Dictionary<Cell, PostData>();
        void Reach(MapTerrain postTerrain, Cell c, int d)
        {
            if (!result.TryGetValue(c, out PostData pd))
            {
                result[c] = pd = new PostData { postTerrain = postTerrain, distance = d };
            }
            else if (d < pd.distance)
            {
                pd.distance = d;
                pd.postTerrain = postTerrain;
            }
            pd.nReachedPosts++;
        }

        if (posts.Count == 0)
        {
            Elder elder = Game.I.elder;
            MapTerrain start = elder != null ? Game.I.mapController.GetTerrain((Vector2)elder.GetVillagePos()) : null;
            start = start ?? Game.I.mapController.GetTerrain(Grid.GRID_SIZE_X / 2, Grid.GRID_SIZE_Y / 2);
            Flood(start, int.MaxValue, 0, (c, d) => Reach(null, c, d));
        }
        foreach (Building post in posts)
        {
            var def = post.definition;
            Flood(post.terrain, def.ActualRoadDistance, def.ActualRoadDistanceWater, (c, d) => Reach(post.terrain, c, d));
        }
        return result;
    }

    // Steps from start to the side neighbours, going on from walkable terrains (and water within waterRange)
    private static void Flood(MapTerrain start, int range, int waterRange, System.Action<Cell, int> reached)
    {
        if (start == null)
        {
            return;
        }
        var grid = Game.I.grid;
        var map = Game.I.mapController;
        var dist = new Dictionary<Cell, int> { { start.cell, 0 } };
        var frontier = new Queue<MapTerrain>();
        frontier.Enqueue(start);
        reached(start.cell, 0);
        while (frontier.Count > 0)
        {
            MapTerrain t = frontier.Dequeue();
            int d = dist[t.cell];
            if (d >= range || (t != start && !t.IsWalkable() && !(t.Watery && d < waterRange)))
            {
                continue;
            }
            foreach (Cell n in grid.GetNeighbours(t.cell))
            {
                MapTerrain nt = map.GetTerrain(n);
                if (nt == null || dist.ContainsKey(nt.cell))
                {
                    continue;
                }
                dist[nt.cell] = d + 1;
                reached(nt.cell, d + 1);
                frontier.Enqueue(nt);
            }
        }
    }
    #endregion
}
