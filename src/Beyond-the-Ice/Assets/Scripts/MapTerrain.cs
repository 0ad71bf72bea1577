/*
 * Controls one map cell's ground. It owns the tile's layered sprites, props, pivots and spawned
 * creatures, the building standing on it plus one hidden building that can be swapped back, and
 * the click, hover and hold input that leads to building placement, action menus and cursors.
 * Terrain changes go through SetTerrainDefinition, whose coroutine calls ApplyDefinition. A base
 * definition replaces the whole terrain through ClearTerrain and PrepareDefinition. An addition
 * definition is stacked in additionalDefinitions, and RemoveAdditionalDef later peels it off,
 * reverting tile and details through the layers kept in defToLayers. Initialise must run first,
 * because it sets tr and ownPos, which positions and hit tests read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Pulse, PulseFocus, both AddTag overloads, RefreshSSEffects and RefreshFeedback do nothing here,
/// and HasTag always returns false, so tag and pulse calls made through the interfaces have no
/// effect on a terrain.
/// </summary>
public class MapTerrain : GameWorldElement, ITerrainSelectable, IGameplayElement, ISSTarget
{
    public const int LOW_ADDED_DEPTH = 4;
    /// <summary>
    /// Added to the depth that ChangeTileTo produced when LoadDetailSprites creates the low and
    /// high detail layers, so both detail layers sit at tile depth + 4.
    /// </summary>
    public const int DETAILS_ADDED_DEPTH = 4;

    public static bool ENABLE_DIRECT_AGEPEDIA_ACCESS_FOR_TERRAIN = false;
    private static bool USE_DRAG_AS_SECONDARY_ACTION = false;
    public static bool DEBUG_TERRAIN = false;
    public static bool CLICK_INSTEAD_OF_HOVER = false; // to enable/disable interaction based on hover, selection, or click
    public static bool ALWAYS_ACTION_MENU = false; // to enable/disable direct building placement menu opening
    public static float CENTER_Y_OFFSET = .1f;

    private static bool SPAWN_DETAILS = true;
    private static bool SPAWN_PROPS = true;
    private static bool SPAWN_ANIMATED_PROPS = true;
    private static bool SPAWN_CREATURES = true;
    public static bool couldForceActWithHold = false;

    private static int SEQUENCE;

    public static int CENTER_RND_OFFSET_X => GConfig.I.BuildingRndOffsetX;
    public static int CENTER_RND_OFFSET_Y => GConfig.I.BuildingRndOffsetY;

    
    /// <summary>
    /// Starting depth handed to ChangeTileTo. With CONTINUOUS_ALIGN_TO_VIEW it is -25 and each
    /// definition depth step is 5, otherwise -2000 and 100; a definition depth of 2 gives -35 or
    /// -2200.
    /// </summary>
    public static int BASE_TERRAIN_DEPTH => GameVisualElement.CONTINUOUS_ALIGN_TO_VIEW ? -25 : -2000;
    public static int DISTANCE_PER_DEPTH => GameVisualElement.CONTINUOUS_ALIGN_TO_VIEW ? 5 : 100;

    public override bool Alignable => false;

    [NonSerialized] public GameObject buildingPrefabGo;

    [NonSerialized] public Cell cell;
    public Cell Cell => cell;

    /// <summary>
    /// Every object put on a pivot by SetPropOnPivot, animated props and pivot-standing creatures
    /// alike, paired with the definition that placed it. RemoveAdditionalDef and RefreshSeason find
    /// objects per definition through this list, and RemovePropFromPivot frees pivots through it.
    /// </summary>
    private List<PlacedProp> animatedProps = new List<PlacedProp>();
    private GameObject animatedTileGO;
    /// <summary>
    /// Props object instantiated for the current definition. GetPivots scans its children, and
    /// RemovePropsGO destroys it, unregisters its WorldProps and resets the cached pivots together.
    /// </summary>
    private Ref<GameObject> propsGO;

    /// <summary>
    /// Edge objects registered through AddEdge; ClearEdges destroys them all, and ClearTerrain
    /// calls it so edges never outlive the definition they were built for.
    /// </summary>
    private List<GameObject> edgeGOs = new List<GameObject>();

    public MapTerrainSaveData saveData = new MapTerrainSaveData();

    public TerrainSelection terrainSelection;
    public TerrainFeedbackUI feedbackUi;
    public Ref<GameElementInfoUI> infoUIRef;
    public Ref<TerrainFeedbackUI> feedbackUIRef;

    public Ref<TerrainDefinition> definition;
    public List<TerrainDefinition> additionalDefinitions = new List<TerrainDefinition>();

    public SpecialStateComponent SSComponent = new SpecialStateComponent();

    public CompositeSprite compositeSprite;

    /// <summary>
    /// Creatures homed here through SetAsHomeForCreature. Creature counts, refills and removal all
    /// read this list, and RemoveCreatures destroys every entry at once.
    /// </summary>
    private List<Creature> currentSpawnedCreatures = new List<Creature>();
    /// <summary>
    /// Scratch list that ApplyDefinition fills with the additions to reapply after a definition
    /// that keeps additions; it is cleared at the start of each such apply.
    /// </summary>
    private List<TerrainDefinition> keptAdditionsCache = new List<TerrainDefinition>();
    /// <summary>
    /// Detail sprite layers created for each definition by LoadDetailSprites. RemoveAdditionalDef
    /// cleans up a definition's layers through it and reverts to the definition of its last
    /// remaining entry.
    /// </summary>
    private Dictionary<TerrainDefinition, List<SpriteLayer>> defToLayers = new Dictionary<TerrainDefinition, List<SpriteLayer>>();

    public bool HasBuilding() => 
        currentBuilding.NotNull();
    public bool HasNonTaskBuilding() => 
        currentBuilding.NotNull() && !currentBuilding.definition.IsTask();
    public bool HasTaskBuilding() => 
        currentBuilding.NotNull() && currentBuilding.definition.IsTask();

    /// <summary>
    /// Flags set by Initialise and CheckWalkability. IsWalkable can still report true for an
    /// unwalkable tile when the building on it has makesTerrainWalkable.
    /// </summary>
    private bool _buildable, _walkable, _harsh;

    public float preTerrainChangeWait = .25f, postTerrainChangeWait = .25f;

    DynamicTraits dynamicTraits = new DynamicTraits();
    
    /// <summary>
    /// Static, so one click selection is shared by all terrains; it is only read in
    /// CLICK_INSTEAD_OF_HOVER mode and is reset whenever any terrain runs Initialise.
    /// </summary>
    private static MapTerrain selectedForInfo = null;

    private float drag_time = 0;
    private bool isDragging = false;
    public bool entered = false;

    public bool connectionChecked = false;
    public Ref<TerrainDefinition> connectionMaxDef;

    public bool startArea = false;

    /// <summary>
    /// True only for the two buildable states, Buildable and BuildableGood; every other state of
    /// terrainSelection counts as not buildable.
    /// </summary>
    public bool IsBuildabilityOK() =>
        terrainSelection.BuildabilityState == TerrainSelectionState.Buildable ||
        terrainSelection.BuildabilityState ==  TerrainSelectionState.BuildableGood;

    
    public void ClearEdges()
    {
        for (int i = 0; i < edgeGOs.Count; i++)
        {
            Destroy(edgeGOs[i]);
        }

        edgeGOs.Clear();
    }

    public void AddEdge(GameObject edgeGO)
    {
        edgeGOs.Add(edgeGO);
    }

    /// <summary>
    /// Created lazily: the first read calls GenerateInfoUI and stores the result in infoUIRef.
    /// Reading it always creates a UI, so HideInfoAndTraits and ClearBuildingTraits check infoUIRef
    /// before touching it.
    /// </summary>
    public GameElementInfoUI infoUI
    {
        get
        {
            if (infoUIRef.isNull)
            {
                infoUIRef.Set(GenerateInfoUI());
            }
            return infoUIRef.reference;
        }
    }
    
    
    public Vector3 LowerPoint => transform.position + Vector3.down * 0.5f; // valid only with ISO_RECT
    public Vector3 MidPoint => transform.position; // valid only with ISO_RECT

    public DynamicTraits DynamicTraits
    {
        get => dynamicTraits;
        set => dynamicTraits = value;
    }

    GameElementDefinition IGameplayElement.Definition => Definition;
    public void Pulse(PulseType pulseType = PulseType.Neutral)
    {
    }

    public void PulseFocus()
    {
    }

    public bool HasTag(TraitDefinition s)
    {
        return false;
    }

    public void AddTag(TraitDefinition s)
    {
    }

    public void AddTag(TraitDefinition tagTrait, int level, GameElementDefinition gedTarget,
        GameElementDefinition gedCondition, LabelDefinition labelDef = null)
    {
    }

    // IGameplayElement
    public string OwnName(bool forceNoColor=false)
    {
        return Definition.GetPrettyName();
    }

    /// <summary>
    /// Throws if definition is unset; HasTerrainDef tells the two cases apart.
    /// </summary>
    public TerrainDefinition Definition => definition.reference;
    public bool HasTerrainDef => definition.isSet;

    /// <summary>
    /// The base definition is matched by ID, while additions are matched with List.Contains; a null
    /// argument is false rather than an exception.
    /// </summary>
    public bool HasDefinition(TerrainDefinition td)
    {
        if (td.IsNull()) return false;
        return td.ID == Definition.ID || additionalDefinitions.Contains(td);
    }

    bool ITerrainSelectable.IsFree => !HasBuilding();

    /// <summary>
    /// Resets input, building and selection state, and caches the transform and position that
    /// IsInsideTerrain and IsOnWalkableEdge read. It does not touch definitions, props or
    /// creatures.
    /// </summary>
    public void Initialise(Cell c, bool isOuter = false)
    {
        tr = transform;
        ownPos = tr.position;
        
        compositeSprite.Initialise(false);
        cell = c;
        currentBuilding = null;
        _buildable = true;
        _walkable = true;
        _harsh = true;
        hiddenBuilding = null;
        terrainSelection.Initialise();
        selectedForInfo = null;
        drag_time = 0;
        isDragging = false;
        entered = false;
    }

    /// <summary>
    /// Click handler. In click mode the first click on a terrain selects it and hides info on all
    /// inner terrains. Then an empty terrain opens the action menu or building viewer, and a
    /// terrain with a building goes to building picking, placement confirmation or the building's
    /// own action.
    /// </summary>
    public void PrimaryAction()
    {
        if (!CanInteract())
            return;

        // After a hold of more than one second OnMouseDrag sets isDragging, so the click that ends
        // a drag is swallowed; OnMouseUp clears the flag again.
        if (isDragging) return;

        if (CLICK_INSTEAD_OF_HOVER)
        {
            var terrains = Game.I.mapController.GetAllInnerTerrains();
            foreach (var terrain in terrains)
                terrain.HideTerrainInfo();
            // A first click on a terrain with a building only shows its info and returns; a first
            // click on an empty terrain clears all selections and then goes on to open the menu or
            // viewer below.
            if (selectedForInfo != this)
            {
                selectedForInfo = this;
                if (HasBuilding())
                {
                    ShowTerrainInfo();
                    SetGoodness(TerrainSelectionState.White);
                    return;
                }
                else
                {
                    Game.I.mapController.ClearSelections();
                    SetGoodness(TerrainSelectionState.White);
                }
            }
        }


        if (currentBuilding.IsNull())
        {
            if (ALWAYS_ACTION_MENU)
                CheckOpenActionMenu();
            else
                CheckOpenBuildingViewerForThis();
        }
        else
        {
            // Building picking takes priority over everything else, so while the picker is active
            // a click never acts on the building itself.
            if (CheckBuildingPicking())
                return;
            // While a placement position is being chosen, only the terrain being planned confirms
            // it; clicks on any other built terrain do nothing here.
            if (Game.I.BuildingPlacementHandler.IsChoosingPosition())
            {
                if (Game.I.BuildingPlacementHandler.planningTerrain == this)
                    Game.I.BuildingPlacementHandler.TryConfirmPosition();
            }
            else
            {
                if (GConfig.I.hideBuildingMenuWhenActingOnBuildings)
                    Game.I.BuildingPlacementHandler.HideAndDeselect();
                
                if (ALWAYS_ACTION_MENU)
                    CheckOpenActionMenu();
                else
                    currentBuilding.ActOn();
            }
         
        }

        // Only reached on the paths that do not return early, so the cursor icon matches the
        // building's state after the action.
        RefreshCursor();
    }

    /// <summary>
    /// Returns true whenever picking mode is active, even when this building cannot be picked, so
    /// PrimaryAction stops in both cases; it assigns only when CanBePickedHere allows it.
    /// </summary>
    private bool CheckBuildingPicking()
    {
        if (MonoSingleton<CreaturePicker>.I.IsBuildingPicking)
        {
            if (MonoSingleton<CreaturePicker>.I.CanBePickedHere(Building) )
                MonoSingleton<CreaturePicker>.I.AssignBuilding(Building);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unity calls this every frame while the mouse stays held after pressing on this collider, so
    /// drag_time adds up frame times; the drag starts once it passes one second.
    /// </summary>
    void OnMouseDrag()
    {
        drag_time += Time.deltaTime;
        if (drag_time > 1f && !isDragging)
        {
            isDragging = true;
            if (USE_DRAG_AS_SECONDARY_ACTION)
                SecondaryAction();
        }
    }

    void OnMouseUp()
    {
        drag_time = 0;
        isDragging = false;
    }

    /// <summary>
    /// A building that allows interaction makes the terrain interactive too; otherwise the base
    /// GameWorldElement rule decides.
    /// </summary>
    public override bool CanInteract() => (HasBuilding() && Building.CanInteract()) || base.CanInteract();

    public void SecondaryAction()
    {
        if (!CanInteract())
            return;
        CheckOpenActionMenu();
    }

    /// <summary>
    /// Does nothing outside play time or while the building is still in Planning; otherwise it
    /// plays the click sound, lets the building show its info, and targets the action menu at this
    /// terrain.
    /// </summary>
    public void CheckOpenActionMenu()
    {
        if (!Game.I.IsPlayTime())
            return;
        if (currentBuilding!=null && currentBuilding.IsState(BuildingState.Planning))
            return;
        
        Game.I.audioController.Play("ui_button_click");
        if (HasBuilding())
            currentBuilding.CheckShowInfo();
        Game.I.buildingActionMenu.SetTarget(this);  
    }

    public void CheckOpenBuildingViewerForThis()
    {
        Game.I.BuildingPlacementHandler.SelectTerrain(this);
    }
    
    /// <summary>
    /// Hold timer: once uiHoldTime seconds have passed since StartHold, ActivateHold runs once and
    /// ResetHold stops the timer, so one hold fires at most one action.
    /// </summary>
    void Update()
    {
        if (isHolding)
        {
            baseHoldTime += Time.deltaTime;
            if (!triggeredBaseHoldAction && baseHoldTime >= OConfig.Instance.uiHoldTime)
            {
                ActivateHold();
                ResetHold();
            }
        }
    }
    public bool isHolding = false;

    private float baseHoldTime = 0;
    public bool triggeredBaseHoldAction = false;

    public void StartHold()
    {
        isHolding = true;
        triggeredBaseHoldAction = false;
        baseHoldTime = 0f;
    }

    public void ResetHold()
    {
        isHolding = false;
        triggeredBaseHoldAction = false;
        baseHoldTime = 0f;
        AdvancedInteractionHandler.couldForceActWithHold = false;
    }
    /// <summary>
    /// Acts only when AdvancedInteractionHandler allowed a forced action. overrideForceActionOn is
    /// true only for the length of the PrimaryAction call, so later clicks are not forced.
    /// </summary>
    private void ActivateHold()
    {
        if (!AdvancedInteractionHandler.couldForceActWithHold)
            return;
        Cat.Debug.LogError("ACTIVATED HOLD - MapTerrain "+name);
        AdvancedInteractionHandler.overrideForceActionOn = true;
        PrimaryAction();
        AdvancedInteractionHandler.overrideForceActionOn = false;   
    }
    
    /// <summary>
    /// Hover entry, ignored in click mode. entered is still set outside play time, but info and
    /// temporary warnings only refresh during play.
    /// </summary>
    public void Enter()
    {
        if (CLICK_INSTEAD_OF_HOVER)
            return;

        entered = true;
        if (!Game.I.IsPlayTime())
            return;
        infoUI.TemporaryStateIcon.Unset();
        infoUI.RefreshTempWarning();
        ShowTerrainInfo();

    }


    /// <summary>
    /// Hover exit, ignored in click mode; it hides hover info and the info UI and cancels any hold
    /// in progress, so leaving the tile never completes a hold.
    /// </summary>
    public void Exit()
    {
        if (CLICK_INSTEAD_OF_HOVER)
            return;
        entered = false;
        HideTerrainInfo();
        HideInfoAndTraits();
        ResetHold();
    }

    /// <summary>
    /// Records this terrain in the static cachedTerrain and fills the info UI with only the
    /// resource bounty traits from BonusStaticParTraits.
    /// </summary>
    public void ShowInfoAndTraits()
    {
        cachedTerrain = this;
        infoUI.SetTraits(BonusStaticParTraits);
        infoUI.ShowTraits();
        infoUI.CheckWholeShow(true, false);
    }

    public void HideInfoAndTraits()
    {
        if (infoUIRef.isSet)
            infoUI.Hide();
    }

    public static MapTerrain cachedTerrain = null;

    public void ShowTerrainInfo()
    {
        Game.I.BuildingPlacementHandler.EnterTerrain(this);
        RefreshCursor();
    }

    /// <summary>
    /// Picks cursor type and action icon from the building's state. Built shows a worker icon when
    /// workers are needed, or a food icon for dwellings when food is not separated. Planning,
    /// Planned and Ruins show remove, and WIP shows repair.
    /// </summary>
    public void RefreshCursor()
    {
        var cType = CursorType.DEFAULT;
        Sprite actionIcon = null;
        if (currentBuilding != null)
        {
            // The building's Enter runs on every refresh, even when Game.I.CanAct() is false and
            // the cursor stays DEFAULT.
            currentBuilding.Enter();
            if (Game.I.CanAct())
            {
                switch (currentBuilding.state)
                {
                    case BuildingState.Built:
                    {
                        if (currentBuilding.NeedsWorkers())
                            actionIcon = SpritesHandler.Instance.pipAdultIcon;
                        else if (!GConfig.I.foodSeparatedFromBuildings && currentBuilding is BuildingDwelling)
                        {
                            actionIcon = SpritesHandler.Instance.GetGeneralIcon("food");
                        }

                        cType = currentBuilding.Activated ? CursorType.INTERACT_SPEC : CursorType.INTERACT;
                        break;
                    }
                    case BuildingState.Planning:
                    case BuildingState.Planned:
                        cType = CursorType.ACTIVATE;
                        actionIcon = SpritesHandler.Instance.GetGeneralIcon("remove");
                        break;
                    case BuildingState.WIP:
                        cType = CursorType.ACTIVATE;
                        actionIcon = SpritesHandler.Instance.GetGeneralIcon("repair");
                        break;
                    case BuildingState.Ruins:
                        cType = CursorType.ACTIVATE;
                        actionIcon = SpritesHandler.Instance.GetGeneralIcon("remove");
                        break;
                }
            }
        }

        // Placement mode overrides whatever the building chose: the cursor becomes BUILD and the
        // icon is dropped.
        if (Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            cType = CursorType.BUILD;
            actionIcon = null;
        }

        Game.I.cursorGui.EnterCursor(this, cType, actionIcon);
        if (ENABLE_DIRECT_AGEPEDIA_ACCESS_FOR_TERRAIN)
            Game.I.cursorGui.EnterSmallCursor(SmallCursorType.Agepedia, this);
    }

    public void HideTerrainInfo()
    {
        Game.I.BuildingPlacementHandler.ExitTerrain(this);
        if (currentBuilding!=null)
            currentBuilding.Exit();
        Game.I.cursorGui.ExitCursor(this);
        if (ENABLE_DIRECT_AGEPEDIA_ACCESS_FOR_TERRAIN)
            Game.I.cursorGui.ExitSmallCursor(this);
    }

    /// <summary>
    /// Places a building with a pixel offset from the tile center, limited to what the occupied
    /// rect leaves free, then saves the offset and hides props that would overlap. For example, if
    /// the tile width converts to 68 pixels and the occupied width is 41, cRndX is (68 - 41) / 2 =
    /// 13 with integer division, so offsets stay within -13..13.
    /// </summary>
    public void RepositionBuilding(Building b, BuildingDefinition bDef, int offX = 0, int offY = 0, bool randomizeOffset = false, bool loading = false)
    {

        // dynamic max rnd offset
        var cRndX = (ViewGrid.WorldToPixel(1.0625f) - (int)bDef.OccupiedRect.x) / 2;
        var cRndY = (ViewGrid.WorldToPixel(0.78125f) - (int)bDef.OccupiedRect.y) / 2;
        // Buildings forced to the middle or with no occupied rect always get zero range. A
        // controller placement that is neither loading nor randomized is also centered, so any
        // passed offset is clamped to 0.
        if ((bDef.OccupiedRectForcedMiddle || bDef.OccupiedRect == Vector2.zero) || (!loading && !randomizeOffset && StaticInput.CurrentInputSystem==InputSystem.Controller)) 
        {
            cRndX = 0;
            cRndY = 0;
        }


        // A random offset is drawn within the range, while a given offset, such as one restored
        // from save data, goes through the same clamp below; offX 20 with cRndX 13 becomes 13.
        Vector2 cOff = Vector2.zero;
        if (randomizeOffset)
        {
            cOff.x = CRandom.I.IntCosmetic(-cRndX, cRndX);
            cOff.y = CRandom.I.IntCosmetic(-cRndY, cRndY);
            
        }
        else
        {
            cOff.x = offX;
            cOff.y = offY;
        }
        if (cOff.x < -cRndX)
            cOff.x = -cRndX;
        if (cOff.x > cRndX) 
            cOff.x = cRndX;

        if (cOff.y < -cRndY) 
            cOff.y = -cRndY;
        if (cOff.y > cRndY)
            cOff.y = cRndY;
        
        // The clamped offset is both applied and written to saveData, so a reload with loading
        // true rebuilds the same position.
        PlaceObjectHere(b.transform.gameObject, 0, true, (int)cOff.x, (int)cOff.y);
        b.saveData.placeOffX = (int)cOff.x;
        b.saveData.placeOffY = (int)cOff.y;
        
        // A larger placeOffY raises the threshold, so a building shifted up hides more props;
        // HideProps hides props lower than this many pixels above the tile.
        HideProps(bDef.propsCleanupThreshold + b.saveData.placeOffY);
    }

    /// <summary>
    /// Moves go to the tile center, lifted by CENTER_Y_OFFSET and shifted by pixel offsets scaled
    /// by 0.015625 per unit, so offY 8 moves it 0.125 up. The final position has its depth fixed by
    /// the grid, plus dz.
    /// </summary>
    public void PlaceObjectHere(GameObject go, float dz = 0, bool reparent = true,int offX=0, int offY=0, bool setPos = true)
    {
        var p = transform.position;
        p += Vector3.up * CENTER_Y_OFFSET;
        p += Vector3.up * (offY * 0.015625f);
        p += Vector3.right * (offX * 0.015625f);
        if (setPos)
            go.transform.position = p;
        
        // The depth is computed from the offset point, so objects shifted up or down sort by where
        // they actually stand.
        var backPoint = Game.I.grid.FixPosDepthOnGrid(p);
        backPoint.z += dz;

        if (reparent)
            go.transform.parent = transform;
        
        if (setPos)
            go.transform.position = backPoint;
    }

    /// <summary>
    /// Same placement without an offset, then pulled toward the camera by 0.2 or 1 depending on
    /// CONTINUOUS_ALIGN_TO_VIEW, so the object draws in front of the terrain.
    /// </summary>
    public override void PlaceHere(GameObject go, bool reparent = false)
    {
        PlaceObjectHere(go, 0, reparent);
        go.transform.position += Vector3.forward * (GameVisualElement.CONTINUOUS_ALIGN_TO_VIEW ? -0.2f : -1);
    }
    
    
    /// <summary>
    /// Reparents the creature under this terrain. When setPos is true it then places the creature a
    /// quarter unit below the tile center through its own SetPos.
    /// </summary>
    public void PlaceCreatureHere(GameWorldElement el, bool setPos = true)
    {
        PlaceObjectHere(el.gameObject, 0, true, 0, 0, setPos);
        if (setPos)
        {
            el.SetPos(transform.position + Vector3.down * 0.25f);
        }
    }

    public Building ActionPrepareHouse(BuildingDefinition buildingDefinition)
    {
        return BuildBuilding(buildingDefinition);
    }

    /// <summary>
    /// Removes the current building, brings back a building hidden for planning if there is one,
    /// and then tells the buildings handler that statuses changed.
    /// </summary>
    public void UnprepareBuilding()
    {
        ClearBuilding();
        if (HasHiddenBuilding)
        {
            RestoreHiddenBuilding();
        }
        Game.I.buildingsHandler.HandleBuildingStatusChange(false);
    }

    /// <summary>
    /// Confirming a plan also removes every creature-spawning addition through
    /// DisperseCreatureTraits, which removes the creatures they spawned.
    /// </summary>
    public void ActionConfirmHouse()
    {
        currentBuilding.ConfirmPlanned();
        DisperseCreatureTraits();
    }
    
    /// <summary>
    /// currentBuildingGo holds the visible building's object. secondaryCurrentBuildingGo is a
    /// second object used when a hidden building still owns the first, so planning over a hidden
    /// building never reuses its object.
    /// </summary>
    public GameObject currentBuildingGo;
    public GameObject secondaryCurrentBuildingGo;
    Building currentBuilding;
    private GameObject taskBuildingGo;
    private Building taskBuilding;
    /// <summary>
    /// Reuses or creates the building object, removes old Building components from it, adds a
    /// BuildingDwelling for life dwellings or a plain Building otherwise, and then places and
    /// starts it through PlaceBuilding.
    /// </summary>
    public Building BuildBuilding(BuildingDefinition buildingDefinition)
    {
        if (currentBuildingGo == null)
        {
            if (HasHiddenBuilding)
            {
                if (secondaryCurrentBuildingGo == null)
                    secondaryCurrentBuildingGo = Instantiate(buildingPrefabGo, transform.position, Quaternion.identity);
                currentBuildingGo = secondaryCurrentBuildingGo;
            }
            else
                currentBuildingGo = Instantiate(buildingPrefabGo, transform.position, Quaternion.identity);
        }

        // One object is reused across builds, so every old Building component is destroyed before
        // the new one is added.
        if (currentBuildingGo.GetComponent<Building>() != null)
        {
            var bs = currentBuildingGo.GetComponents<Building>();
            foreach (var b in bs)
            {
                Destroy(b);
            }
        }
        currentBuildingGo.SetActiveFast(true);
        Building building;
        if (buildingDefinition.IsLifeDwelling())
        {
            building = currentBuildingGo.AddComponent<BuildingDwelling>();
        }
        else 
            building = currentBuildingGo.AddComponent<Building>();
        
        currentBuilding = building;
        
        PlaceBuilding(building, buildingDefinition);
        // Applied again after PlaceBuilding, with the offset that RepositionBuilding saved in
        // saveData.
        HideProps(buildingDefinition.propsCleanupThreshold + building.saveData.placeOffY);
        return building;
    }

    /// <summary>
    /// The order is fixed: position first, then terrain link and definition, and construction
    /// starts last, once the building knows where and what it is.
    /// </summary>
    private void PlaceBuilding(Building b, BuildingDefinition bDef)
    {
        RepositionBuilding(b, bDef, randomizeOffset: true);
        b.SetTerrain(this);
        b.SetDefinition(bDef);
        b.StartConstructionOn(this);
    }


    public void DamageBuilding(int damage, DamageType type)
    {
        if (currentBuilding != null)
        {
            currentBuilding.Damage(damage, type);
        }
    }

    public void RuinBuilding()
    {
        if (currentBuilding != null)
        {
            currentBuilding.Ruin();
        }
    }

    /// <summary>
    /// The field is cleared before FinalDestroy runs, so anything that queries this terrain during
    /// destruction already sees it free; props hidden by the building are then shown again. A
    /// forced clear also destroys the hidden building.
    /// </summary>
    public void ClearBuilding(bool forceClear = false, bool clearForReset=false)
    {
        if (currentBuilding.NotNull())
        {
            var k = currentBuilding;
            currentBuilding = null;
            k.FinalDestroy(forceClear, clearForReset: clearForReset);
            RestoreHiddenProps();
        }
        
        if (forceClear && hiddenBuilding != null)
        {
            var k = hiddenBuilding;
            hiddenBuilding = null;
            k.FinalDestroy(forceClear, clearForReset: clearForReset);
        }
    }

    /// <summary>
    /// Needs a free, buildable tile and a definition that accepts this terrain. IsDefBuildableOn
    /// skips the free-tile check; ApplyDefinition uses that version to test whether an existing
    /// building still fits.
    /// </summary>
    public bool CanBuildHere(BuildingDefinition definition) => 
        CanBuildHere_Something() && definition.NotNull() && definition.CanBuildOn(this);
    
    public bool CanBuildHere_Something() => 
        !HasBuilding() && IsBuildable();
    public bool IsDefBuildableOn(BuildingDefinition _definition) => 
        IsBuildable() && _definition.CanBuildOn(this);

    
    public bool IsFree() => 
        CanBuildHere_Something();
    public bool IsSelected() => 
        Game.I.BuildingPlacementHandler.selectedTerrain==this;

    public bool HasPlannedBuilding() => 
        HasBuilding() && currentBuilding.state == BuildingState.Planned;

    public BuildingDefinition BuildingDefinition => 
        !currentBuilding.NotNull() ? null : currentBuilding.definition;
    public Building ActualBuilding => Building;

    public Building Building => !currentBuilding.NotNull() ? null : currentBuilding;

    /// <summary>
    /// Falls back to the terrain's own cached transform when empty; tr is only set by Initialise.
    /// </summary>
    public Vector3 BuildingOrSelfPosition => !HasBuilding() ? tr.position : currentBuilding.tr.position;
    public Transform BuildingOrSelfTransform => !HasBuilding() ? tr : currentBuilding.tr;
    
    /// <summary>
    /// Adds the definition through the animated SetTerrainDefinition path, unless it is already
    /// listed among the additions.
    /// </summary>
    public void AddTemporaryTerrainDefinition(TerrainDefinition def)
    {
        if (additionalDefinitions.Contains(def))
            return;
        SetTerrainDefinition(def, true);
    }
    
    /// <summary>
    /// Walks backwards because RemoveAdditionalDef removes entries from additionalDefinitions
    /// during the loop.
    /// </summary>
    public void RemoveAdditionalDef(TerrainTrait trait)
    {
        for (int i = additionalDefinitions.Count-1; i >= 0; i--)
        {
            var def = additionalDefinitions[i];
            if (def.HasTrait(trait))
            {
                RemoveAdditionalDef(def);
            }
        }
    }

    /// <summary>
    /// Undoes one addition. It frees creatures that workers are using, removes the definition and
    /// its traits, cleans its detail layers, reverts the tile and details to the last definition
    /// still in defToLayers, and destroys its animated props. Definitions without the addition flag
    /// are ignored.
    /// </summary>
    public void RemoveAdditionalDef(TerrainDefinition def)
    {
        if (!def.addition)
            return;
                    
        // Workers using this terrain's spawned creatures are collected before anything is removed,
        // so their buildings can release the creature and refresh their occupancy afterwards.
        List<Pipo> pipsUsing = new List<Pipo>();
        if (def.spawnsCreatures)
        {
            foreach (var pip in Game.I.pipsHandler.GetAllPips())
            {
                if (pip.workAction == WorkAction.Use)
                {
                    if (pip.WorkingBuilding != null && pip.WorkingBuilding.InputCreature != null)
                    {
                        if (currentSpawnedCreatures.Contains(pip.WorkingBuilding.InputCreature))
                        {
                            pipsUsing.Add(pip);
                        }
                    }
                }
            }
        }

        additionalDefinitions.Remove(def);
        RegenerateStaticParTraits();

        if (defToLayers.ContainsKey(def))
        {
            var l = defToLayers[def];
            for (int i = 0; i < l.Count; i++)
            {
                var m = l[i];
                compositeSprite.CleanupLayer(m);
            }
            defToLayers.Remove(def);
        
            TerrainDefinition tdToRevertTo;
        
            // With no layers left, the base terrain definition is reapplied in full and becomes
            // the revert target.
            if (defToLayers.Count == 0)
            {
                // means we cannot go back, SHOULD NOT HAPPEN!
                Debug.LogWarning("Reverting to base terrain as there was nothing below! Wrong!");
                tdToRevertTo = Game.I.mapController.BaseTerrainDefinition;
                ApplyDefinition(tdToRevertTo, false, false);
            }
            else
            {
                tdToRevertTo = defToLayers.Last().Key;
            }


            // The revert target's tile is reloaded only if the removed addition changed the tile,
            // and its details only if the removed addition changed details.
            var ntDepth = MapTerrain.BASE_TERRAIN_DEPTH;
            if (def.changesTile)
            {
                ChangeTileTo(tdToRevertTo, ref ntDepth);
            }
        
            if (def.changesDetails)
            {
                LoadDetailSprites(compositeSprite, tdToRevertTo, ntDepth, defToLayers);
            }
        }
        
        
        
        
        // Backwards, since matching props are removed from the list while iterating.
        for (int i = animatedProps.Count - 1; i >= 0; i--)
        {
            var ap = animatedProps[i];
            if (ap.relatedDef.ID == def.ID)
            {
                Debug.LogError($"DESTROYING prop {ap.propGo}", gameObject);
                Destroy(ap.propGo);
                animatedProps.RemoveAt(i);
            }
        }

        foreach (var pip in pipsUsing)
        {
            pip.WorkingBuilding.FreeCreature(pip.WorkingBuilding.InputCreature);
        }

        // If any spawned creature matches this addition's creature, RemoveCreatures destroys every
        // creature homed here, not only the matching ones.
        if (def.spawnedCreature != null)
        {
            for (int i = 0; i < currentSpawnedCreatures.Count; i++)
            {
                if (currentSpawnedCreatures[i].definition.ID == def.spawnedCreature.ID)
                {
                    RemoveCreatures();
                    break;
                }
            }
        }
        
        // Runs after the creatures are gone, so each worker's building recomputes with the
        // creature removed.
        foreach (var pip in pipsUsing)
        {
            pip.WorkingBuilding.RefreshOccupiedCreature();
        }
    }

    /// <summary>
    /// Guards the coroutine: if a new change arrives while a previous one is still waiting, the
    /// current definition is applied again before the new coroutine starts.
    /// </summary>
    private bool stillLerping;
    private Coroutine lerpToDefCoroutine;
    private GameObject lerpFx;
    
    /// <summary>
    /// Starts an animated terrain change. The previous coroutine and its effect object are stopped
    /// and destroyed first, so only one change runs on a terrain at a time.
    /// </summary>
    public void SetTerrainDefinition(TerrainDefinition newDef, bool addition=false)
    {
        if (stillLerping)
        {
            ApplyDefinition(Definition, false, false);
        }
        
        stillLerping = false;
        if (lerpToDefCoroutine != null)
            StopCoroutine(lerpToDefCoroutine);
        if (lerpFx != null)
        {
            SpecialFXHandler.CleanDestroyFX(lerpFx, false);
            lerpFx = null;
        }
        lerpToDefCoroutine = StartCoroutine(LerpToDefinitionCO(newDef, addition));
    }

    /// <summary>
    /// Spawns up to nToSpawn creatures of the definition's creature type and homes them here. The
    /// free-pivot query is re-run on each pass, so pivots taken by the previous spawn are excluded;
    /// when no pivot exists at all, nothing spawns.
    /// </summary>
    public void SpawnCreaturesFrom(TerrainDefinition newDef, int nToSpawn)
    {
        var ls = GetPivots();
        if (ls.Count == 0)
        {
            Debug.LogError("No pivots found for terrain "+Definition.name);
        }
        
        for (int i = 0; i < nToSpawn; i++)
        {
            var pivots = ls.Where(x => !x.taken);
            if (pivots.IsEmpty())
            {
                Cat.Debug.LogError("No available pivot could be found! They are all taken");
                continue;
            }

            Creature c;
            // A special creature ID spawns a wild worker with a VIP definition in place of a
            // normal creature.
            if (newDef.spawnedCreature.ID == CreatureDefinition.VIP_WILD_PIP_ID)
            {
                var pip = Game.I.pipsHandler.SpawnNewPip(Game.I.pipsHandler.defaultRaceDef, false, true);
                pip.SetVIP(DefinitionsHelper.GetDefinitionByName<VipDefinition>("VIP_WildPip".ToLower()));
                c = pip;
            }
            else
                c = Game.I.creaturesHandler.SpawnCreature(newDef.spawnedCreature, Vector3.zero, false);
            SetAsHomeForCreature(c);

            // Only pivot-standing creatures take a pivot and are added to animatedProps; the
            // others keep the position SetHomeTerrain gave them.
            if (newDef.spawnedCreature.standsOnPivots)
            {
                // creature stands on a certain pivot
                var objOnPivot = c.gameObject;
                SetPropOnPivot(newDef, objOnPivot, pivots.ChooseOne(), isCreature: true);
            }
            
            c.PerformNewFreeCourse(false);
        }
    }

    public void SetAsHomeForCreature(Creature c, bool setPos = true)
    {
        currentSpawnedCreatures.Add(c);
        c.SetHomeTerrain(this, setPos);
    }


    /// <summary>
    /// Refill interval in turns: 3 minus the global animal cap trait value, so a value of 1 gives
    /// 2.
    /// </summary>
    public int AUTO_REFILL_TURNS => 3 - GameElementDefinition.ValueFromGlobalTraits<HigherAnimalCap_BuildingTrait>();

    
    /// <summary>
    /// Outside winter, on refill turns, each spawning addition that allows refills and is below its
    /// NumberToSpawn gains one creature.
    /// </summary>
    public void CheckAutoRefills()
    {
        if (MonoSingleton<YearController>.I.IsSeason(Season.WINTER))
            return;
        
        // With an interval of 3, turns 1, 4 and 7 pass, since (1 + 2) % 3 == 0.
        if (((Game.CurrentTurn + 2) % AUTO_REFILL_TURNS) != 0)
            return;
        
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var def = additionalDefinitions[i];
            if (!def.spawnsCreatures || def.disableRefills)
                continue;
            
            var cDef = def.spawnedCreature;
            var nSpawned = NCreaturesOfDef(cDef);
            var nToSpawn = def.NumberToSpawn;
            if (nSpawned < nToSpawn)
            {
                SpawnCreaturesFrom(def, 1);
            }
        }
    }

    /// <summary>
    /// The limit is applied per addition: amount 2 with two additions each one creature short
    /// spawns one for each, and an addition already at its count spawns none.
    /// </summary>
    public void AddCreatures(int amount)
    {
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var def = additionalDefinitions[i];
            if (!def.spawnsCreatures) continue;
            
            var cDef = def.spawnedCreature;
            var nSpawned = NCreaturesOfDef(cDef);
            var nToSpawn = def.NumberToSpawn - nSpawned;
            nToSpawn = Mathf.Min(nToSpawn, amount);
            
            SpawnCreaturesFrom(def, nToSpawn);
        }
        
    }

    /// <summary>
    /// Reports the NumberToSpawn of the first creature-spawning addition only, or 0 when there is
    /// none.
    /// </summary>
    public int MaxNumberToSpawn
    {
        get
        {
            for (int i = 0; i < additionalDefinitions.Count; i++)
            {
                var def = additionalDefinitions[i];
                if (!def.spawnsCreatures) continue;
            
                return def.NumberToSpawn;
            }
            return 0;
        }
    }
    

    /// <summary>
    /// Removes one creature from this terrain's list and frees its pivot, if it had one.
    /// </summary>
    public void RemoveCreature(Creature c)
    {
        
        if (currentSpawnedCreatures.Count <= 0)
            return;

        currentSpawnedCreatures.Remove(c);
        RemovePropFromPivot(c.gameObject);
    }
    
    /// <summary>
    /// Skips entries that Unity reports as null, detaches each creature from this terrain before
    /// FinalDestroy, and clears the list once afterwards.
    /// </summary>
    private void RemoveCreatures()
    {
        if (currentSpawnedCreatures.Count <= 0)
            return;
        
        for (int i = 0; i < currentSpawnedCreatures.Count; i++)
        {
            var c = currentSpawnedCreatures[i];
            if (c == null)
                continue;
            c.transform.SetParent(null);
            c.FinalDestroy();
        }
        currentSpawnedCreatures.Clear();
    }

    /// <summary>
    /// When no creature of that type remains, the addition that spawns it is removed.
    /// </summary>
    private void CheckCreatureTraitsRemoval(CreatureDefinition cDef)
    {
        var td = GetTraitForCreature(cDef);
        var n = NCreaturesOfDef(cDef);
        if (n == 0)
        {
            RemoveAdditionalDef(td);
        }
    }

    /// <summary>
    /// Counts by definition reference, not by ID; a null definition counts zero.
    /// </summary>
    public int NCreaturesOfDef(CreatureDefinition cDef)
    {
        if (cDef.IsNull())
            return 0;
        
        var cnt = 0;
        for (int i = 0; i < currentSpawnedCreatures.Count; i++)
        {
            if (currentSpawnedCreatures[i].definition == cDef)
                cnt++;
        }

        return cnt;
    }

    /// <summary>
    /// Returns the first addition whose spawned creature is this definition, or null.
    /// </summary>
    private TerrainDefinition GetTraitForCreature(CreatureDefinition cDef)
    {
        TerrainDefinition ret = null;
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var def = additionalDefinitions[i];
            if (def.spawnedCreature != cDef)
                continue;
            
            ret = def; 
            break;
        }

        return ret;
    }

    /// <summary>
    /// Copies the creature-spawning additions first, because RemoveAdditionalDef changes
    /// additionalDefinitions while it runs.
    /// </summary>
    public void DisperseCreatureTraits()
    {
        List<TerrainDefinition> creatureTraits = new List<TerrainDefinition>();
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var def = additionalDefinitions[i];
            if (!def.spawnsCreatures) continue;
            creatureTraits.Add(def);
        }

        for (int i = 0; i < creatureTraits.Count; i++)
        {
            var def = creatureTraits[i];
            RemoveAdditionalDef(def);
        }
    }

    /// <summary>
    /// Destroys creatures, props, pivots, every composite sprite layer and the animated tile, but
    /// leaves the definition lists untouched.
    /// </summary>
    private void RemoveAdditionalGraphics()
    {
        RemoveCreatures();
        RemovePropsGO();

        compositeSprite.Cleanup();
        
        if (animatedTileGO.NotNull())
            Destroy(animatedTileGO);
    }

    /// <summary>
    /// Unregisters the props from the world handler before destroying them, and resets the pivot
    /// cache so GetPivots rescans the next props object.
    /// </summary>
    private void RemovePropsGO()
    {
        if (propsGO.isNull) return;
        
        Game.I.WorldPropsHandler.UnregisterProps(currentWorldProps);
        Destroy(propsGO.reference);
        currentWorldProps = null;
        propsGO.Unset();
        pivots = null;
    }

    /// <summary>
    /// Full reset used before a base definition is applied: caches, definitions, graphics, edges,
    /// animated props, forest burning, pivots, special states and layer records are all cleared. It
    /// returns early if no definition is set.
    /// </summary>
    public void ClearTerrain()
    {
        if (definition.isNull)
            return;
        ClearModificationCaches();
        definition.Unset();
        additionalDefinitions.Clear();

        RemoveAdditionalGraphics();

        ClearEdges();

        for (int i = 0; i < animatedProps.Count; i++)
        {
            Destroy(animatedProps[i].propGo);
        }
        animatedProps.Clear();

        var chForest = GetComponentInChildren<ChangeForest>();
        if (chForest.NotNull())
        {
            chForest.SetBurning(false, true);
        }

        pivots = null;
        secondaryCurrentBuildingGo = null;
        SSComponent.ResetState(this, definition.reference);
        defToLayers.Clear();

        infoUI.TemporaryStateIcon.Unset();
        infoUI.RefreshTempWarning();
    }

    public List<Creature> CurrentSpawnedCreatures => currentSpawnedCreatures;
    public bool HasSpawnedCreatures => currentSpawnedCreatures.Count > 0;
    public int NCurrentlySpawnedCreatures => currentSpawnedCreatures.Count;

    public Vector3 GridPosition => Game.I.grid.FixPosDepthOnGrid(transform.position);
    /// <summary>
    /// The first sprite layer is the base tile that LoadBaseSprite adds, so its position carries
    /// the tile depth.
    /// </summary>
    public Vector3 GroundPosition
    {
        get
        {
            if (compositeSprite.spriteLayers.Count == 0)
            {
                Debug.LogError("No sprite layers for this map terrain! Should have one!");
                return compositeSprite.gameObject.transform.position;
            }
            return compositeSprite.spriteLayers[0].go.transform.position;
        }
    }
    
    /// <summary>
    /// Removes the depth offset that ChangeTileTo added for this definition, giving the position at
    /// the base depth.
    /// </summary>
    public Vector3 GroundPositionWithoutDepth
    {
        get
        {
            if (definition.isNull)
            {
                Debug.LogError("No definition for this map terrain! Should have one!");
                return GroundPosition;
            }

            return GroundPosition - Vector3.forward * (Definition.depth * MapTerrain.DISTANCE_PER_DEPTH * Config.PER_PIXEL_DEPTH);
        }
    }

    /// <summary>
    /// Sets the base definition, then rebuilds static traits and walkability from it; the rest of
    /// ApplyDefinition depends on these being current.
    /// </summary>
    public void PrepareDefinition(TerrainDefinition def)
    {
        definition.Set(def);
        RegenerateStaticParTraits();
        CheckWalkability(def);
    }

    public static void ApplyCorrectMaterial(GameObject obj)
    {
        var srs = obj.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < srs.Length; i++)
        {
            var sr = srs[i];
            sr.sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
        }
    }

    /// <summary>
    /// Gives every sprite renderer the shared material and either no wave or a wave index of the
    /// enum value divided by 16, so a value of 8 becomes 0.5.
    /// </summary>
    public static void ApplyWaveParameters(WaveType waveType, GameObject obj, float baseAlpha = 0)
    {
        
        var srs = obj.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < srs.Length; i++)
        {
            var sr = srs[i];
            sr.sharedMaterial = Game.I.spritesHandler.SharedGameMaterial;
            var waveR = (int) waveType / 16f;
            if (waveType == WaveType.None)
                SpritesHandler.Instance.SetNonWavy(sr, baseAlpha);
            else
                SpritesHandler.Instance.SetWaveIndex(sr, waveR, baseAlpha);
        }
    }

    /// <summary>
    /// Applies a base definition or an addition. A base definition records the previous ID and
    /// resets the terrain. Then the tile, details, props, animated props and creatures load,
    /// buildings and creatures react, edges and season refresh, and kept additions are reapplied.
    /// </summary>
    public void ApplyDefinition(TerrainDefinition newDef, bool ignoreEdges=false, bool loading = false)
    {
        if (newDef.IsNull())
            return;
        
        // An addition only joins the list; the base definition and everything tied to it stay in
        // place.
        if (newDef.addition)
        {
            AppendAdditionalDefinition(newDef);
        }
        else if (newDef.KeepsAdditionsWhenApplied)
        {
            // Additions flagged keptOnTerrainChange are remembered here and reapplied one by one
            // at the end, after the terrain has been reset.
            keptAdditionsCache.Clear();
            foreach (TerrainDefinition def in additionalDefinitions)
            {
                if (def.keptOnTerrainChange)
                    keptAdditionsCache.Add(def);
            }
            
            additionalDefinitions.Clear();
        }
        
        if (!newDef.addition)
        {
            // Saves the outgoing base ID unless it was pavement or the new ID equals the one
            // already saved. Grass to forest saves the grass ID; switching back to grass leaves it
            // unchanged.
            if (newDef.ID != saveData.PrevDefID && definition.isSet && !definition.reference.IsPavement)
            {
                saveData.PrevDefID = definition.reference.ID;
            }
            ClearTerrain();
            PrepareDefinition(newDef);
        }

        var terrainDepth = BASE_TERRAIN_DEPTH;
        ChangeTileTo(newDef, ref terrainDepth);

        if (SPAWN_DETAILS)
            LoadDetailSprites(compositeSprite, newDef, terrainDepth, defToLayers);
        
        // Props load only for definitions that change props. A props object already present is
        // removed first, and the new one starts hidden behind an existing building.
        if (SPAWN_PROPS && newDef.changesProps)
        {
            var gopProps = InstantiatePropsGO(newDef);
            if (ObjectUtils.NotNull(gopProps))
            {
                if (propsGO.isSet)
                {
                    Debug.LogError("We already have props go:" + propsGO.reference.name);
                    RemovePropsGO();
                }
                propsGO.Set(gopProps);
                propsGO.reference.transform.parent = transform;
                propsGO.reference.transform.position = GridPosition;
                currentWorldProps = propsGO.reference.GetComponentsInChildren<WorldProp>(true);
                Game.I.WorldPropsHandler.RegisterProps(currentWorldProps);
                if (Creature.OPTIMIZE_SHADERS)
                {
                    foreach (var wprop in currentWorldProps)
                    {
                        ApplyWaveParameters(wprop.Wavy ? WaveType.Sea : WaveType.None, wprop.gameObject, 0.3f);
                    }
                }
                if (HasBuilding())
                    HideProps(Building.definition.propsCleanupThreshold);
            }

            if (SPAWN_ANIMATED_PROPS && newDef.randomAnimatedProps.HasElements())
            {
                var genAnimatedGo = newDef.GetRandomAnimatedProp();
                var pivots = GetPivots();
                if (pivots.Count <= 0)
                {
                    Debug.LogError("No pivot found to spawn animProps on "+name, gameObject);
                }
                else
                {
                    var freePivots = pivots.Where(x => !x.taken).ToList();
                
                    // One animated prop is placed most of the time; a float above 0.8 asks for
                    // two, limited by the free pivots.
                    var pDesired = 1;
                    if (CRandom.I.Float() > .8f) pDesired = 2;
                
                    if (freePivots.IsEmpty())
                    {
                        Debug.LogError("No pivot found to spawn animProps on "+name, gameObject);
                    }
                    else
                    {
                        // Each chosen pivot is taken out of the local list, so two props never
                        // share a pivot.
                        for (int i = 0; i < pDesired && freePivots.Count > 0; i++)
                        {
                            var toFilterOut = freePivots.ChooseOne();
                            freePivots.Remove(toFilterOut);
                            var objOnPivot = Instantiate(genAnimatedGo);
                        
                            if (Creature.OPTIMIZE_SHADERS)
                            {
                                ApplyWaveParameters(WaveType.Sea, objOnPivot, 0.3f);
                            }
                        
                            SetPropOnPivot(newDef, objOnPivot, toFilterOut, 0.01f, false);
                        }
                        
                    }
                }
            }
        }

        // Creatures are not spawned while loading.
        if (SPAWN_CREATURES && !loading)
        {
            if (newDef.spawnsCreatures)
            {
                int cToSpawn = 1; 
                SpawnCreaturesFrom(newDef, cToSpawn);
            }
        }

        if (newDef.burningForest)
        {
            var forestChanger = GetComponentInChildren<ChangeForest>();
            forestChanger.SetBurning(true, false);
            forestChanger.ForceSeasonSprites(Season.APOCALYPSE);
        }
        
        newDef.SetEncountered();

        // The building reacts to the new ground: it is wiped out, ruined, or, if a base change
        // makes the tile unbuildable, food fields are cleared and other buildings are destroyed.
        var b = ActualBuilding;
        if (b.NotNull())
        {
            if (newDef.completelyDestroysBuildings)
            {
                b.DamageDestroy(DamageType.Physical);
                b.terrain.ClearBuilding(true);
            }
            else if (newDef.ruinsBuildings)
            {
                b.DamageDestroy(DamageType.Physical);
            }
            else if (!newDef.addition && !IsDefBuildableOn(b.definition))
            {
                if (b.definition.buildingType2 == BuildingType2.Food_Field)
                    b.terrain.ClearBuilding(true);
                else
                    b.DamageDestroy(DamageType.Physical);
            }
        }

        if (newDef.killsCreatures)
        {
            List<Creature> creaturesToKill = new List<Creature>();
            var crList = Game.I.creaturesHandler.GetAllCreatures();
            for (int i = 0; i < crList.Count; i++)
            {
                var useless = crList[i];
                // Elders are skipped; every other creature whose position falls inside this tile
                // is killed.
                if (!useless.IsElder && IsInsideTerrain(useless.GetPos()))
                {
                    creaturesToKill.Add(useless);
                }
            }

            for (int i = 0; i < creaturesToKill.Count; i++)
            {
                var c = creaturesToKill[i];
                c.Kill(false, deathType: DeathType.Death);
            }
        }
        
        if(!ignoreEdges)
            Game.I.mapController.RegenerateEdgesAround(this);

        // Outer watery tiles are forced to height 0.
        if (newDef.outer && newDef.watery)
        {
            Height = 0;
        }

        RefreshSeason();

        RefreshPostTraitsChange();

        if (HasBuilding())
            b.UpdateActivationFeedback();

        // Recursive calls for the cached additions; each goes through the addition branch above.
        if (newDef.KeepsAdditionsWhenApplied)
        {
            foreach (var def in keptAdditionsCache)
            {
                ApplyDefinition(def);
            }
        }
    }

    /// <summary>
    /// Does nothing for definitions that leave the tile alone. Otherwise it moves the depth passed
    /// in by depth × DISTANCE_PER_DEPTH and rebuilds the base sprite at that depth; callers then
    /// place details relative to the new value.
    /// </summary>
    private void ChangeTileTo(TerrainDefinition newDef, ref int terrainDepth)
    {
        if (!newDef.changesTile)
            return;
        terrainDepth -= newDef.depth * DISTANCE_PER_DEPTH;

        LoadBaseSprite(compositeSprite, newDef, terrainDepth, ref animatedTileGO);
    }

    
    /// <summary>
    /// Adds a random low detail layer at index 1 and a random high one at index 2, both at
    /// terrainDepth + 4. When a dictionary is given, each layer is recorded under its definition so
    /// it can be removed later.
    /// </summary>
    public static void LoadDetailSprites(CompositeSprite compSprite, TerrainDefinition terrainDef, int terrainDepth, Dictionary<TerrainDefinition, List<SpriteLayer>> defToLayers = null)
    {
        if (!terrainDef.changesDetails) return;
        var detailsLow = terrainDef.GetRandomDetailLowSprite();
        if (ObjectUtils.NotNull(detailsLow))
        {
            var layerData = new SpriteLayerData(detailsLow, 1, terrainDepth + DETAILS_ADDED_DEPTH, new Color());
            layerData.windy = terrainDef.windOnDetailLow;
            var layer = compSprite.AddLayer(layerData);
            if (defToLayers != null)
            {
                if (!defToLayers.ContainsKey(terrainDef))
                {
                    defToLayers.Add(terrainDef, new List<SpriteLayer>());
                }
                defToLayers[terrainDef].Add(layer);
            }
        }
            
        var detailsHigh = terrainDef.GetRandomDetailHighSprite();
        if (ObjectUtils.NotNull(detailsHigh))
        {
           
                
            var layer = compSprite.AddLayer(new SpriteLayerData(detailsHigh, 2, terrainDepth + DETAILS_ADDED_DEPTH));
            if (defToLayers != null)
            {
                if (!defToLayers.ContainsKey(terrainDef))
                {
                    defToLayers.Add(terrainDef, new List<SpriteLayer>());
                }
                defToLayers[terrainDef].Add(layer);
            }
        }
    }

    /// <summary>
    /// Clears all layers, then adds the base tile at index 0 tinted with the definition's base
    /// color. If the definition has an animated tile, that object replaces the visible base layer
    /// and is colored with the base and detail colors.
    /// </summary>
    public static void LoadBaseSprite(CompositeSprite compSprite, TerrainDefinition def, int terrainDepth, ref GameObject animatedTileGO, bool showAnimatedTileToo = true)
    {
        
        // Removing all layers here also drops any detail layers, which is why callers load details
        // after the base sprite.
        compSprite.Cleanup();
        var terrainSprite = SpritesHandler.Instance.terrainBaseSprite;
        compSprite.AddLayer(new SpriteLayerData(terrainSprite, 0, terrainDepth, def.baseColor));

            
        if (animatedTileGO.NotNull())
            Destroy(animatedTileGO);
            
        if (showAnimatedTileToo && def.animatedTileGO != null)
        {
            compSprite.spriteLayers[0].SetEnabled(false);
            var animated = Instantiate(def.animatedTileGO, compSprite.transform, true);
            animated.transform.position = compSprite.spriteLayers[0].go.transform.position;
            animatedTileGO = animated;

            if (Creature.OPTIMIZE_SHADERS)
            {
                ApplyWaveParameters(WaveType.None, animated, .3f);
            }
                
            var ct = animated.GetComponentInChildren<ColorizedTile>();
            ct.SetColor(def.baseColor, 0);
            ct.SetColor(def.detailColor, 1, true);
            if (def.noWaterAnim)
            {
                var l = animatedTileGO.GetComponentsInChildren<SpriteRenderer>();
                for (int i = 0; i < l.Length; i++)
                {
                    var j = l[i];
                    j.material = SpritesHandler.Instance.SharedGameMaterial;
                }
            }
        }
        else
        {
            compSprite.spriteLayers[0].SetEnabled(true);
        }
    }

    /// <summary>
    /// Each static trait, then each dynamic trait, may change the start cap in saveData. Outer
    /// tiles are always set to 9999 at the end.
    /// </summary>
    void RefreshCap()
    {
        for (int i = 0; i < StaticParTraits.Length; i++)
        {
            var ptr = StaticParTraits[i];
            ptr.FilterStartCap(ref saveData.Cap);
        }
        
        for (int i = 0; i < dynamicTraits.Pairs.Count; i++)
        {
            var pair = dynamicTraits.Pairs[i];
            pair.ptr.FilterStartCap(ref saveData.Cap);
        }
        
        if (Outer)
            Cap = 9999;
    }

    /// <summary>
    /// Lets each static trait and then each dynamic trait adjust the value passed in.
    /// </summary>
    public void FilterMaxHitpoints(ref int v)
    {
        for (int i = 0; i < StaticParTraits.Length; i++)
        {
            var ptr = StaticParTraits[i];
            ptr.FilterMaxHitpoints(ref v);
        }
        
        for (int i = 0; i < dynamicTraits.Pairs.Count; i++)
        {
            var pair = dynamicTraits.Pairs[i];
            pair.ptr.FilterMaxHitpoints(ref v);
        }
    }
    
    /// <summary>
    /// Cached list of pivot slots; it is reset whenever props are removed or the terrain is
    /// cleared.
    /// </summary>
    List<Take<Transform>> pivots;
    
    /// <summary>
    /// A class rather than a struct, so the taken flag set through a PlacedProp is seen by the same
    /// entry in the pivot list.
    /// </summary>
    public class Take<T>
    {
        public bool taken;
        public T element;
    }
    
    

    /// <summary>
    /// Builds and caches a slot for every child of the props object tagged AnimatedPropPivot,
    /// inactive children included. Without props the empty list is cached too, until the cache is
    /// reset.
    /// </summary>
    public List<Take<Transform>> GetPivots()
    {
        if (pivots != null)
            return pivots;
        
        pivots = new List<Take<Transform>>();
        if (propsGO.isNull)
        {
            Debug.LogWarning("Null prop go, should not happen", gameObject);
            return pivots;
        }

        
        var transformsInChildren = propsGO.reference.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transformsInChildren.Length; i++)
        {
            var tr = transformsInChildren[i];
            if (tr.CompareTag("AnimatedPropPivot"))
            {
                pivots.Add(new Take<Transform>{element = tr});
            }
        }

        return pivots;
    }


    /// <summary>
    /// Static scratch list shared by all terrains; ToArray gives each terrain its own copy, so
    /// reuse is harmless.
    /// </summary>
    static List<ParameterizedTrait> currentTraits_cache = new List<ParameterizedTrait>();
    /// <summary>
    /// StaticParTraits becomes the base definition's traits followed by each addition's traits, in
    /// list order; null additions are logged and skipped.
    /// </summary>
    void RegenerateStaticParTraits()
    {
        if (currentTraits_cache == null)
        {
            Debug.LogError("currentTraits_cache null for some reason", gameObject);
            currentTraits_cache = new List<ParameterizedTrait>();
        }
        currentTraits_cache.Clear();
        if (Definition.AllTraits.isSet) currentTraits_cache.AddRange(Definition.AllTraits.r);
        
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var add = additionalDefinitions[i];
            if (add==null)
                Debug.LogError("Terrain "+name+" has null additional definition",gameObject);
            
            else if (!add.AllTraits.isNull)
                currentTraits_cache.AddRange(add.AllTraits.r);
        }

        StaticParTraits = currentTraits_cache.ToArray();
    }

    public ParameterizedTrait[] StaticParTraits { get; private set; }
    /// <summary>
    /// Lazy filter over StaticParTraits that yields only resource bounty traits; it is re-evaluated
    /// on each enumeration.
    /// </summary>
    public IEnumerable<ParameterizedTrait> BonusStaticParTraits
    {
        get
        {
            for (int iParTrait = 0; iParTrait < StaticParTraits.Length; iParTrait++)
            {
                var ptrTrait = StaticParTraits[iParTrait];
                if (ptrTrait.trait is ResourceBountyTerrainTrait rbtt)
                {
                    yield return ptrTrait;
                }
            }
        }
    }

    /// <summary>
    /// Builds a new array from the dynamic trait pairs on every read.
    /// </summary>
    public ParameterizedTrait[] DynamicParTraits
    {
        get
        {
            var allParams = new List<ParameterizedTrait>();
            allParams.AddRange(dynamicTraits.Pairs.ConvertAll(pair=>pair.ptr));
            return allParams.ToArray();
        }
    }

    /// <summary>
    /// Static traits are rebuilt right away, so cap and gem queries see the addition at once.
    /// </summary>
    public void AppendAdditionalDefinition(TerrainDefinition additionalDefinition)
    {
        additionalDefinitions.Add(additionalDefinition);
        RegenerateStaticParTraits();


        if (additionalDefinition.ID==60)
        {
            Game.I.instructionsHandler.UnlockHint("BadTerrain");
        }
    }

    /// <summary>
    /// When no entry matches, FirstOrDefault yields a default PlacedProp whose pivot is null, so no
    /// pivot is freed; the entry itself stays in animatedProps.
    /// </summary>
    public void RemovePropFromPivot(GameObject propGo)
    {
        var prop = animatedProps.FirstOrDefault(x => x.propGo == propGo);
        if (propGo.gameObject != null && prop.pivot!=null)
        {
            prop.pivot.taken = false;
        }
    }

    /// <summary>
    /// Parents the object to the pivot slightly toward the camera, marks the pivot taken, and
    /// records it with its definition. Props are randomly mirrored horizontally, creatures are not.
    /// </summary>
    void SetPropOnPivot(TerrainDefinition def, GameObject propGo, Take<Transform> pivot, float depth = 0.01f, bool isCreature = false)
    {
        if (propGo == null)
            return;
        pivot.taken = true;
        propGo.transform.parent = pivot.element;
        propGo.transform.localPosition = Vector3.back * depth;
        if (!isCreature)
            propGo.transform.localScale = new Vector3(CRandom.I.RollCosmetic() ? 1 : -1, 1, 1);


        PlacedProp prop = new PlacedProp();
        prop.propGo = propGo;
        prop.relatedDef = def;
        prop.pivot = pivot;
        
        animatedProps.Add(prop);
    }

    /// <summary>
    /// Applies seasonal prop sprites and colors to the grass and forest definitions, and a seasonal
    /// color to the highly fertile one. Any addition that changes the tile stops it, since the base
    /// tile is then not the one shown.
    /// </summary>
    public void RefreshSeason()
    {
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var addDef = additionalDefinitions[i];
            if (addDef.changesTile) return;
        }
        
        if (!Game.I.yearController.currentGrassSprites.HasElements()) return;

        if (Game.I.yearController.CurrentSeasonData == null)
            return;
        
        if (Game.I.yearController.grassTerrainDefinition.ID==Definition.ID)
        {
            var grassSprites = Game.I.yearController.currentGrassSprites[0];
            AssignPropSpritesFor(grassSprites, Definition);
            if (YearController.CHANGE_GRASS_COLOR)
                compositeSprite.spriteLayers[0].SetColor(Game.I.yearController.CurrentSeasonData.grassColor);
        }

        if (Game.I.yearController.forestTerrainDefinition.ID==Definition.ID)
        {
            var grassSprites = Game.I.yearController.currentGrassSprites[0];
            AssignPropSpritesFor(grassSprites, Definition);
            compositeSprite.spriteLayers[0].SetColor(Game.I.yearController.CurrentSeasonData.forestColor);
        }

        if (YearController.CHANGE_GRASS_COLOR && Game.I.yearController.highlyFertileTerrainDefinition.ID==Definition.ID)
        {
            compositeSprite.spriteLayers[0].SetColor(Game.I.yearController.CurrentSeasonData.highlyFertileColor);
        }
        
    }

    /// <summary>
    /// Gives each prop of this definition a random sprite from the list, skipping destroyed props.
    /// </summary>
    private void AssignPropSpritesFor(List<Sprite> sprites, TerrainDefinition assignedDef)
    {
        for (int propIt = 0; propIt < animatedProps.Count; propIt++)
        {
            var animProp = animatedProps[propIt];
            if (animProp.relatedDef.ID == assignedDef.ID)
            {
                if (animProp.propGo == null)
                {
                    Debug.LogError($"Prop is NULL for {animProp.relatedDef.name}. Skipping");
                    continue;
                }
				
                var sr = animProp.propGo.GetComponentInChildren<SpriteRenderer>(true);
                sr.sprite = sprites.ChooseOne();
            }
        }
    }

    public void SetOnPivot(Transform tr, Transform pivot, float depth = 0.01f)
    {
        tr.parent = pivot;
        tr.localPosition = Vector3.back * depth;
    }


    private void CheckWalkability(TerrainDefinition newDef)
    {
        if (newDef.walkable)
            SetWalkable();
        else
            SetUnwalkable();
        SetHarsh(newDef.harsh);
        
    }


    /// <summary>
    /// Spawns the change effect only when the addition parameter is false, while clearing graphics
    /// depends on the definition's own addition flag. The definition applies at once; the wait only
    /// keeps the effect alive for postTerrainChangeWait seconds.
    /// </summary>
    IEnumerator LerpToDefinitionCO(TerrainDefinition newDef, bool addition)
    {
        stillLerping = true;
        GameObject fx = null;
        if (!addition)
        {
            fx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.terrainChangeFX);
            lerpFx = fx;
            fx.transform.SetParent(transform);
            fx.transform.localPosition = Vector3.zero;
        }
        
        if (!newDef.addition)
        {
            RemoveAdditionalGraphics();
        }
        ApplyDefinition(newDef);
        yield return new WaitForSeconds(postTerrainChangeWait);
        if (fx!=null)
        {
            SpecialFXHandler.CleanDestroyFX(fx, false);
        }
        lerpFx = null;

        stillLerping = false;
    }

    public override string ToString()
    {
        return $"{cell} {Definition.name}";
    }

    public int GetMapId() => MapController.MapId(cell);

    public bool IsBuildable() => _buildable;

    public void SetBuildable() => _buildable = true;
    public void SetUnbuildable() => _buildable = false;
    public bool IsWalkable() => _walkable || (HasBuilding() && Building.definition.makesTerrainWalkable);
    private void SetWalkable() => _walkable = true;
    private void SetUnwalkable() => _walkable = false;
    public bool IsHarsh() => _harsh;
    private void SetHarsh(bool choice) => _harsh = choice;
    private void SetHarsh() => _harsh = true;
    private void SetNotHarsh() => _harsh = false;
    public bool IsVisionUnobstructed => !IsVisionObstructed;
    public bool IsVisionObstructed => Definition.obstructsVision;
    public bool Watery => Definition.watery;
    public bool Inner => !Definition.outer;
    public bool Outer => Definition.outer;

    public int Height
    {
        get => saveData.Height;
        set => saveData.Height = value;
    }

    Transform tr;
    public Transform Transform => tr;

    Vector3 ownPos;

    /// <summary>
    /// World position = cell position plus WorldPos, with a z of the map's default depth plus
    /// definition depth × 0.05 and y raised by Height × 0.25; height 2 raises the tile 0.5.
    /// </summary>
    public void ApplyPosition()
    {
        Cell realCell = cell;

        float defaultTerrainDepth_move = Game.I.mapController.GetDefaultTerrainDepth(realCell);
        defaultTerrainDepth_move += Definition.depth * 0.05f;

        var worldPos = new Vector3(realCell.pos.x, realCell.pos.y, defaultTerrainDepth_move) + Game.I.WorldPos;

        worldPos.y += saveData.Height * 0.25f;

        tr.position = worldPos;
        ownPos = worldPos;
    }

    public int Cap
    {
        get => saveData.Cap;
        set => saveData.Cap = value;
    }


    public void SetGoodnessCustomColor(Color color)
    {
        terrainSelection.SetGoodness(color);
    }

    public void SetGoodness(TerrainSelectionState state)
    {
        terrainSelection.SetGoodness(state);
    }

    public void SetBuildability(TerrainSelectionState state)
    {
        terrainSelection.SetBuildability(state);
    }

    public void SetReachable(bool choice)
    {
        terrainSelection.SetReachability(choice);
    }

    public bool IsReachableDuringBuildPhase => terrainSelection.isReachable;

	public bool CanBeReachedWithRoad()
	{
        return Game.I.BuildingPlacementHandler.CanBeReachedWithRoad(this);
    }

    public void AddBuildingTrait(ParameterizedTrait t)
    {
        infoUI.AddTrait(t);
    }

    public void ClearBuildingTraits()
    {
        if (infoUIRef.isNull) return;
        
        infoUI.traitsAreaUI.ClearTraits();
        infoUI.HideTraits();
    }

    /// <summary>
    /// Creates a hidden terrain info UI that follows this transform, 0.0625 units above it.
    /// </summary>
    public GameElementInfoUI GenerateInfoUI()
    {
        var newUi = Game.I.gameElementsInfosController.CreateNewInfoUI_Terrain(false);
        newUi.SetFollowing(transform, Vector3.up * 0.0625f, true);
        newUi.Hide();
        return newUi;
    }

    public void ClearUIFeedbacks()
    {
        FreeFeedbackUI();
    }

    /// <summary>
    /// Gem caches are cleared first and the cap refreshed after, so both reflect the new trait.
    /// </summary>
    public void AddDynamicTrait(ParameterizedTrait ptr, int duration = 0)
    {
        ClearModificationCaches();
        dynamicTraits.Add(ptr, duration);
        RefreshPostTraitsChange();
        infoUI.AddTrait(ptr);
    }

    private void RefreshPostTraitsChange()
    {
        RefreshCap();
    }

    public void RemoveDynamicTrait(ParameterizedTrait trait)
    {
        ClearModificationCaches();
        dynamicTraits.Remove(trait);
        infoUI.RemoveTrait(trait);
    }

    /// <summary>
    /// Production stops if any dynamic trait forbids it; static traits are not checked.
    /// </summary>
    public bool CanProduce()
    {
        for (var i = 0; i < dynamicTraits.Pairs.Count; i++)
        {
            var pair = dynamicTraits.Pairs[i];

            if (!((TerrainTrait)pair.ptr.trait).CanProduce())
            {
                return false;
            }
        }

        return true;
    }

    public void RefreshTraitsUI()
    {
        infoUI.SetTraits(DynamicParTraits);
    }

    Building hiddenBuilding;
    public Building HiddenBuilding => hiddenBuilding;
    public bool HasHiddenBuilding => hiddenBuilding != null;

    /// <summary>
    /// Moves the current building into the hidden slot and leaves the terrain empty. If the hidden
    /// slot already holds the object being hidden, it is kept. The building is hidden on screen
    /// only when visuallyToo is true.
    /// </summary>
    public void HideCurrentBuilding(bool visuallyToo = true)
    {
        if (currentBuilding == null)
            return;
        
        if (!HasHiddenBuilding || hiddenBuilding.gameObject != currentBuildingGo)
        {
            hiddenBuilding = currentBuilding;
        }


        currentBuildingGo = null;
        currentBuilding = null;

        if (visuallyToo)
        {
            hiddenBuilding.Hide();
        }
    }

    /// <summary>
    /// Makes the hidden building current again, reattaches its feedback, and rehides props using
    /// its saved offset.
    /// </summary>
    public void RestoreHiddenBuilding()
    {
        if (!HasHiddenBuilding)
            return;
        
        hiddenBuilding.Show();
        hiddenBuilding.ReassignFeedback();
        currentBuilding = hiddenBuilding;
        currentBuildingGo = hiddenBuilding.gameObject;
        hiddenBuilding = null;
        HideProps(currentBuilding.definition.propsCleanupThreshold + currentBuilding.saveData.placeOffY);
    }

    /// <summary>
    /// Destroys the hidden building outright and empties the slot.
    /// </summary>
    public void DeleteHiddenBuilding()
    {
        hiddenBuilding.FinalDestroy(false, true, true, false);
        hiddenBuilding = null;
    }

    private GameObject InstantiatePropsGO(TerrainDefinition _def)
    {
        if (!_def.additionalGraphicsGos.HasElements())
            return null;
        var instantiatedProps = _def.additionalGraphicsGos.ChooseOne();
        if (ObjectUtils.NotNull(instantiatedProps))
        {
            var instance = Instantiate(instantiatedProps);
            return instance;
        }

        return null;
    }

    private WorldProp[] currentWorldProps;
    /// <summary>
    /// Hides every prop whose height above the tile center, in pixels, is below the threshold and
    /// shows all others. With a threshold of 10, a prop 6 pixels up is hidden and one 12 pixels up
    /// stays visible.
    /// </summary>
    private void HideProps(int pixelThreshold)
    {
        if (currentWorldProps == null)
            return;
        if (currentWorldProps.Length == 0)
            return;

        for (int i = 0; i < currentWorldProps.Length; i++)
        {
            var wprop = currentWorldProps[i];
            if (wprop == null)
            {
                Debug.LogWarning("NULL WORLD PROP HERE ", gameObject);
                continue;
            }

            var yoffViaPivot = wprop.transform.position.y - transform.position.y;
            var pixelsInProps = ViewGrid.WorldToPixel(yoffViaPivot);

            if (pixelsInProps< pixelThreshold)
            {

                wprop.SetActive(false);
            }
            else
            {
                wprop.SetActive(true);
            }
        }
        
    }

    /// <summary>
    /// Shows every prop again, whatever its height.
    /// </summary>
    private void RestoreHiddenProps()
    {
        if (currentWorldProps == null)
            return;
        for (int i = 0; i < currentWorldProps.Length; i++)
        {
            var wprop = currentWorldProps[i];
            wprop.SetActive(true);
        }
        
    }

    /// <summary>
    /// Chooses the side on the dominant axis; when the horizontal and vertical distances are equal,
    /// north or south wins.
    /// </summary>
    public Vector3 GetClosestEdgeMidPoint(Vector3 targetPos)
    {
        var p = transform.position;
        var xd = Math.Abs(p.x - targetPos.x);
        var yd = Math.Abs(p.y - targetPos.y);
        if (yd < xd)
        {
            return GetMidEdgePoint(targetPos.x > p.x ? Direction.E : Direction.W);
        }

        return GetMidEdgePoint(targetPos.y > p.y ? Direction.N : Direction.S);
    }

    /// <summary>
    /// Half-extents of the inner area: within ±0.425 horizontally and ±0.3125 vertically of the
    /// center counts as inside, anything else as edge.
    /// </summary>
    private const float insidePercent = 0.8f;
    private const float xThreshold = +0.425f;
    private const float yThreshold = +0.3125f;

    /// <summary>
    /// Edge midpoints lie half of 1.0625 units from the center horizontally and half of 0.78125
    /// vertically. NONE throws.
    /// </summary>
    public Vector3 GetMidEdgePoint(Direction dir)
    {
        var np = Vector3.zero;
        switch (dir)
        {
            case Direction.N:
                np = transform.position + Vector3.up * 0.78125f * .5f;
                break;
            case Direction.E:
                np = transform.position + Vector3.right * 1.0625f * .5f;
                break;
            case Direction.S:
                np = transform.position + Vector3.down * 0.78125f * .5f;
                break;
            case Direction.W:
                np = transform.position + Vector3.left * 1.0625f * .5f;
                break;
            case Direction.NONE:
            default:
                throw new ArgumentOutOfRangeException(nameof(dir), dir, null);
        }

        return np;
    }

    /// <summary>
    /// Additions are checked first, then the base definition.
    /// </summary>
    public bool HasTrait(TerrainTrait tr)
    {
        for (int i = 0; i < additionalDefinitions.Count; i++)
        {
            var def = additionalDefinitions[i];
            if (def.HasTrait(tr))
                return true;
        }

        return Definition.HasTrait(tr);
    }

    public bool HasAnyTrait(TerrainTrait[] traits)
    {
        for (int i = 0; i < traits.Length; i++)
        {
            if (HasTrait(traits[i]))
                return true;
        }

        return false;
    }

    public bool HasAnyDefinition(params TerrainDefinition[] defs)
    {
        for (int i = 0; i < defs.Length; i++)
        {
            if (HasDefinition(defs[i]))
                return true;
        }

        return false;
    }

    public void HideUI()
    {
        terrainSelection.gameObject.SetActive(false);
    }

    /// <summary>
    /// On the edge when outside the inner box on either axis: a delta of (0.5, 0) is on the edge,
    /// (0.2, 0.1) is not.
    /// </summary>
    public bool IsOnEdge(Vector3 delta)
    {
        var isOnX = delta.x < xThreshold && delta.x > -xThreshold;
        var isOnY = delta.y < yThreshold && delta.y > -yThreshold;
        return !(isOnX && isOnY);
    }

    public Direction EdgeDirectionX(Vector3 delta)
    {
        if (delta.x >= xThreshold)
        {
            return Direction.E;
        }

        if (delta.x <= -xThreshold)
        {
            return Direction.W;
        }
            
        return Direction.NONE;
    }
    public Direction EdgeDirectionY(Vector3 delta)
    {
        if (delta.y >= yThreshold)
        {
            return Direction.N;
        }

        if (delta.y <= -yThreshold)
        {
            return Direction.S;
        }
            
        return Direction.NONE;
    }

    /// <summary>
    /// Uses ownPos from Initialise or ApplyPosition, not the live transform.
    /// </summary>
    public bool IsInsideTerrain(Vector3 worldPos)
    {
        var delta = worldPos - ownPos;
        var isOnX = delta.x < xThreshold && delta.x > -xThreshold;
        var isOnY = delta.y < yThreshold && delta.y > -yThreshold;
        return isOnX && isOnY;
    }
    
    /// <summary>
    /// Inside the inner box the tile's own walkability decides; on an edge the neighbour across
    /// that edge decides, and a missing neighbour is unwalkable.
    /// </summary>
    public bool IsOnWalkableEdge(Vector3 gridPos)
    {
        var delta = gridPos - (ownPos - Game.I.WorldPos);
        
        if (!IsOnEdge(delta))
        {
            return IsWalkable();
        }

        Cell n = null;
        var g = Game.I.grid;
        // The x tests come first, so a corner point uses the east or west neighbour. A delta
        // exactly on a threshold counts as edge but matches no branch, so it returns false.
        if (delta.x > xThreshold)
        {
            n = g.GetNeighbour(cell, Direction.E);
        }
        else if (delta.x < -xThreshold)
        {
            n = g.GetNeighbour(cell, Direction.W);
        }
        else if (delta.y > yThreshold)
        {
            n = g.GetNeighbour(cell, Direction.N);
        }
        else if (delta.y < -yThreshold)
        {
            n = g.GetNeighbour(cell, Direction.S);
        }

        if (n == null)
            return false;

        var nt = Game.I.mapController.GetTerrain(n);
        return nt.IsWalkable();
    }

    /// <summary>
    /// Road distance from the placement handler's table, or -1 when the cell is not road reachable.
    /// </summary>
    public int DistFromVillage
    {
        get
        {
            BuildingPlacementHandler.PostData pd;
            if (!Game.I.BuildingPlacementHandler.roadReachable.TryGetValue(cell, out pd))
                return -1;
            return pd.distance;
        }
    }
    /// <summary>
    /// OnDepletion runs on every call that leaves Cap at zero or below: Cap 5 with v 3 leaves 2,
    /// and a second call leaves -1 and triggers it.
    /// </summary>
    public void Deplete(ValuedTerrainTrait valuedTrait, int v)
    {
        Cap -= v;
        if (Cap <= 0)
        {
            valuedTrait.OnDepletion(this);
        }
    }

    public void ShowResources(List<Resource> resources, bool b, Sprite icon, int i)
    {
        SetupFeedbackUI();
        feedbackUIRef.reference.ShowResources(resources, b, icon, i);
    }

    public void ClearResources()
    {
        if (!feedbackUIRef.isSet) return;

        FreeFeedbackUI();
    }
    
    /// <summary>
    /// The feedback UI comes from a pool, so it is returned through PooledObject and the reference
    /// is cleared.
    /// </summary>
    public void FreeFeedbackUI()
    {
        if (!feedbackUIRef.isSet) return;
        feedbackUIRef.reference.GetComponent<PooledObject>().Free();
        feedbackUIRef.Unset();
    }

    /// <summary>
    /// Created once and reused; it follows the terrain and may leave the screen.
    /// </summary>
    private void SetupFeedbackUI()
    {
        if (feedbackUIRef.isSet)
            return;
        
        var fb = Game.I.gameElementsInfosController.CreateNewTerrainFeedbackUI(false);
        fb.Initialise();
        feedbackUIRef.Set(fb);
        var r = fb.followUI;
        r.keepInsideScreen = false;
        r.SetFollowing(transform);
    }
    
    public void AddSpecialStateNotification(BuildingSpecialStateLogic ss)
    {
        infoUI.AddNotification(ss.bssDef.Icon, ss.LastingTurns, false, true);
    }

    public void RemoveSpecialStateNotification(BuildingSpecialStateLogic ss)
    {
        infoUI.RemoveNotification(ss.bssDef.Icon);
    }

    public void RefreshSSEffects()
    {
        
    }

    public void RefreshFeedback()
    {
    }

    /// <summary>
    /// Fire damage also converts the terrain when its definition names a burnt form, through the
    /// animated change path.
    /// </summary>
    public void Damage(int damagePerTurn, DamageType damageType)
    {
        DamageBuilding(damagePerTurn, damageType);
        if (damageType == DamageType.Fire && definition.reference.ConvertsWithDamageTo != null)
        {
            SetTerrainDefinition(definition.reference.ConvertsWithDamageTo);
        }
    }

    public GameElementInfoUI InfoUI => infoUI;
    public MapTerrain GetTerrain() => this; 

    /// <summary>
    /// Adds a special state after a series of checks. A state already present only has its duration
    /// refreshed. Other states may be cleared or overridden by tag, notifications and hints follow
    /// unless suppressed, and a logic component is added on this object.
    /// </summary>
    public bool AddSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        if (bssDef == null)
            return false;
        if (!bssDef.CanAffect(this))
            return false;
        
        // When RefreshDuration reports true, no new state is added and the call returns false.
        if (SSComponent.RefreshDuration(bssDef))
            return false;
        
        if (!SSComponent.CanAddSpecialState(bssDef))
        {
            Debug.LogWarning("Trying to add SS "+bssDef.name+" but we cannot!");
            return false;
        }

        ClearModificationCaches();
        
        // When only one special state is allowed, existing ones are cleared before the new state
        // is added.
        if(!GConfig.I.allowMultipleSpecialStates)
            SSComponent.ClearSpecialStates();
        
        if (!bssDef.CanAffect(this))
        {
            Debug.Log("BSS "+bssDef.name+" CANNOT AFFECT THIS");
            return false;
        }

        
        // HERE: we take out the current special state, if the new one overrides it
        BuildingSpecialStateLogic stateToNullify = null;
        // An existing state is removed when its overridenByTag equals the new state's traitTag; an
        // empty tag never matches.
        foreach (var damb in SSComponent.SpecialStates)
        {
            if (damb.bssDef.overridenByTag != "" && string.Equals(damb.bssDef.overridenByTag, bssDef.traitTag))
            {
                stateToNullify = damb;
                break;
            }
        }
        if (stateToNullify != null)
        {
            SSComponent.ClearSpecialState(stateToNullify.bssDef);
        }

        if (!bssDef.skipNotification)
        {
            // The message is skipped on the first turn, during building placement and during first
            // placement.
            if (Game.I.FirstTurnPassed() && !Game.I.BuildingPlacementHandler.IsCurrentlyBuilding() && !Game.I.isPerformingFirstPlacement)
            {
                ShortMessageGUI.AddMessage(
                    LocalizationEngine.GetText("msg_bss_add", new[] { definition.reference.GetPrettyName(true),
                        bssDef.GetPrettyName(true) }),
                    bssDef, this);

                MechanicsHandler.I.Unlock("BuildingSS");
            }

            Game.I.ActionsUi_Left.buildingSSDict.SetDataAvailable();
        }

        Game.I.buildingsHandler.SetASpecialStateWasSeen();
        Game.I.statisticsHandler.Increment(StatisticType.N_BUILDING_SS_ADDED, bssDef.UNIQUE_ENTITY_ID);
        
        
        if (!Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            // we do not consider unreachable as special here
            if(bssDef.name!="BSS_Unreachable" && bssDef.name!="BSS_Abandoned")
            {
                Game.I.instructionsHandler.UnlockHint("BuildingSpecialEffects");
                Game.I.instructionsHandler.UnlockHint("BSS_Curing");
            }

            if (bssDef.name == "BSS_Abandoned")
            {
                Game.I.instructionsHandler.UnlockHint("BSS_Abandoned");
                Game.I.instructionsHandler.TriggerPlayHints();
            }

            if (bssDef.IsProducingScaleGems())
            {
                Game.I.instructionsHandler.UnlockHint("AdditionalAttackGems");
            }
        }

        BuildingSpecialStateLogic ss = null;

        // Unity's overloaded equality is true here for a destroyed terrain, which then gets no
        // component.
        if (this == null)
        {
            Debug.LogError("Trying to add a BSS to a NULL terrain! SKIP!");
            return false;
        }
        ss = gameObject.AddComponent<BuildingSpecialStateLogic>();

        
        ss.bssDef = bssDef;
        SSComponent.AddSS(ss);
        ss.Initialize(this, SSComponent);

        if (!bssDef.skipNotification && Game.I.GameIsStarted() && !Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            infoUI.PopupTempPivot(
                new GameElementFeedback(bssDef.Icon, LocKey.RAW(bssDef.GetPrettyName()), LocKey.EMPTY(), 0));
            infoUI.AddNotification(bssDef.Icon, bssDef.defaultTurnsDuration, false, false);
        }
               
        RefreshFeedback();
        return true;
    }

    public bool CanBeAffectedBySS(BuildingSpecialStateDefinition ssDef)
    {
        return definition.reference.CanBeAffectedBySS(ssDef);
    }

    public virtual void StartPhasePreDay()
    {
        SSComponent.UpdateSpecialStates();
    }

    /// <summary>
    /// Totals cached by composite integer key; ClearModificationCaches empties both whenever traits
    /// or special states change.
    /// </summary>
    Dictionary<int, int> totGemsCacheForGem = new Dictionary<int, int>();
    Dictionary<int, int> totGemsCacheForScale = new Dictionary<int, int>();

    public void ClearModificationCaches()
    {
        totGemsCacheForGem.Clear();
        totGemsCacheForScale.Clear();
    }
    
    /// <summary>
    /// Cached per resource type under the key ID × 10000, so type 3 uses 30000.
    /// </summary>
    public int GetTotalProducedGems(ResourceType gemResType)
    {
        int idAndType = gemResType.ID * 10000;
        if (totGemsCacheForGem.TryGetValue(idAndType, out int value))
        {
            return value;
        }
        
        // The resource type reaches the gem function through a static field on Creature, so it
        // must be set right before the total is computed.
        Creature.GemFuncParam1 = gemResType;
        gameElemenetDefRef.Unset();
        int total = GetTotalGemsWithFunc(GemFuncType.Res, gameElemenetDefRef);

        totGemsCacheForGem[idAndType] = total;
        return total;
    }

    /// <summary>
    /// Adds the max of every matching gem from special states, from the base definition's traits,
    /// and from dynamic traits; gemSourceType limits which sources count. Addition traits are not
    /// included.
    /// </summary>
    private int GetTotalGemsWithFunc(GemFuncType gemFuncType, Ref<GameElementDefinition> parameterDef, GemSourceType gemSourceType = GemSourceType.ALL)
    {
        int total = 0;
        if (gemSourceType == GemSourceType.ALL || gemSourceType == GemSourceType.SS)
        {
            for (int j = 0; j < SSComponent.SpecialStates.Count; j++)
            {
                BuildingSpecialStateLogic ss = SSComponent.SpecialStates[j];

                // With a definition given, only the special state with that ID counts.
                if (parameterDef.isSet && ss.bssDef.ID != parameterDef.reference.ID)
                    continue;

                // A special state the building is currently curing adds no gems.
                if (ss.bssDef.IsProducingScaleGems())
                {
                    //skip adding special state gems if building is curing it
                    if (HasBuilding() && this.Building.ActionChoice.HasAsCurrentAction(WorkAction.CureBSS) &&
                        this.Building.ActionChoice.param == ss.bssDef.ID)
                    {
                        continue;
                    }
                    var res = ss.bssDef.producedScaleGem;
                    if(Creature.GemFunc(res, gemFuncType))
                        total += res.max;
                }

            }
        }

        if (gemSourceType == GemSourceType.ALL || gemSourceType == GemSourceType.Traits)
        {
            if (definition.isSet && definition.r.AllTraits.isSet)
            {
                var gemTraits = definition.r.AllTraits.r;
                for (int i = 0; i < gemTraits.Count; i++)
                {
                    var ptr = gemTraits[i];

                    var tr = (TerrainTrait)ptr.trait;
                    if(tr.HasScaleGem)
                    {
                        var res = tr.ScaleGem;
                        if(Creature.GemFunc(res, gemFuncType))
                            total += res.max;
                    }
                }
            }

            for (int i = 0; i < DynamicTraits.Pairs.Count; i++)
            {
                var dpair = DynamicTraits.Pairs[i];
                var tr = (TerrainTrait) dpair.ptr.trait;
                if (tr.HasScaleGem)
                {
                    var res = tr.ScaleGem;
                    if(Creature.GemFunc(res, gemFuncType))
                        total += res.max;
                }
            }

            
        }
        
        return total;
    }
    /// <summary>
    /// Cached scale totals. Parameters reach the gem function through static fields on Creature,
    /// and every argument is folded into one key.
    /// </summary>
    public int GetTotGemsForScale(ScaleDefinition scale,
        bool forLowering,
        GemSourceType gemSourceType = GemSourceType.ALL,
        GameElementDefinition parameterDef = null)
    {
        // Key = scale ID × 100000 + 1000 when lowering + source type × 10000 + definition ID;
        // scale 3, lowering, type 2 and definition 7 give 321007.
        int idAndType = scale.ID * 100000 + (forLowering?1000:0) + ((int)gemSourceType * 10000) + (parameterDef != null ? parameterDef.ID :0);
        if (totGemsCacheForScale.TryGetValue(idAndType, out int value))
        {
            return value;
        }
        
        Creature.GemFuncParam2 = scale;
        Creature.GemFuncParam3 = forLowering;
        if (parameterDef != null)
            gameElemenetDefRef.Set(parameterDef);
        else
            gameElemenetDefRef.Unset();
        int total = GetTotalGemsWithFunc(GemFuncType.Scale, gameElemenetDefRef, gemSourceType);

        totGemsCacheForScale[idAndType] = total;
        return total;
    }

    private Ref<GameElementDefinition> gameElemenetDefRef = new Ref<GameElementDefinition>();
    public bool skipDesaturation;

    /// <summary>
    /// Gives every child sprite renderer either the desaturated material or the shared game
    /// material, depending on the global mode and this terrain's skipDesaturation flag.
    /// </summary>
    public void RefreshDesaturation()
    {
        if (MaterialHelper.DESATURATED_MODE_ON && !skipDesaturation)
        {
            foreach (var sprRend in this.GetComponentsInChildren<SpriteRenderer>())
            {
                sprRend.sharedMaterial = Game.I.materialHelper.GetUIMaterial(PulseColor.DESATURATED);
            }
        }
        else
        {
            foreach (var sprRend in this.GetComponentsInChildren<SpriteRenderer>())
            {
                sprRend.sharedMaterial = Game.I.spritesHandler.SharedGameMaterial;
            }
        }
    }

    /// <summary>
    /// A value type, so lookups return copies; only the pivot inside it, a reference, can change
    /// what the list holds.
    /// </summary>
    [Serializable]
    private struct PlacedProp
    {
        public GameObject propGo;
        public TerrainDefinition relatedDef;
        public Take<Transform> pivot;
    }
}
