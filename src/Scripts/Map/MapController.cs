/*
 * Builds and maintains the tile map of the play area. Terrain definitions are loaded once into a
 * static, case-insensitive name cache, and one pooled MapTerrain is placed per grid cell.
 * RegenerateTerrain then fills the map through a chain of coroutine stages: a base fill, noise
 * layers, clumps, a river, elder-specific carving, checks for enough special tiles, outer-border
 * handling, water merging, a pass that applies all definitions, and bounty placement. Most stages
 * only prepare definitions on terrains, and ApplyAllCurrentDefinitions commits them later, so the
 * stage order decides the final map. Long loops yield through CheckFrameElapsed to spread work
 * across frames, while Notify paces loading messages and SideNarrationWhileLoading waits for the
 * game's offscreen-phase event. The class also answers tile lookups by index, map id, cell or
 * position, rebuilds tile edges, draws reachable-area borders and roads through RoadController and
 * the walkable grid, and caches gem totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

/// <summary>
/// Scene component that owns the terrain grid and its outer terrains; it takes part in clearing
/// through IClearable.Clear and in saving through ISaveable by exposing saveData. Almost every
/// method reads the Game.I, GConfig.I and CRandom.I singletons, so it only works once those exist
/// and Initialise has given it a Grid.
/// </summary>
public class MapController : MonoBehaviour, IClearable, ISaveable
{
    /// <summary>
    /// Visible-range bounds; the only write in this class is at the end of RegenerateTerrain, which
    /// sets seeMaxX to half the grid width (15 for a 30-wide grid).
    /// </summary>
    public int seeMinX;
    public int seeMaxX;
    public int seeMinY;
    public int seeMaxY;

    /// <summary>
    /// Template for the terrain pool built in InstantiateTerrain; it is deactivated right after the
    /// pool is created so the template itself stays out of view, while buildingPrefab is handed to
    /// every pooled terrain.
    /// </summary>
    public GameObject terrainPrefab;
    public GameObject buildingPrefab;
    public VolcanoController VolcanoController;

    /// <summary>
    /// Indexed [i, j] with i running along gridSizeX and j along gridSizeY; it stays null until
    /// InstantiateTerrain first runs, which is why Clear and ClearSelections test it before
    /// looping.
    /// </summary>
    public MapTerrain[,] terrains; // big array that contains all terrains
    /// <summary>
    /// Laid out as i * gridSizeY + j, so cell (2, 3) on a 30x20 grid sits at index 63;
    /// EnumerateTerrains hands this array out directly.
    /// </summary>
    private MapTerrain[] terrainsLinear; // same but linear
    /// <summary>
    /// Filled once per InstantiateTerrain in i-then-j order and returned by reference from
    /// GetAllInnerTerrains, so callers share one list; FillBounty copies it before removing
    /// entries.
    /// </summary>
    private List<MapTerrain> innerTerrainsLinearList; // same but as list, to avoid re-createion
    /// <summary>
    /// Depth constants used by GetDefaultTerrainDepth: z falls by 0.0001 per unit of y, and odd i
    /// columns drop by another 0.0001.
    /// </summary>
    private static int TERRAIN_DEPTH = 0;
    private static float TERRAIN_DEPTH_DELTA_PER_X = -0.0001f;
    private static float TERRAIN_DEPTH_DELTA_PER_Y = -0.0001f;
    /// <summary>
    /// When true, CreateRandomizedInnerBorders rolls more obstacle tiles and also fills the second
    /// column in from each side.
    /// </summary>
    private static bool MORE_OBSTRUCTED_TERRAIN = true;
    /// <summary>
    /// Public width constant; the only place it appears in this class is this declaration.
    /// </summary>
    public static int DESERT_ELDER_GAME_WIDTH = 30;

    /// <summary>
    /// Filled by LoadDataCO and shared by every instance; GetAllTerrainDefinitions returns the list
    /// itself, not a copy.
    /// </summary>
    private static List<TerrainDefinition> allTerrainDefinitions;
    /// <summary>
    /// Keys are lower-cased definition names, so lookups ignore case; LoadDataCO uses Add, so
    /// loading twice, or two names that differ only in case, throws on the duplicate key.
    /// </summary>
    private static Dictionary<string, TerrainDefinition> terrainDefCache = new Dictionary<string, TerrainDefinition>();

    private Grid grid;

    /// <summary>
    /// Band width, in tiles from each side, that FillEdgeTilesWithOuters may fill with outer
    /// terrain and that CheckEnoughSpecialTiles leaves out of its counts.
    /// </summary>
    public int FillEdgeTilesToDepth = 3;
    /// <summary>
    /// Indexed by (int)Direction: GetOuterTerrain, GetTerrainSelectable and the 0..3 loops over
    /// directions all rely on that order, so the inspector order must match the enum.
    /// </summary>
    public MapOuterTerrain[] outerMapTerrains;

    public TerrainDefinition DirtTerrainDef;

    public TerrainDefinition ImpassableDesertTerrainDef;
    public TerrainDefinition ImpassableDesertSandstorm;

    /// <summary>
    /// nTypes* sets how many bounty picks FillBountyTiles makes per category; nRequired* sets the
    /// per-pick tile cap before an elder trait's delta scales it.
    /// </summary>
    [Header("Bounties")]
    public int nTypesForest = 2;
    public int nTypesPlains = 2;
    public int nTypesWater = 3;
    public int nRequiredForest = 3;
    public int nRequiredPlains = 3;
    public int nRequiredWater = 3;

    /// <summary>
    /// Default bounty tables; a SpawningAnimalsElderTrait with a non-empty array for a category
    /// replaces the matching table in FillBountyTiles.
    /// </summary>
    public BountyData[] forestAnimalBounties;
    public BountyData[] plainsAnimalBounties;
    public BountyData[] waterAnimalBounties;

    /// <summary>
    /// Created on the first InstantiateTerrain call and kept afterwards; terrains are taken from
    /// it, one per cell.
    /// </summary>
    public PooledList<MapTerrain> mapTerrainsPool;
    /// <summary>
    /// Holds parameterizationSeed and outerDefs, one terrain ID per direction, where 0 marks a
    /// direction that received no outer land.
    /// </summary>
    public MapControllerSaveData saveData = new MapControllerSaveData();
    public ISaveData SaveData => saveData;

    /// <summary>
    /// Set by HandleFinishedLoading when the offscreen phase ends and cleared again by
    /// SideNarrationWhileLoading once it has seen it; isNarrating is true while that coroutine
    /// runs.
    /// </summary>
    private bool hasLoaded;
    public bool isNarrating;
    /// <summary>
    /// Seed modulo 4, set in RegenerateTerrain; it rotates noise-layer directions in quarter turns
    /// and shifts the ChinaWorld outer-land choice in DefineOuterLands.
    /// </summary>
    private int mapRotation;

    /// <summary>
    /// Pairs the terrain trait a tile must carry with the bounty definition placed on it;
    /// FillAnimalBounty passes both fields on to FillBounty.
    /// </summary>
    [Serializable]
    public struct BountyData
    {
        public TerrainTrait tile;
        public TerrainDefinition bounty;
    }

    /// <summary>
    /// Re-evaluated on every access, with the current elder's BaseTerrain taking priority over the
    /// global config; FillWith, GenerateClump and the closeToPlains checks compare tiles against
    /// it, so all of them follow the active elder.
    /// </summary>
    public TerrainDefinition BaseTerrainDefinition
    {
        get
        {
            if (Game.I.elderDefinitionHandler.GetCurrentElderDefinition().BaseTerrain != null)
            {
                return Game.I.elderDefinitionHandler.GetCurrentElderDefinition().BaseTerrain;
            }

            return GConfig.I.baseTerrainDef;
        }
    }

    public List<TerrainDefinition> GetAllTerrainDefinitions()
    {
        return allTerrainDefinitions;
    }

    /// <summary>
    /// The name is lower-cased before lookup, so a null name throws here before the cache is
    /// consulted.
    /// </summary>
    public TerrainDefinition GetTerrainDefByName(string name)
    {
        return terrainDefCache.SafeGet(name.ToLower());
    }

    /// <summary>
    /// Linear scan over the cached definitions; it returns the first one with a matching ID in
    /// dictionary enumeration order, or null when none matches.
    /// </summary>
    public TerrainDefinition GetTerrainDefByID(int ID)
    {
        foreach (var def in terrainDefCache.Values)
        {
            if (def.ID == ID)
            {
                return def;
            }
        }

        return null;
    }

    /// <summary>
    /// Static loader coroutine; the Pointer wrapper carries the result out of DataLoader because
    /// iterator methods cannot take ref or out parameters. It must finish before any name lookup,
    /// since every GetTerrainDefByName call reads the cache it fills.
    /// </summary>
    public static IEnumerator LoadDataCO()
    {
        Pointer<List<TerrainDefinition>> resultListP = new Pointer<List<TerrainDefinition>>();
        yield return DataLoader.LoadAllTerrainDefinitionsCO(resultListP);
        allTerrainDefinitions = resultListP.reference;
        for (int i = 0; i < allTerrainDefinitions.Count; i++)
        {
            var td = allTerrainDefinitions[i];
            terrainDefCache.Add(td.name.ToLower(), td);
        }
    }

    /// <summary>
    /// Stores the grid, finds the RoadController among the grid's children and initialises it, then
    /// builds terrains unless the grid defers generation. GetComponentInChildren returns null when
    /// no RoadController exists, and the next call then throws.
    /// </summary>
    public void Initialise(Grid grid)
    {
        // HandleFinishedLoading raises hasLoaded, which releases the wait loop at the end of
        // SideNarrationWhileLoading.
        Game.I.onFinishedOffscreenPhase += HandleFinishedLoading;

        this.grid = grid;
        roadController = grid.gameObject.GetComponentInChildren<RoadController>();
        roadController.Initialise();
        if (!Grid.SKIP_GRID_GENERATION_AT_AWAKE)
        {
            CoroutineUtils.Exec(Create());
        }
    }

    public IEnumerator Create()
    {
        yield return InstantiateTerrain();
    }

    /// <summary>
    /// Clears the building and terrain state of every tile in place; unlike InstantiateTerrain it
    /// keeps the MapTerrain objects, so the grid can be refilled without re-instantiating.
    /// </summary>
    public void Clear()
    {
        if (terrains != null)
        {
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    var t = terrains[i, j];
                    t.ClearBuilding(true, true);
                    t.ClearTerrain();
                }
            }
        }

        roadController.Clear();
    }

    /// <summary>
    /// Restore path after loading a save. The saved seed is re-applied first so parametric bonuses
    /// match the saved game, then outer lands are read back from saveData.outerDefs and the outer
    /// ring is regenerated. Roads and the walkable grid are refreshed last because both read the
    /// final terrain.
    /// </summary>
    public IEnumerator InitialisePostLoad()
    {
        SharedTerrainLogic.InitParametricBonusSeed(saveData.parameterizationSeed);
        yield return DefineOuterLands(postLoad: true);
        yield return GenerateOuterTerrains(true);

        roadController.InitialisePostLoad();
        Game.I.walkableGrid.RefreshWalkableGrid();
    }

    /// <summary>
    /// Constant false: every `!BLOCKING_LOAD` branch runs, so Notify messages are shown and
    /// SCheckFrameElapsed can ask callers to yield. If it were true, frame checks would always
    /// report false and loading would run without pauses.
    /// </summary>
    public static bool BLOCKING_LOAD => false;

    /// <summary>
    /// Creates or recreates the MapTerrain objects for every grid cell, then initialises the outer
    /// terrains. It yields whenever the frame budget runs out, so callers must wait for the
    /// coroutine before reading terrains.
    /// </summary>
    private IEnumerator InstantiateTerrain()
    {
        StopWatchHelper.StartWatch("Grid - pool generation");
        if (mapTerrainsPool == null)
        {
            mapTerrainsPool = new PooledList<MapTerrain>(terrainPrefab, 20);
            terrainPrefab.SetActiveFast(false);
        }
        StopWatchHelper.StopWatch("Grid - pool generation");

        // Tiles from an earlier build are destroyed outright rather than returned to
        // mapTerrainsPool, and the arrays below are then replaced with new ones sized to the
        // current grid.
        if (terrains != null)
        {
            for (int i = 0; i < terrains.GetLength(0); i++)
            {
                for (int j = 0; j < terrains.GetLength(1); j++)
                {
                    Destroy(terrains[i, j].gameObject);
                }
            }
        }

        StopWatchHelper.StartWatch("Grid - instantiate");
        this.terrains = new MapTerrain[grid.gridSizeX, grid.gridSizeY];
        this.terrainsLinear = new MapTerrain[grid.gridSizeX * grid.gridSizeY];
        this.innerTerrainsLinearList = new List<MapTerrain>();

        var cells = grid.GetAllCellsArray();
        int iCell = 0;

        // One pooled terrain per cell. Depth comes from the cell's position before the random
        // jitter, so jitter moves tiles only in x and y.
        while (iCell < cells.Length)
        {
            var cell = cells[iCell];
            MapTerrain terrain = mapTerrainsPool.Take();
            terrain.transform.AssignParent(transform);
            terrain.buildingPrefabGo = buildingPrefab;

            float depth = GetDefaultTerrainDepth(cell);
            float rndOffsetIntensity = GConfig.I.terrainRndOffset;
            if (rndOffsetIntensity > 0f)
            {
                // Cell is a reference type (it is null-checked elsewhere), so this jitter is
                // written into the grid's own cell and stays with it; with terrainRndOffset 0.2
                // each axis moves by up to ±0.1.
                cell.pos.x += (CRandom.I.Float() - 0.5f) * rndOffsetIntensity;
                cell.pos.y += (CRandom.I.Float() - 0.5f) * rndOffsetIntensity;
            }
            terrain.transform.position = new Vector3(cell.pos.x, cell.pos.y, depth) + Game.I.WorldPos;
            GameObject go = terrain.gameObject;
            go.SetActiveFast(true);
            // The cell keeps a link to its GameObject; Initialise then reads the cell, so both
            // must be set before that call.
            cell.go = go;

            terrain.Initialise(cell);

            terrains[cell.i, cell.j] = terrain;
            // Same layout as the terrainsLinear field, i * gridSizeY + j.
            terrainsLinear[cell.i * grid.gridSizeY + cell.j] = terrain;
            if (CheckFrameElapsed())
            {
                yield return null;
            }

            iCell++;
        }

        // Built only after every cell exists, so the list order is i-major regardless of the order
        // GetAllCellsArray returned the cells in.
        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                innerTerrainsLinearList.Add(terrains[i, j]);
            }
        }

        StopWatchHelper.StopWatch("Grid - instantiate");
        // Copies the parent's rotation so the terrain container lines up with the grid it sits
        // under.
        transform.localEulerAngles = transform.parent.localEulerAngles;

        iCell = 0;
        while (iCell < outerMapTerrains.Length)
        {
            var t = outerMapTerrains[iCell];

            // Outer terrains get a stand-alone cell flagged isOuter, whose i is their index in
            // outerMapTerrains, so code that checks isOuter routes them away from the terrains
            // array.
            Cell cell = new Cell(-1,-1,0f,0f);
            cell.isOuter = true;
            cell.i = iCell;
            
            t.Initialise(cell);
            if (CheckFrameElapsed())
            {
                yield return null;
            }
            iCell++;
        }
    }

    /// <summary>
    /// Per-cell depth: the row-based depth plus an extra -0.0001 on odd columns. Example: i = 3,
    /// pos.y = 10 gives -0.0001 * 10 + 1 * -0.0001 = -0.0011.
    /// </summary>
    public float GetDefaultTerrainDepth(Cell c)
    {
        return GetDefaultTerrainDepth(c.pos.y) + (c.i % 2) * TERRAIN_DEPTH_DELTA_PER_X;
    }

    /// <summary>
    /// Linear in y: y = 0 gives 0 and y = 20 gives -0.002, so tiles higher on screen get a lower z.
    /// </summary>
    public float GetDefaultTerrainDepth(float y)
    {
        return TERRAIN_DEPTH + TERRAIN_DEPTH_DELTA_PER_Y * y;
    }

    /// <summary>
    /// Runs alongside terrain generation, started but not awaited by RegenerateTerrain. It shows
    /// the new-game or resume messages unless the intro is skipped, then waits for hasLoaded. If
    /// the offscreen event fired before the messages ended, the flag is already true and the wait
    /// ends at once; it is reset afterwards so the next load waits again.
    /// </summary>
    public IEnumerator SideNarrationWhileLoading(bool newGame)
    {
        isNarrating = true;

        if (!TConfig.I.skipIntro)
        {
            if (newGame)
            {
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "loading_A");
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "loading_B");
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "loading_C");
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "loading_D");
            }
            else
            {
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "loading_resume_default", false);
                yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                    GameCutscenesHandler.CutTarget.None, "resume_A");
            }
        }

        while (!hasLoaded)
        {
            yield return null;
        }

        hasLoaded = false;
        isNarrating = false;
    }

    /// <summary>
    /// Subscribed in Initialise; it only raises the flag that SideNarrationWhileLoading polls.
    /// </summary>
    private void HandleFinishedLoading()
    {
        hasLoaded = true;
    }

    /// <summary>
    /// Rebuilds the map during play. First it refunds the dismantling resources of every building
    /// that is neither abandoned outside the off-season nor unreachable. Then it destroys all
    /// buildings, regenerates the terrain as a new game, and spawns the starting buildings again.
    /// </summary>
    public IEnumerator RegenerateTerrainMidGame()
    {
        foreach (Building b in Game.I.buildingsHandler.currentBuildings)
        {
            if (!b.IsAbandonedNotOffSeason && !b.IsUnreachable)
            {
                List<Resource> dismantlingResources = b.definition.DismantlingResources;
                foreach (Resource resDef in dismantlingResources)
                {
                    yield return Game.I.resourcesHandler.DirectlyAddResource(resDef);
                    Game.I.resourcesHandler.AddCheatResource(resDef);
                }
            }
        }

        // Iterates over a ToList snapshot so that FinalDestroy can change currentBuildings without
        // breaking the enumeration.
        foreach (Building b in Game.I.buildingsHandler.currentBuildings.ToList())
        {
            b.FinalDestroy(false);
        }

        yield return RegenerateTerrain(false, true, true);
        yield return Game.I.researchRandomizer.SpawnInitialBuildings(true);
    }

    /// <summary>
    /// Main generation pipeline. It picks a new parameter seed and rotation, fills the grid with
    /// the base definition, and, for a new game only, adds the structural layers and the
    /// elder-specific features. It then smooths heights, builds the outer terrain, merges lakes
    /// into the sea and applies every prepared definition. New games also get bounties, and the
    /// coroutine ends by counting walkable tiles. Notify calls separate the stages and each adds
    /// the minimum message wait.
    /// </summary>
    public IEnumerator RegenerateTerrain(bool regenerateGrid = false, bool newGame = false, bool inMidStory = false)
    {
        this.saveData.parameterizationSeed = CRandom.I.Int(100);
        // Example: seed 37 gives rotation 1, so every noise layer's direction is turned by 90
        // degrees in AddNoiseLayer.
        mapRotation = saveData.parameterizationSeed % 4;
        SharedTerrainLogic.InitParametricBonusSeed(saveData.parameterizationSeed);
        // Narration is started in parallel rather than yielded, so generation keeps running while
        // the messages play; it is skipped in the tutorial scene and right after a reroll.
        if (!Config.IN_TUTORIAL_SCENE && !Game.I.startGameController.justRerolled)
        {
            StartCoroutine(SideNarrationWhileLoading(newGame));
        }

        // Resets the message clock so the first Notify waits the full MIN_WAIT_FOR_MSG from this
        // point.
        timeSinceLastNotify = Time.time;

        if (!BLOCKING_LOAD)
        {
            yield return Notify(LocalizationEngine.GetText("map_load_0"));
        }

        yield return null;

        if (!BLOCKING_LOAD)
        {
            yield return Notify(LocalizationEngine.GetText("map_load_1"));
        }

        yield return null;
        // base state
        FillWith(BaseTerrainDefinition);

        // Only new games get noise layers, clumps and the river; otherwise the grid keeps only the
        // base fill from above when it reaches the outer-terrain and apply stages.
        if (newGame)
        {
            if (!BLOCKING_LOAD)
            {
                yield return Notify(LocalizationEngine.GetText("map_load_2"));
            }

            yield return null;

            if (!BLOCKING_LOAD)
            {
                yield return Notify(LocalizationEngine.GetText("map_load_3"));
            }

            yield return null;

            // Here we define the terrain structure
            if (!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld))
            {
                // Layer order matters because a later layer overwrites tiles an earlier one
                // prepared: forest, then mountain, wetlands, lake, the configured bonus layers,
                // elder trait layers, clumps and the river.
                yield return AddNoiseLayer(GConfig.I.forestLayer.TerrainDef, GConfig.I.forestLayer);
            }

            yield return AddNoiseLayer(GConfig.I.mountainLayer.TerrainDef, GConfig.I.mountainLayer);

            if (!BLOCKING_LOAD)
            {
                yield return Notify(LocalizationEngine.GetText("map_load_4"));
            }

            yield return null;
            yield return AddNoiseLayer(GConfig.I.wetlandsLayer.TerrainDef, GConfig.I.wetlandsLayer);

            if (!BLOCKING_LOAD)
            {
                yield return Notify(LocalizationEngine.GetText("map_load_5"));
            }

            yield return null;

            if (!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld)
                && !Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChinaWorld))
            {
                // Lakes are left out for DesertWorld and ChinaWorld; ChinaWorld gets its own water
                // channel further down.
                yield return AddNoiseLayer(GConfig.I.lakeLayer.TerrainDef, GConfig.I.lakeLayer);
            }

            foreach (var layer in GConfig.I.bonusLayers)
            {
                yield return AddNoiseLayer(layer.TerrainDef, layer);
            }

            // CHANGE TERRAIN ELDER TRAIT
            var changeTerrainTraits =
                Game.I.elderDefinitionHandler.GetTraitsFast<BonusTerrainLayerTrait>().ToList();
            // Trait layers run with applyOnTopIfPossible, so definitions flagged as additions are
            // applied on top of the existing tile instead of replacing its prepared definition.
            foreach (BonusTerrainLayerTrait trait in changeTerrainTraits)
            {
                yield return AddNoiseLayer(trait.Layer.TerrainDef, trait.Layer, applyOnTopIfPossible: true);
            }

            // Clumps and the river both run after all noise layers, so their tiles win over layer
            // results; the high-terrain layer after them changes only Height.
            yield return CreateRandomClumps();
            yield return CreateRandomRiver();

            // Raises Height to 1 wherever this layer's noise passes its threshold and leaves
            // definitions alone; FixMonotonicHeights later reshapes these raised tiles along each
            // column.
            yield return AddNoiseLayer(param => { param.Height = 1; }, GConfig.I.highTerrainLayer);
        }

        StopWatchHelper.StartWatch("RegenerateTerrain 4");

        if (!BLOCKING_LOAD)
        {
            yield return Notify(LocalizationEngine.GetText("map_load_9"));
        }

        yield return null;

        if (newGame)
        {
            if (BLOCKING_LOAD)
            {
                Game.I.cameraZoomer.ZoomOut();
                yield return new WaitForSeconds(1f);
            }

            if (!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.IslandWorld)
                && !Game.I.elderDefinitionHandler.HasCustomTrait(
                    CustomElderTraitTag.DesertWorld))
            {
                // Places HighlyFertile on tiles with the Plains trait using lake-layer noise; the
                // config offset is negated into the threshold, so a positive offset lowers it and
                // more tiles qualify.
                yield return FillBounty("Plains", "HighlyFertile", GConfig.I.lakeLayer, GConfig.I
                                            .highlyFertileOffset,
                    0, false, true, true);
            }

            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.GrannyWorld))
            {
                yield return FillBounty("Plains", "HighlyFertile", GConfig.I.grassLayer, GConfig.I
                                            .highlyFertileOffset,
                    0, false, true, true);
            }
            // Carves a one-tile-wide lake channel across the map in three overlapping pieces, with
            // the middle third jogged one tile to either side, and puts a base-terrain bridge with
            // a river tile at its centre. Example on a 30x30 grid with isHorizontal, jog +1, p1 =
            // 10 and p2 = 20: lake at x = 15 for y 0-9, at x = 16 for y 9-19 and at x = 15 for y
            // 19-29; avg = 15, so base fills x 15-17, y 14-15, and the river takes x = 16, y
            // 14-15.
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChinaWorld))
            {
                var lakeDef = Game.I.mapController.GetTerrainDefByName("Lake");
                var riverDef = Game.I.mapController.GetTerrainDefByName("River_Stones");
                bool isHorizontal = CRandom.I.RollControlled(0.5f);
                int leftBiasedOrRight = CRandom.I.RollControlled(0.5f) ? 1 : -1;

                if (isHorizontal)
                {
                    int percent1Third = Grid.GRID_SIZE_Y / 3 + (CRandom.I.IntControlled(-3, 3));
                    int percent2Third = Grid.GRID_SIZE_Y * 2 / 3 + (CRandom.I.IntControlled(-3, 3));

                    // FillArea ranges are half-open, so x from 15 to 16 fills the single column
                    // 15; each later piece starts one row earlier so the jog stays connected.
                    FillArea(Grid.GRID_SIZE_X / 2, Grid.GRID_SIZE_X / 2 + 1, 0, percent1Third, lakeDef);
                    FillArea(Grid.GRID_SIZE_X / 2 + leftBiasedOrRight, Grid.GRID_SIZE_X / 2 + 1 + leftBiasedOrRight,
                        percent1Third - 1, percent2Third, lakeDef);
                    FillArea(Grid.GRID_SIZE_X / 2, Grid.GRID_SIZE_X / 2 + 1, percent2Third - 1,
                        Grid.GRID_SIZE_Y, lakeDef);

                    int avg = (percent1Third + percent2Third) / 2;

                    // base terrainbridge
                    FillArea(Grid.GRID_SIZE_X / 2 + leftBiasedOrRight - 1, Grid.GRID_SIZE_X / 2 + 1 + leftBiasedOrRight + 1, avg - 1,
                        avg + 1, BaseTerrainDefinition);
                    
                    // river
                    FillArea(Grid.GRID_SIZE_X / 2 + leftBiasedOrRight, Grid.GRID_SIZE_X / 2 + 1 + leftBiasedOrRight, avg - 1,
                        avg + 1, riverDef);
                }
                else
                {
                    // Mirror of the branch above with the axes swapped: the channel runs along row
                    // GRID_SIZE_Y / 2, jogs up or down in the middle third, and the bridge is two
                    // columns wide and three rows tall.
                    int percent1Third = Grid.GRID_SIZE_X / 3 + (CRandom.I.IntControlled(-3, 3));
                    int percent2Third = Grid.GRID_SIZE_X * 2 / 3 + (CRandom.I.IntControlled(-3, 3));

                    FillArea(0, percent1Third, Grid.GRID_SIZE_Y / 2, Grid.GRID_SIZE_Y / 2 + 1, lakeDef);
                    FillArea(percent1Third - 1, percent2Third,
                        Grid.GRID_SIZE_Y / 2 + leftBiasedOrRight,
                        Grid.GRID_SIZE_Y / 2 + 1 + leftBiasedOrRight, lakeDef);
                    FillArea(percent2Third - 1, Grid.GRID_SIZE_X, Grid.GRID_SIZE_Y / 2, Grid.GRID_SIZE_Y / 2 + 1,
                        lakeDef);

                    int avg = (percent1Third + percent2Third) / 2;

                    // base terrain bridge
                    FillArea(avg - 1, avg + 1, Grid.GRID_SIZE_Y / 2 + leftBiasedOrRight - 1, Grid.GRID_SIZE_Y / 2 + 1 + leftBiasedOrRight + 1, BaseTerrainDefinition);

                    // river
                    FillArea(avg - 1, avg + 1,
                        Grid.GRID_SIZE_Y / 2 + leftBiasedOrRight,
                        Grid.GRID_SIZE_Y / 2 + 1 + leftBiasedOrRight, riverDef);
                }
            }

            // DesertWorld adds forest and lake only at this late stage and then plants
            // HighlyFertile using the lake layer taken from the elder's traits. That layer comes
            // from LayerFromTraits, so the elder must supply a custom lake layer; a null layer
            // reaches AddNoiseLayer, which reads layer.enabled on it.
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld))
            {
                LayerFromTraits(GConfig.I.lakeLayer.TerrainDef);
                yield return AddNoiseLayer(GConfig.I.forestLayer.TerrainDef, GConfig.I.forestLayer);
                // atop

                var lakeLayer = LayerFromTraits(GConfig.I.lakeLayer.TerrainDef);
                yield return AddNoiseLayer(GConfig.I.lakeLayer.TerrainDef, GConfig.I.lakeLayer);

                yield return FillBounty("Plains", "HighlyFertile", lakeLayer, 0.1f, 0, false, true, true);
            }

            // Runs after all new-game features so its counts see the finished inner map; it can
            // add more tiles and repeat until every requirement is met.
            yield return CheckEnoughSpecialTiles();
        }

        // Must precede edge generation and the apply pass, because both read the adjusted heights.
        FixMonotonicHeights();

        if (DEBUG_CHECK_MAP)
        {
            yield return DebugCheckDefinitions("POST FixMonotonicHeights");
        }

        // During loading the outer lands are not rolled again here; InitialisePostLoad restores
        // them from the save instead.
        yield return GenerateCompleteOuterTerrain(Game.I.IsCurrentlyLoading, regenerateGrid);

        if (DEBUG_CHECK_MAP)
        {
            yield return DebugCheckDefinitions("POST GenerateCompleteOuterTerrain");
        }

        // Lakes are merged into the sea after the outer terrain exists, so lakes touching the new
        // sea-outer border tiles are converted too.
        yield return MergeConnectedWater();

        // The first point at which prepared definitions become visible for the whole map.
        yield return ApplyAllCurrentDefinitions();

        if (newGame)
        {
            StopWatchHelper.StopWatch("RegenerateTerrain 4");
            // Bounties go on after the apply pass, and most use ApplyDefinition directly, so they
            // appear at once without another full pass.
            yield return FillBountyTiles();
        }

        Game.I.seaCreator.RestoreSeaColor();

        // Diagnostic count of walkable inner tiles; it only feeds the log line below.
        int totwalkables = 0;
        for (var i = 0; i < grid.gridSizeX; i++)
        {
            for (var j = 0; j < grid.gridSizeY; j++)
            {
                var t = terrains[i, j];
                if (t.IsWalkable())
                {
                    totwalkables++;
                }
            }
        }

        Debug.Log($"Total buildable terrains: {totwalkables} out of {grid.gridSizeX * grid.gridSizeY}");

        seeMaxX = grid.gridSizeX / 2;

        if (!BLOCKING_LOAD)
        {
            yield return Notify(LocalizationEngine.GetText("map_load_10"));
        }

        yield return null;
    }

    /// <summary>
    /// Commits each tile's prepared definition, position and hidden info state, yielding whenever
    /// the frame budget is spent.
    /// </summary>
    private IEnumerator ApplyAllCurrentDefinitions()
    {
        for (var i = 0; i < grid.gridSizeX; i++)
        {
            for (var j = 0; j < grid.gridSizeY; j++)
            {
                ApplyCurrentDefinition(terrains[i, j]);
                if (CheckFrameElapsed())
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// When true, each debug checkpoint applies everything prepared so far, logs the stage name and
    /// pauses the editor through Debug.Break, so generation can be inspected step by step.
    /// </summary>
    public static bool DEBUG_CHECK_MAP = false;

    public IEnumerator DebugCheckDefinitions(string reason)
    {
        yield return ApplyAllCurrentDefinitions();
        Debug.LogError("[Debug Check Map] " + reason);
        Debug.Break();
    }

    /// <summary>
    /// Builds everything at and beyond the map rim in a fixed order: random border tiles, rolled
    /// outer lands (skipped while loading), out-structures, then, when dynamic outer terrains are
    /// on, edge bands, eroded corners, a forest rim and the final outer-ring conversion.
    /// </summary>
    public IEnumerator GenerateCompleteOuterTerrain(bool isCurrentlyLoading, bool regenerateGrid)
    {
        yield return CreateOuterBorderTiles();

        if (!isCurrentlyLoading)
        {
            yield return DefineOuterLands();
        }

        if (DEBUG_CHECK_MAP)
        {
            yield return DebugCheckDefinitions("POST CreateOuterBorderTiles");
        }

        yield return GenerateStartOutStructures();

        if (GConfig.I.dynamicOuterTerrains)
        {
            yield return FillEdgeTilesWithOuters();
            
            if (DEBUG_CHECK_MAP)
            {
                yield return DebugCheckDefinitions("POST FillEdgeTilesWithOuters");
            }

            // Corner erosion. A tile's distance to its nearest vertical edge plus its distance to
            // its nearest horizontal edge must be under 10 for it to take the outer terrain of its
            // dominant side. Example, 30x30: (2, 3) has distances 2 and 3, sum 5, and |x| 13 > |y|
            // 12 with x left of centre, so it takes the W outer terrain; (15, 1) sums to 16 and is
            // kept. When |x| equals |y| the N/S branch decides.
            if (GConfig.I.erodeCorners > 0)
            {
                for (int i = 0; i < grid.gridSizeX; i++)
                {
                    for (int j = 0; j < grid.gridSizeY; j++)
                    {
                        Direction preferredDir = default;
                        int centeredPosX = i - (grid.gridSizeX / 2);
                        int centeredPosY = j - (grid.gridSizeY / 2);
                        int absX = Mathf.Abs(centeredPosX);
                        int absY = Mathf.Abs(centeredPosY);
                        int distX = grid.gridSizeX / 2 - absX;
                        int distY = grid.gridSizeY / 2 - absY;
                        int sumDist = distX + distY;
                        if (sumDist < 10)
                        {
                            preferredDir = absX > absY ?
                                centeredPosX > 0 ? Direction.E : Direction.W :
                                centeredPosY > 0 ? Direction.N : Direction.S;

                            TerrainDefinition outerDef =
                                Game.I.mapController.GetOuterTerrain(preferredDir).Definition;

                            FillAt(i, j, outerDef);

                            if (CheckFrameElapsed())
                            {
                                yield return null;
                            }
                        }
                    }
                }
            }

            if (DEBUG_CHECK_MAP)
            {
                yield return DebugCheckDefinitions("POST ERODED");
            }

            // replace walkable border tiles with outer forest
            if (GConfig.I.replaceOuterWalkableWithForest)
            {
                for (int i = 0; i < grid.gridSizeX; i++)
                {
                    for (int j = 0; j < grid.gridSizeY; j++)
                    {
                        // Skips every tile not in the first or last row or column, so only the
                        // one-tile ring is visited.
                        if (i != 0 && j != 0 && i != grid.gridSizeX - 1 && j != grid.gridSizeY - 1)
                        {
                            continue;
                        }
                        if (!terrains[i, j].Outer && terrains[i, j].Definition.walkable)
                        {
                            string defName = "Forest";
                            FillAt(i, j, GetTerrainDefByName(defName + "_Outer"));
                            if (CheckFrameElapsed())
                            {
                                yield return null;
                            }
                        }
                    }
                }

            }


            if (DEBUG_CHECK_MAP)
            {
                yield return DebugCheckDefinitions("POST OUTER REPLACED");
            }

            // Converting the rest of the ring to *_Outer definitions happens only outside loading;
            // InitialisePostLoad calls GenerateOuterTerrains itself.
            if (!isCurrentlyLoading)
            {
                yield return GenerateOuterTerrains(regenerateGrid);
            }

            if (DEBUG_CHECK_MAP)
            {
                yield return DebugCheckDefinitions("POST GENERATE OUTER");
            }
        }
    }

    /// <summary>
    /// Time of the last Notify, or of the reset at the start of RegenerateTerrain; Notify measures
    /// its minimum delay from here.
    /// </summary>
    private float timeSinceLastNotify;
    public bool CheckFrameElapsed(float multiplier = 1f)
    {
        return SCheckFrameElapsed(multiplier);
    }

    /// <summary>
    /// Throttle for the frame check: with SKIP_CHECKS = 3 the first three calls return false
    /// without reading the timer and the fourth checks it; the default 0 checks every call.
    /// </summary>
    public static int SKIP_CHECKS = 0;
    public static int currentSkipChecks = 0;
    public static bool SCheckFrameElapsed(float multiplier = 1f)
    {
        if (currentSkipChecks < SKIP_CHECKS)
        {
            currentSkipChecks++;
            return false;
        }
        currentSkipChecks = 0;

        // Example at frameTime 1/60: the target is about 16.7 ms, so the caller yields once the
        // frame passes about 20 ms (×1.2, also scaled by multiplier), and an error is logged past
        // about 25 ms (×1.5, not scaled). The time compared is whatever FrameTimer reports.
        float targetFrameTimeMilliseconds = GConfig.I.frameTime * 1000f;
        // if the frame took 20% more than the target frame time, return true and wait for the next frame
        long ms = FrameTimer.I.ElapsedMilliseconds;
        bool elapsed = !BLOCKING_LOAD && ms >
                       percentForElapsed * targetFrameTimeMilliseconds * multiplier;
        if (elapsed && ms > percentForLog * targetFrameTimeMilliseconds)
        {
            Cat.Debug.LogError(string.Format("Elapsed frame too large! MS is {0}", ms));
        }

        return elapsed;
    }

    // 33.3 ms at 30 FPS
    // 16.6 ms at 60 FPS
    private static float percentForElapsed = 1.2f;
    /// <summary>
    /// Ratio past which an over-budget frame is logged as an error; it is checked only when the
    /// frame already counts as elapsed.
    /// </summary>
    private static float percentForLog = 1.5f;

    /// <summary>
    /// Shows a loading message and holds each one for at least MIN_WAIT_FOR_MSG seconds: if the
    /// previous message appeared 0.5 s ago, it first waits 1.5 s. With intro texts disabled it
    /// returns at once and leaves the clock unchanged.
    /// </summary>
    public IEnumerator Notify(string msg)
    {
        if (!GConfig.I.enableIntroTexts)
        {
            yield break;
        }

        float duration = Time.time - timeSinceLastNotify;
        float delay = MIN_WAIT_FOR_MSG - duration;
        if (delay > 0f && !BLOCKING_LOAD)
        {
            yield return new WaitForSeconds(delay);
        }

        Debug.Log(msg + $" T: {duration}");
        timeSinceLastNotify = Time.time;
        Game.I.cameraIntroController.introAreaController.ShowLoadingText(msg);
    }

    /// <summary>
    /// Must run after terrains are regenerated and applied, because edges are chosen from each
    /// tile's applied definition and height.
    /// </summary>
    public void OnGameStartedOffscreen()
    {
        // After terrains are regenerated
        RegenerateEdges();
    }

    /// <summary>
    /// Finds every OuterBorderCreator, clears mists once through the first one and then lets each
    /// rebuild its own; the scene needs at least one creator, or indexing the empty array throws.
    /// </summary>
    public void RegenerateMists()
    {
        var cs = FindObjectsOfType<OuterBorderCreator>();
        cs[0].ClearMists();
        for (int i = 0; i < cs.Length; i++)
        {
            var c = cs[i];
            c.RegenerateMists();
        }
    }

    /// <summary>
    /// Found on the first GenerateOuterTerrains call and reused afterwards, so creators added to
    /// the scene later are not picked up.
    /// </summary>
    private OuterBorderCreator[] outerCreators;

    /// <summary>
    /// Re-initialises the outer border creators, then swaps each non-outer tile in the outermost
    /// ring for the "_Outer" variant of its definition. Example: a Lake tile on the rim becomes
    /// Lake_Outer if that definition exists, and Mountain_Outer otherwise.
    /// </summary>
    public IEnumerator GenerateOuterTerrains(bool regenerateGrid)
    {
        if (!GConfig.I.dynamicOuterTerrains)
        {
            yield break;
        }
        
        if (outerCreators == null)
        {
            outerCreators = FindObjectsOfType<OuterBorderCreator>();
        }

        // The mists are cleared once, through the first creator, before any creator is
        // initialised.
        outerCreators[0].ClearMists();
        
        for (int i = 0; i < outerCreators.Length; i++)
        {
            var c = outerCreators[i];
            yield return c.Initialise(Game.I.grid, true, regenerateGrid, true);
            if (CheckFrameElapsed())
            {
                yield return null;
            }
        }

        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                // Visits only the first and last row and column; all other tiles are skipped.
                if (i != 0 && j != 0 && i != grid.gridSizeX - 1 && j != grid.gridSizeY - 1)
                {
                    continue;
                }
                
                 if (!terrains[i, j].Outer)
                        {
                            string defName = terrains[i, j].Definition.name;
                            TerrainDefinition newDef =
                                GetTerrainDefByName(defName + "_Outer");
                            if (newDef == null)
                            {
                                Debug.LogWarning("Reverting to a Mountain");
                                newDef = Game.I.mapController.GetTerrainDefByName("Mountain_Outer");
                            }

                            FillAt(i, j, newDef);
                            if (CheckFrameElapsed())
                            {
                                yield return null;
                            }
                        }
            }
        }
    }

    /// <summary>
    /// For each side, walks the band FillEdgeTilesToDepth tiles deep and fills it with that side's
    /// outer terrain to a depth that varies along the side with Perlin noise. Corners are visited
    /// by two sides, and the later side overwrites the earlier one.
    /// </summary>
    private IEnumerator FillEdgeTilesWithOuters()
    {
        if (!GConfig.I.dynamicOuterTerrains)
        {
            yield break;
        }

        for (int iDir = 0; iDir < 4; iDir++)
        {
            Direction dir = (Direction) iDir;

            TerrainDefinition terrainAtOuter = Game.I.mapController.GetOuterTerrain(dir).Definition;

            int sideMax = 0;
            Vector2Int depthVector = Vector2Int.zero;
            Vector2Int sideVector = Vector2Int.zero;
            Vector2Int startCell = Vector2Int.zero;
            // Each side gets a start cell on its edge, a step along the edge and a step pointing
            // inward; N, for example, starts at the top row, steps along x and moves down into the
            // map.
            switch (dir)
            {
                case Direction.N:
                    depthVector.y = -1;
                    sideVector.x = 1;
                    sideMax = grid.gridSizeX;
                    startCell.y = grid.gridSizeY - 1;
                    break;
                case Direction.S:
                    depthVector.y = 1;
                    sideVector.x = 1;
                    sideMax = grid.gridSizeX;
                    break;
                case Direction.E:
                    depthVector.x = -1;
                    sideVector.y = 1;
                    sideMax = grid.gridSizeY;
                    startCell.x = grid.gridSizeX - 1;
                    break;
                case Direction.W:
                    depthVector.x = 1;
                    sideVector.y = 1;
                    sideMax = grid.gridSizeY;
                    break;
            }

            int toDepth = FillEdgeTilesToDepth;
            for (int iSide = 0; iSide < sideMax; iSide++)
            {
                // Example with depth 3: noise 0.5 rounds 1.5 to 2, giving threshold 1 and filling
                // depths 0 and 1; noise 0 gives threshold 3 and fills all three. The noise sample
                // depends only on iSide, so all four sides share one depth profile.
                int borderThreshold = toDepth - Mathf.RoundToInt(Mathf.PerlinNoise(iSide / 8.0f, 0f) *
                                                                 FillEdgeTilesToDepth);
                for (int iDepth = 0; iDepth < toDepth; iDepth++)
                {
                    bool shouldFill = iDepth <= borderThreshold;

                    int x = startCell.x + sideVector.x * iSide + depthVector.x * iDepth;
                    int y = startCell.y + sideVector.y * iSide + depthVector.y * iDepth;

                    if (shouldFill)
                    {
                        FillAt(x, y, terrainAtOuter);
                    }

                    if (CheckFrameElapsed())
                    {
                        yield return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes heights non-decreasing up each column. A drop is raised to the last height seen (0, 1,
    /// 0 becomes 0, 1, 1), and a rise of exactly 2 lowers the tile below to one step (0, 2 becomes
    /// 1, 2). Each column starts from height 0.
    /// </summary>
    private void FixMonotonicHeights()
    {
        for (int i = 0; i < grid.gridSizeX; i++)
        {
            int lastHeight = 0;
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                int diff = terrains[i, j].Height - lastHeight;
                if (diff > 0)
                {
                    if (j > 0)
                    {
                        if (diff == 2)
                        {
                            // taller than 1
                            terrains[i, j - 1].Height = terrains[i, j].Height - 1;
                        }
                    }
                    lastHeight = terrains[i, j].Height;
                }
                else if (diff < 0)
                {
                    terrains[i, j].Height = lastHeight;
                }
            }
        }
    }

    /// <summary>
    /// Returns the custom layer of the first ChangeTerrainChanceElderTrait entry whose definition
    /// ID matches tDef and that uses a custom layer, or null when none does.
    /// </summary>
    private MapNoiseLayer LayerFromTraits(TerrainDefinition tDef)
    {
        var changeTerrainTraits = Game.I.elderDefinitionHandler.GetTraitsFast<ChangeTerrainChanceElderTrait>();
        foreach (var tr in changeTerrainTraits)
        {
            ChangeTerrainChanceElderTrait trait = (ChangeTerrainChanceElderTrait) tr;
            foreach (var pair in trait.List)
            {
                if (pair.TerrainDef.ID == tDef.ID)
                {
                    if (pair.UseCustomLayer)
                    {
                        return pair.CustomLayer;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Runs a noise layer for a definition after applying elder trait overrides. Locked definitions
    /// and trait entries marked DisableIt stop it outright. A matching entry adds its Delta to the
    /// threshold, so a positive delta means fewer tiles, and it may swap in a custom layer; when
    /// several entries match, the last one wins because the loop does not break.
    /// </summary>
    private IEnumerator AddNoiseLayer(TerrainDefinition tDef, MapNoiseLayer layer, float thresholdOffset = 0f,
        bool applyOnTopIfPossible = false)
    {
        if (!tDef.IsUnlocked())
        {
            yield break;
        }
        MapNoiseLayer usedLayer = new MapNoiseLayer();
        usedLayer = layer;

        float deltaThreshold = 0f;

        // CHANGE TERRAIN ELDER TRAIT
        var changeTerrainTraits = Game.I.elderDefinitionHandler.GetTraitsFast<ChangeTerrainChanceElderTrait>();
        foreach (var tr in changeTerrainTraits)
        {
            ChangeTerrainChanceElderTrait trait = (ChangeTerrainChanceElderTrait) tr;
            foreach (var pair in trait.List)
            {
                if (pair.TerrainDef.ID == tDef.ID)
                {
                    deltaThreshold = pair.Delta;
                    if (pair.DisableIt)
                    {
                        Debug.Log("Map: layer " + tDef.name + " disabled");
                        yield break; // we don't want it :)
                    }

                    if (pair.UseCustomLayer)
                    {
                        usedLayer = pair.CustomLayer;
                    }
                }
            }
        }

        // For additions requested on top, ApplyDefinition is called without the replace flag;
        // everything else is only prepared and waits for the final apply pass.
        yield return AddNoiseLayer(param =>
        {
            if (applyOnTopIfPossible && tDef.addition)
            {
                param.ApplyDefinition(tDef, false, false);
            }
            else
            {
                PrepareDefinition(param, tDef);
            }
        },
            usedLayer,
            thresholdOffset + deltaThreshold);
    }

    /// <summary>
    /// Turns a layer's configured ranges into one concrete sample: frequency, threshold and
    /// off-centre focus each get a uniform random spread, and the phase is random when randomPhase
    /// is set. Each call draws new values, which is why FillBounty's retry cycles see different
    /// shapes. Disabled layers return without drawing.
    /// </summary>
    private IEnumerator AddNoiseLayer(Action<MapTerrain> action, MapNoiseLayer layer, float thresholdOffset = 0f)
    {
        if (!layer.enabled)
        {
            yield break;
        }

        Vector2 phase = layer.phase;
        if (layer.randomPhase)
        {
            phase.x = CRandom.I.Float() * 100;
            phase.y = CRandom.I.Float() * 100;
            lastRandomPhase = phase;
        }

        yield return AddNoiseLayer(action,
            layer.freq.x + CRandom.I.Float(-layer.rndFreq.x, layer.rndFreq.x),
            layer.freq.y + CRandom.I.Float(-layer.rndFreq.y, layer.rndFreq.y),
            (layer.threshold + thresholdOffset + CRandom.I.Float(-layer.rndThreshold,
                layer.rndThreshold)),
            phase.x, phase.y,
            layer.offCenterFocus.x + CRandom.I.Float(-layer.rndOffCenterFocus.x,
                layer.rndOffCenterFocus.x),
            layer.offCenterFocus.y + CRandom.I.Float(-layer.rndOffCenterFocus.y,
                layer.rndOffCenterFocus.y),
            layer.direction,
            layer.directionFocus
        );
    }

    private Vector2 lastRandomPhase;

    
    // 0.08 looks good
    // random terrain elevation is nice
    private IEnumerator AddNoiseLayer(Action<MapTerrain> action,
        float xFreq, float yFreq, float threshold, float phaseX, float phaseY,
        float offCenterFocusX, float offCenterFocusY,
        Vector2 direction, float directionFocus)
    {
        // Core noise pass. The layer's direction point is rotated by mapRotation quarter turns
        // around the map centre (0.5, 0.5), so a point in the middle of one side moves to the
        // middle of a neighbouring side. Every tile whose score reaches the threshold gets the
        // action; tiles are visited with i ascending and j descending, which decides which tiles a
        // capped FillBounty reaches first.
        direction -= new Vector2(0.5f, 0.5f);
        switch (mapRotation)
        {
            case 1:
                direction = direction.Rotate(90);
                break;
            case 2:
                direction = direction.Rotate(180);
                break;
            case 3:
                direction = direction.Rotate(270);
                break;
        }

        direction += new Vector2(0.5f, 0.5f);

        // maxX range 0.0 - 0.25f
        // maxY range 0.0 - 0.25f

        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = grid.gridSizeY - 1; j >= 0; j--)
            {
                MapTerrain terrain = terrains[i, j];
                float noise = Mathf.PerlinNoise(phaseX + i * xFreq, phaseY + j * yFreq);
                // Centre term runs from -0.25 at the centre to +0.25 at the edges: on a 30-wide
                // grid i = 15 gives -0.25 and i = 0 gives 0.25. A positive offCenterFocus favours
                // edges and a negative one favours the middle.
                float centerDistX = Mathf.Abs(grid.gridSizeX / 2f - i) / grid.gridSizeX -
                                    0.25f;
                float centerDistY = Mathf.Abs(grid.gridSizeY / 2f - j) / grid.gridSizeY -
                                    0.25f;

                float noiseWithFocus = noise + (centerDistX * offCenterFocusX +
                                                centerDistY * offCenterFocusY);
                float dirX = (i * 1.0f / grid.gridSizeX);
                float dirY = (j * 1.0f / grid.gridSizeY);

                // Direction term is 0.5 when the tile lies at the direction point's coordinate, 0
                // at a distance of 0.5, and negative beyond that, so directionFocus pushes the
                // layer toward that point.
                float distanceX = 0.5f * (1f - 2f * Mathf.Abs(dirX - direction.x));
                float distanceY = 0.5f * (1f - 2f * Mathf.Abs(dirY - direction.y));

                if (noiseWithFocus + (distanceX * directionFocus +
                                      distanceY * directionFocus) >= threshold)
                {
                    action(terrain);
                    if (CheckFrameElapsed())
                    {
                        yield return null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls, or restores from the save, an outer land for each of the four directions and records
    /// its ID in saveData.outerDefs. The chosen definition is set on the matching MapOuterTerrain
    /// and may also fill the first row or column on that side.
    /// </summary>
    private IEnumerator DefineOuterLands(bool postLoad = false)
    {
        if (!GConfig.I.forcedOuterLands)
        {
            yield break;
        }

        bool loadThem = Game.I.IsCurrentlyLoading && saveData.outerDefs.HasElements();
        // On load a stored 0 skips the direction; on a fresh roll a failed outerLandsChance skips
        // it and leaves its slot at 0.
        for (int iDir = 0; iDir < 4; iDir++)
        {
            // a loaded game has the lands it was given (none where the roll failed: ID 0)
            if (loadThem ? saveData.outerDefs[iDir] == 0 : !CRandom.I.RollControlled(GConfig.I.outerLandsChance))
            {
                continue;
            }

            TerrainDefinition definition;
            if (loadThem)
            {
                definition =
                    DefinitionsHelper.GetDefinitionByID<TerrainDefinition>(
                        saveData.outerDefs[iDir]);
            }
            else
            {
                if (!saveData.outerDefs.HasElements())
                {
                    saveData.outerDefs = new int[4];
                }

                string[] possibleStrings =
                {
                    "Sea_Outer",
                    "Mountain_Outer",
                    "Forest_Outer",
                };
                // Default weights give Sea 1/5.5 (about 18%), Mountain 1.5/5.5 (about 27%) and
                // Forest 3/5.5 (about 55%). The elder overrides below run in order, so when
                // several traits apply the last one wins, with ShamanWorld last.
                float[] possibleWeights =
                {
                    1,
                    1.5f,
                    3,
                };
                if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld))
                {
                    possibleStrings = new[]
                    {
                        "Desert_Outer",
                    };
                    possibleWeights = new[]
                    {
                        1f,
                    };
                }
                if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.IslandWorld))
                {
                    possibleStrings = new[]
                    {
                        "Sea_Outer",
                    };
                    possibleWeights = new[]
                    {
                        1f,
                    };
                }
                if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChinaWorld))
                {
                    // ChinaWorld fixes Mountain where (iDir + mapRotation) % 4 is 0 and Forest
                    // where it is 2; for the other two values the list chosen before this check
                    // stays in place.
                    switch ((iDir + mapRotation) % 4)
                    {
                        case 0:
                            possibleStrings =
                                new string[]
                                {
                                    "Mountain_Outer",
                                };
                            possibleWeights = new float[]
                            {
                                1,
                            };
                            break;
                        case 2:
                            possibleStrings =
                                new string[]
                                {
                                    "Forest_Outer",
                                };
                            possibleWeights = new float[]
                            {
                                1,
                            };
                            break;
                    }
                }
                if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ShamanWorld))
                {
                    possibleStrings =
                        new string[]
                        {
                            "Forest_Outer",
                        };
                    possibleWeights = new float[]
                    {
                        1,
                    };
                }

                string selected =
                    RandomUtilities.WeightedSelect(possibleStrings, possibleWeights);
                definition = GetTerrainDefByName(selected);
                saveData.outerDefs[iDir] = definition.ID;
            }

            Direction dir = (Direction) iDir;
            // Fills the single outermost row or column on that side with the outer land itself,
            // using half-open ranges, e.g. N fills row GRID_SIZE_Y - 1 across all columns.
            if (GConfig.I.outerForceFirstRow)
            {
                switch (dir)
                {
                    case Direction.NONE:
                        break;
                    case Direction.N:
                        FillArea(0, Grid.GRID_SIZE_X, Grid.GRID_SIZE_Y - 1, Grid.GRID_SIZE_Y,
                            definition);
                        break;
                    case Direction.E:
                        FillArea(Grid.GRID_SIZE_X - 1, Grid.GRID_SIZE_X, 0, Grid.GRID_SIZE_Y,
                            definition);
                        break;
                    case Direction.S:
                        FillArea(0, Grid.GRID_SIZE_X, 0, 1, definition);
                        break;
                    case Direction.W:
                        FillArea(0, 1, 0, Grid.GRID_SIZE_Y, definition);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            GetOuterTerrain(dir).SetTerrainDefinition(definition);
            if (CheckFrameElapsed())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Assigns a random base definition to each of the four outer terrains and draws the inner
    /// border lines with their "_Outer" variants. The left and right lines can sit up to a few
    /// columns inside the grid, and two random cutoffs split the right column and the bottom and
    /// top rows between two border definitions.
    /// </summary>
    private IEnumerator CreateOuterBorderTiles()
    {
        if (!GConfig.I.dynamicOuterTerrains)
        {
            yield break;
        }

        // CAREFUL it is not left and right, it is more "first first col/row" and "second first col/row"
        if (!GConfig.I.forcedOuterBorderTiles)
        {
            // The remaining steps need both dynamic outer terrains and forced border tiles
            // switched on.
            yield break;
        }

        int minX = CRandom.I.IntControlled(0, 3);
        int maxX = Grid.GRID_SIZE_X - CRandom.I.IntControlled(0, 3);
        int minY = 0;
        int maxY = Grid.GRID_SIZE_Y;

        string[] toChooseFrom1 = new[] {"Forest", "Mountain", "Sea", "Lake"};
        string[] toChooseFrom2 = new[] {"Forest", "Mountain", "Sea", "Lake", "Grass"};
        string[] toChooseFrom3 = new[] {"Forest", "Mountain", "Sea", "Lake"};
        string[] toChooseFrom4 = new[] {"Forest", "Mountain", "Sea", "Lake", "Grass"};

        string n = RandomUtilities.ChooseOne(toChooseFrom1);
        string e = RandomUtilities.ChooseOne(toChooseFrom2);
        string s = RandomUtilities.ChooseOne(toChooseFrom3);
        string w = RandomUtilities.ChooseOne(toChooseFrom4);

        outerMapTerrains[0].definition = GetTerrainDefByName(n);
        outerMapTerrains[1].definition = GetTerrainDefByName(e);
        outerMapTerrains[2].definition = GetTerrainDefByName(s);
        outerMapTerrains[3].definition = GetTerrainDefByName(w);

        TerrainDefinition borderN = GetTerrainDefByName(n + "_Outer");
        TerrainDefinition borderE = GetTerrainDefByName(e + "_Outer");
        TerrainDefinition borderS = GetTerrainDefByName(s + "_Outer");
        TerrainDefinition borderW = GetTerrainDefByName(w + "_Outer");

        // A negative cutoffE_S splits the right column at row -cutoffE_S (S below, E above); a
        // positive one splits the bottom row at that column (E left, S right). cutoffW_N splits
        // the top row between N and W in the same way.
        int cutoffE_S = CRandom.I.IntControlled(-maxY, maxX);
        int cutoffW_N = CRandom.I.IntControlled(minX, maxX);

        FillArea(minX, minX + 1, minY, maxY, borderW);
        if (CheckFrameElapsed())
        {
            yield return null;
        }
        if (cutoffE_S < 0)
        {
            FillArea(maxX - 1, maxX, minY, -cutoffE_S, borderS);
            FillArea(maxX - 1, maxX, -cutoffE_S, maxY, borderE);
        }
        else
        {
            FillArea(maxX - 1, maxX, minY, maxY, borderE);
        }
        if (CheckFrameElapsed())
        {
            yield return null;
        }
        if (cutoffE_S > 0)
        {
            FillArea(minX, cutoffE_S, minY, minY + 1, borderE);
            FillArea(cutoffE_S, maxX, minY, minY + 1, borderS);
        }
        else
        {
            FillArea(minX, maxX, minY, minY + 1, borderS);
        }
        if (CheckFrameElapsed())
        {
            yield return null;
        }

        FillArea(minX, cutoffW_N, maxY - 1, maxY, borderN);
        FillArea(cutoffW_N, maxX, maxY - 1, maxY, borderW);
        if (CheckFrameElapsed())
        {
            yield return null;
        }
    }
    
    /// <summary>
    /// Repeats until one full pass finds every requirement met. Each pass recomputes placement
    /// distances, counts forest, mountain and water tiles on the map and, among road-reachable
    /// tiles, in the start area, marking counted tiles as startArea. It fixes only the first
    /// requirement that fails, in the order map forest, map mountain, map water, start reachables,
    /// start mountains, start forest, start water, and then counts again.
    /// </summary>
    private IEnumerator CheckEnoughSpecialTiles()
    {
        bool checkAgain = false;
        do
        {
            checkAgain = false;
            Game.I.BuildingPlacementHandler.RecomputeDistances(true);
            // Normal elders need the start area supplied; ChinaWorld and IslandWorld instead need
            // enough of each feature anywhere on the map and a smaller reachable area.
            bool mustHaveForestAtStart = !Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld);
            bool mustHaveMountainsAtStart = !Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld);
            bool mustHaveReachablesAtStart = !Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld);
            bool mustHaveWaterAtStart = !Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld);

            bool mustHaveForestOnMap = false;
            bool mustHaveMountainOnMap = false;
            bool mustHaveWaterOnMap = false;
            
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChinaWorld))
            {
                mustHaveReachablesAtStart = false;
                mustHaveForestAtStart = false;
                mustHaveMountainsAtStart = false;
                mustHaveWaterAtStart = false;
                mustHaveForestOnMap = true;
                mustHaveMountainOnMap = true;
                mustHaveWaterOnMap = true;
            }
            
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.IslandWorld))
            {
                mustHaveReachablesAtStart = false;
                mustHaveForestAtStart = false;
                mustHaveMountainsAtStart = false;
                mustHaveWaterAtStart = false;
                mustHaveForestOnMap = true;
                mustHaveMountainOnMap = true;
                mustHaveWaterOnMap = true;
            }

            int minForestsInMap = 6;
            int minMountainsInMap = 6;
            int minWaterInMap = 6;
            int minForestsAtStart = 6;
            int minMountainsAtStart = 6;
            int minWaterAtStart = 6;
            int minReachableAtStart = 120;
            
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.IslandWorld))
            {
                minReachableAtStart = 30;
            }
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChinaWorld))
            {
                minReachableAtStart = 60;
            }
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld))
            {
                minReachableAtStart = 80;
            }
            int nReachableTilesAtStart = 0;
            int nMountainAtStart = 0;
            int nForestAtStart = 0;
            int nWaterAtStart = 0;
            int nMountainInMap = 0;
            int nForestInMap = 0;
            int nWaterInMap = 0;


            for (var i = 0; i < grid.gridSizeX; i++)
            {
                for (var j = 0; j < grid.gridSizeY; j++)
                {
                    // big step to not consider them for bounties
                    if (i < FillEdgeTilesToDepth || j < FillEdgeTilesToDepth ||
                        i >= grid.gridSizeX - FillEdgeTilesToDepth ||
                        j >= grid.gridSizeY - FillEdgeTilesToDepth)
                    {
                        // Tiles inside the edge band are left out of the counts and keep their
                        // previous startArea flag.
                        continue;
                    }

                    MapTerrain mapTerrain = terrains[i, j];
                    mapTerrain.startArea = false; // because we are going to check
                    // Forest and mountain are recognised by fixed definition IDs, while water uses
                    // the definition's watery flag.
                    bool isForest = mapTerrain.definition.reference.ID == 7;
                    bool isMountain = mapTerrain.definition.reference.ID == 15;
                    bool isWater = mapTerrain.definition.reference.watery;
                    if (isForest)
                    {
                        nForestInMap++;
                    }
                    if (isMountain)
                    {
                        nMountainInMap++;
                    }

                    if (isWater)
                    {
                        nWaterInMap++;
                    }

                    // must be reachable at all
                    if (mapTerrain.CanBeReachedWithRoad())
                    {
                        // this one can force you to go to another starting place
                        // just REQUIRED for some elders that DEPEND on terrains (like DESERT)
                        if (mapTerrain.definition.reference.walkable)
                        {
                            // The else-if chain puts each reachable tile in one start category at
                            // most, and walkable takes precedence, so a walkable forest counts as
                            // reachable, not as forest.
                            nReachableTilesAtStart++;
                            mapTerrain.startArea = true;
                        }
                        else if (isForest)
                        {
                            nForestAtStart++;
                            mapTerrain.startArea = true;
                        }
                        else if (isMountain)
                        {
                            nMountainAtStart++;
                            mapTerrain.startArea = true;
                        }
                        else if (mapTerrain.definition.reference.watery)
                        {
                            nWaterAtStart++;
                            mapTerrain.startArea = true;
                        }
                    }
                }
            }

            Debug.Log(
                $"N terrains: {nWaterAtStart} waters, {nForestAtStart} forests, {nMountainAtStart} mountains, {nReachableTilesAtStart} reachables");

            if (DEBUG_CHECK_MAP)
            {
                yield return DebugCheckDefinitions("Post reachable step");
            }

            bool pauseOnEachRegen = DEBUG_CHECK_MAP;
            
            if (mustHaveForestOnMap && nForestInMap < minForestsInMap)
            {
                checkAgain = true;
                yield return null;
                Debug.Log($"Not enough FORESTS ON MAP ({nForestInMap}/{minForestsInMap})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough FORESTS ON MAP ({nForestInMap}/{minForestsInMap})! Adding a few more");
                    Debug.Break();
                }
                
                // Retries use chanceOffset 0.05, which FillBounty negates into a threshold 0.05
                // lower, so more Plains tiles qualify than in the first pass.
                yield return FillBounty("Plains", "Forest", GConfig.I.forestLayer, 0.05f, 0, false, true, true);
            }
            else if (mustHaveMountainOnMap && nMountainInMap < minMountainsInMap)
            {
                checkAgain = true;
                yield return null;
                Debug.Log($"Not enough MOUNTAINS ON MAP ({nMountainInMap}/{minMountainsInMap})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough MOUNTAINS ON MAP ({nMountainInMap}/{minMountainsInMap})! Adding a few more");
                    Debug.Break();
                }
                
                yield return FillBounty("Plains", "Mountain", GConfig.I.mountainLayer, 0.05f, 0, false, true, true);
            }
            else if (mustHaveWaterOnMap && nWaterInMap < minWaterInMap)
            {
                checkAgain = true;
                yield return null;
                Debug.Log($"Not enough WATER ON MAP ({nWaterInMap}/{minWaterInMap})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough WATER ON MAP ({nWaterInMap}/{minWaterInMap})! Adding a few more");
                    Debug.Break();
                }
                
                yield return FillBounty("Plains", "Lake", GConfig.I.lakeLayer, 0.05f, 0, false, true, true);
            }
            else if (mustHaveReachablesAtStart && nReachableTilesAtStart < minReachableAtStart)
            {
                checkAgain = true;
                yield return null;
                Debug.Log(
                    $"Not enough REACHABLE at START ({nReachableTilesAtStart}/{minReachableAtStart})! Adding a few more");

                // Forces a random phase on the grass layer so each retry samples a new pattern;
                // the previous setting is restored after the fill. A null trait name places base
                // terrain on any tile, and -0.1 raises the threshold, so each retry adds a smaller
                // patch.
                bool prevPhase = GConfig.I.grassLayer.randomPhase;
                GConfig.I.grassLayer.randomPhase = true;
                
                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough REACHABLE at START ({nReachableTilesAtStart}/{minReachableAtStart})! Adding a few more");
                    Debug.Break();
                }
                yield return FillBounty(null, BaseTerrainDefinition.name, GConfig.I.grassLayer,
                    -0.1f, 0,
                    false, true, true);
                GConfig.I.grassLayer.randomPhase = prevPhase;
            }
            else if (mustHaveMountainsAtStart && nMountainAtStart < minMountainsAtStart)
            {
                checkAgain = true;
                yield return null;
                Debug.Log(
                    $"Not enough MOUNTAINS at START ({nMountainAtStart}/{minMountainsAtStart})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough MOUNTAINS at START ({nMountainAtStart}/{minMountainsAtStart})! Adding a few more");
                    Debug.Break();
                }
                
                yield return FillBounty("Plains", "Mountain", GConfig.I.mountainLayer, 0.05f, 0, false, true, true);
            }
            else if (mustHaveForestAtStart && nForestAtStart < minForestsAtStart)
            {
                checkAgain = true;
                yield return null;
                Debug.Log($"Not enough FOREST at START ({nForestAtStart}/{minForestsAtStart})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough FOREST at START ({nForestAtStart}/{minForestsAtStart})! Adding a few more");
                    Debug.Break();
                }
                
                yield return FillBounty("Plains", "Forest", GConfig.I.forestLayer, 0.05f, 0, false, true, true);
            }
            else if (mustHaveWaterAtStart && nWaterAtStart < minWaterAtStart)
            {
                checkAgain = true;
                yield return null;
                Debug.Log($"Not enough WATER at START ({nWaterAtStart}/{minWaterAtStart})! Adding a few more");

                if (pauseOnEachRegen)
                {
                    yield return DebugCheckDefinitions($"Not enough WATER at START ({nWaterAtStart}/{minWaterAtStart})! Adding a few more");
                    Debug.Break();
                }
                yield return FillBounty("Plains", "Lake", GConfig.I.lakeLayer, 0.05f, 0, false, true, true);
            }

            yield return null;

            Debug.Log(
                $"Final terrains: at start {nWaterAtStart} waters, {nForestAtStart} forests, {nMountainAtStart} mountains, {nReachableTilesAtStart} reachables, in map {nWaterInMap} water {nForestInMap} forests {nMountainAtStart} mountains");
        } while (checkAgain);


        if (CheckFrameElapsed())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Places creature bounties for forest, plains and water, then copper ore and underground
    /// water. For each category the list comes from the elder's SpawningAnimalsElderTrait when
    /// present, otherwise from this component, and is filtered to unlocked bounties before nTypes*
    /// random picks. Animal bounties go through FillAnimalBounty, which uses FillBounty's
    /// random-scan branch rather than the noise branch.
    /// </summary>
    public IEnumerator FillBountyTiles()
    {
        var changeCreaturesElderTraits =
            Game.I.elderDefinitionHandler.GetTraitsFast<ChangeCreaturesChanceElderTrait>();
        var creatureBountiesForest = forestAnimalBounties;
        SpawningAnimalsElderTrait trait;
        if (Game.I.elderDefinitionHandler.TryGetTrait<SpawningAnimalsElderTrait>(out trait) &&
            trait.forestAnimalBounties.HasElements())
        {
            creatureBountiesForest = trait.forestAnimalBounties;
        }


        BountyData[] tmpBounties = creatureBountiesForest
            .Where(x => x.bounty.IsUnlocked()).ToArray();

        if (tmpBounties.Length != 0)
        {
            GConfig.I.forestLayer.randomPhase = true;
            for (int i = 0; i < nTypesForest; i++)
            {
                BountyData thisBounty = RandomUtilities.ChooseOne(tmpBounties);

                float deltaChangePercent = 0;
                // When a ChangeCreaturesChanceElderTrait targets any available bounty, the first
                // such match replaces every random pick and its Delta scales the count:
                // nRequiredForest 3 with delta 0.5 gives (int)4.5 = 4 tiles, and with delta -0.5
                // gives 1.
                if (changeCreaturesElderTraits.Any(x =>
                        tmpBounties.Any(y =>
                            ((ChangeCreaturesChanceElderTrait) x).Bounty.ID ==
                            y.bounty.ID)))
                {
                    bool found = false;
                    foreach (var trait1 in changeCreaturesElderTraits)
                    {
                        ChangeCreaturesChanceElderTrait trait2 =
                            (ChangeCreaturesChanceElderTrait) trait1;
                        foreach (var bountyData in tmpBounties)
                        {
                            if (Equals(trait2.Bounty.ID, bountyData.bounty.ID))
                            {
                                deltaChangePercent = trait2.Delta;
                                thisBounty = tmpBounties.First(x =>
                                    x.bounty.ID == trait2.Bounty.ID);
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }

                // Forest bounties must border a base-terrain tile (closeToPlains) and skip tiles
                // that already carry an additional definition (noRepeat).
                yield return FillAnimalBounty(
                    thisBounty,
                    GConfig.I.forestLayer,
                    -0.3f,
                    (int) (nRequiredForest * (1 + deltaChangePercent)),
                    true,
                    null,
                    true,
                    false
                );
            }

            GConfig.I.forestLayer.randomPhase = false;
        }

        var creatureBountiesPlains = plainsAnimalBounties;
        if (Game.I.elderDefinitionHandler.TryGetTrait<SpawningAnimalsElderTrait>(out trait) &&
            trait.plainsAnimalBounties.HasElements())
        {
            creatureBountiesPlains = trait.plainsAnimalBounties;
        }

        tmpBounties = creatureBountiesPlains
            .Where(x => x.bounty.IsUnlocked()).ToArray();
        if (tmpBounties.Length != 0)
        {
            GConfig.I.grassLayer.randomPhase = true;
            for (int i = 0; i < nTypesPlains; i++)
            {
                BountyData thisBounty = RandomUtilities.ChooseOne(tmpBounties);

                float deltaChangePercent = 0;
                if (changeCreaturesElderTraits.Any(x =>
                        tmpBounties.Any(y =>
                            ((ChangeCreaturesChanceElderTrait) x).Bounty.ID ==
                            y.bounty.ID)))
                {
                    bool found = false;
                    foreach (var trait1 in changeCreaturesElderTraits)
                    {
                        ChangeCreaturesChanceElderTrait trait2 =
                            (ChangeCreaturesChanceElderTrait) trait1;
                        foreach (var bountyData in tmpBounties)
                        {
                            if (Equals(trait2.Bounty.ID, bountyData.bounty.ID))
                            {
                                deltaChangePercent = trait2.Delta;
                                thisBounty = tmpBounties.First(x =>
                                    x.bounty.ID == trait2.Bounty.ID);
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }

                yield return FillAnimalBounty(
                    thisBounty,
                    GConfig.I.grassLayer,
                    -0.3f,
                    (int) (nRequiredPlains * (1 + deltaChangePercent)),
                    true,
                    null,
                    false,
                    false);
            }

            GConfig.I.grassLayer.randomPhase = false;
        }

        var creatureBountiesWater = waterAnimalBounties;
        if (Game.I.elderDefinitionHandler.TryGetTrait<SpawningAnimalsElderTrait>(out trait) &&
            trait.waterAnimalBounties.HasElements())
        {
            creatureBountiesWater = trait.waterAnimalBounties;
        }

        tmpBounties = creatureBountiesWater
            .Where(x => x.bounty.IsUnlocked()).ToArray();
        if (tmpBounties.Length != 0)
        {
            GConfig.I.lakeLayer.randomPhase = false;

            for (int i = 0; i < nTypesWater; i++)
            {
                BountyData thisBounty = RandomUtilities.ChooseOne(tmpBounties);

                float deltaChangePercent = 0;
                if (changeCreaturesElderTraits.Any(x =>
                        tmpBounties.Any(y =>
                            ((ChangeCreaturesChanceElderTrait) x).Bounty.ID ==
                            y.bounty.ID)))
                {
                    bool found = false;
                    foreach (var trait1 in changeCreaturesElderTraits)
                    {
                        ChangeCreaturesChanceElderTrait trait2 =
                            (ChangeCreaturesChanceElderTrait) trait1;
                        foreach (var bountyData in tmpBounties)
                        {
                            if (Equals(trait2.Bounty.ID, bountyData.bounty.ID))
                            {
                                deltaChangePercent = trait2.Delta;
                                thisBounty = tmpBounties.First(x =>
                                    x.bounty.ID == trait2.Bounty.ID);
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }

                // Water bounties skip any tile with a walkable neighbour within radius 1, so they
                // land away from the shore.
                yield return FillAnimalBounty(
                    thisBounty,
                    GConfig.I.lakeLayer,
                    -0.3f,
                    (int) (nRequiredWater * (1 + deltaChangePercent)),
                    true,
                    t => !Game.I.grid.GetNeighboursNewList(t.cell, 1).Any(c =>
                        Game.I.mapController.GetTerrain(c).IsWalkable()),
                    false,
                    false);
            }

            GConfig.I.lakeLayer.randomPhase = false;
        }

        // copper
        if (!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ShamanWorld))
        {
            // Copper ore goes on Stones tiles wherever the mountain-layer noise passes; with
            // nRequired 0 there is no cap, only the minimum of one.
            yield return FillBounty("Stones", "CopperOreBounty",
                GConfig.I.mountainLayer, GConfig.I.copperOreOffset, 0, false, true, false);
        }

        // underground water
        if (!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.DesertWorld))
        {
            // This value is passed in FillBounty's nRequired position, so it caps how many tiles
            // receive the bounty: 6 normally, and 0 (no cap) for the China elder.
            int maxDistFromBase = 6;
            if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
            {
                maxDistFromBase = 0;
            }

            float chanceOffset = GConfig.I.undergroundWaterOffset;
            if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
            {
                chanceOffset = 0.02f;
            }

            yield return FillBounty("Plains", "UndergroundWaterBounty",
                GConfig.I.bountyLayer, chanceOffset, maxDistFromBase, false, true, false);
        }
    }
    
    /// <summary>
    /// Unpacks BountyData and forces useNoise false, so the layer and chance offset passed in do
    /// not affect where the bounty lands.
    /// </summary>
    private IEnumerator FillAnimalBounty(BountyData bountyData, MapNoiseLayer layer, float chanceOffset = -0.1f,
        int nRequired = 0, bool noRepeat = false, Func<MapTerrain, bool> customSkipCheck = null, bool closeToPlains = false,
        bool prepareOnly = false)
    {
        yield return FillBounty(bountyData.tile, bountyData.bounty, layer, chanceOffset, nRequired, noRepeat, false, customSkipCheck, closeToPlains, prepareOnly);
    }

    /// <summary>
    /// Resolves names to definitions: the trait is looked up as "&lt;name&gt;_TerrainTrait", and a
    /// null name means no trait requirement. A bounty name with no definition returns without
    /// placing anything.
    /// </summary>
    private IEnumerator FillBounty(string targetDefName, string targetBountyName, MapNoiseLayer layer, float chanceOffset = -0.1f,
        int nRequired = 0, bool noRepeat = false, bool useNoise = true, bool prepareOnly = false)
    {
        TerrainTrait requiredTerrainTrait = targetDefName != null ? DefinitionsHelper.GetDefinitionByName<TraitDefinition>(targetDefName + "_TerrainTrait") as TerrainTrait : null;
        TerrainDefinition definition = GetTerrainDefByName(targetBountyName);
        if (definition == null)
        {
            yield break;
        }
        yield return FillBounty(requiredTerrainTrait, definition, layer, chanceOffset, nRequired, noRepeat, useNoise, null, false, prepareOnly);
    }

    /// <summary>
    /// Places terrainDef on qualifying tiles. A tile qualifies if it has the required trait, no
    /// building, and, with noRepeat, no additional definitions; closeToPlains also demands a
    /// base-terrain neighbour. nRequired caps placements, with 0 meaning no cap, and at least one
    /// placement is the goal. prepareOnly chooses between preparing and applying immediately.
    /// customSkipCheck is consulted only in the random-scan branch.
    /// </summary>
    private IEnumerator FillBounty(TerrainTrait requiredTrait, TerrainDefinition terrainDef, MapNoiseLayer layer, float chanceOffset = -0.1f,
        int nRequired = 0, bool noRepeat = false, bool useNoise = true, Func<MapTerrain, bool> customSkipCheck = null, bool closeToPlains = false,
        bool prepareOnly = false)
    {
        if (!terrainDef.IsUnlocked())
        {
            yield break;
        }
        int nMin = 1;
        int nMax = nRequired;
        int nAdded = 0;

        bool checkRequiredTrait = requiredTrait != null;

        // Noise branch: runs fresh noise passes with the threshold lowered by chanceOffset until
        // something is placed, and throws once 100 passes have been counted.
        if (useNoise)
        {
            int maxCycles = 100;
            do
            {
                yield return AddNoiseLayer(t =>
                {
                    if (checkRequiredTrait && !t.HasTrait(requiredTrait))
                    {
                        return;
                    }

                    if (t.HasBuilding())
                    {
                        return;
                    }

                    if (nMax > 0 && nAdded >= nMax)
                    {
                        return;
                    }

                    if (noRepeat && t.additionalDefinitions.HasElements())
                    {
                        return;
                    }

                    if (closeToPlains)
                    {
                        var neighs = GetNeighbours(t);
                        if (!neighs.Any(x => x.HasDefinition(BaseTerrainDefinition)))
                        {
                            return;
                        }
                    }

                    if (prepareOnly)
                    {
                        t.PrepareDefinition(terrainDef);
                    }
                    else
                    {
                        t.ApplyDefinition(terrainDef, true, false);
                    }
                    nAdded++;
                }, layer, -chanceOffset);
                if (nAdded < nMin)
                {
                    Debug.LogWarning("Cycling again " + maxCycles + ", cannot place " + terrainDef.name);
                }

                if (--maxCycles == 0)
                {
                    throw new Exception("SAFE CYCLE REACHED while adding " + terrainDef.name);
                }

                if (CheckFrameElapsed())
                {
                    yield return null;
                }
            } while (nAdded < nMin);
        }
        else
        {
            // Random-scan branch: draws tiles at random from a copy of the inner list, without
            // repeats, until the cap is reached or the copy is empty; if it empties with nothing
            // placed, an error is logged.
            List<MapTerrain> terrains = new List<MapTerrain>(GetAllInnerTerrains());
            while (terrains.Count > 0)
            {
                var t = RandomUtilities.ChooseOne(terrains, false);
                terrains.RemoveAt(terrains.IndexOf(t));

                if (checkRequiredTrait && !t.HasTrait(requiredTrait))
                {
                    continue;
                }
                if (t.HasBuilding())
                {
                    continue;
                }
                if (noRepeat && t.additionalDefinitions.HasElements())
                {
                    continue;
                }
                if (customSkipCheck != null)
                {
                    if (customSkipCheck(t))
                    {
                        continue;
                    }
                }

                if (closeToPlains)
                {
                    var neighs = GetNeighbours(t);
                    if (!neighs.Any(x => x.HasDefinition(BaseTerrainDefinition)))
                    {
                        continue;
                    }
                }
                
                if (prepareOnly)
                {
                    t.PrepareDefinition(terrainDef);
                }
                else
                {
                    t.ApplyDefinition(terrainDef, true, false);
                }
                nAdded++;

                if (nMax > 0 && nAdded >= nMax)
                {
                    break;
                }
                if (CheckFrameElapsed())
                {
                    yield return null;
                }
            }

            if (terrains.Count == 0 && nAdded < nMin)
            {
                Debug.LogError("Could not add enough " + terrainDef.name);
            }
        }
    }

    /// <summary>
    /// Adds the named definition to an outer terrain through AppendDefinition, with no unlock or
    /// null check.
    /// </summary>
    private void FillOuterBounty(MapOuterTerrain outerTerrain, string targetBountyName)
    {
        TerrainDefinition definition = GetTerrainDefByName(targetBountyName);
        outerTerrain.AppendDefinition(definition);
    }

    public void RegenerateEdges()
    {
        // Resets the edge counter that AddEdge increments, so it counts only edges built in this
        // pass.
        NEDGES = 0;
        // recheck each side
        for (var i = 0; i < grid.gridSizeX; i++)
        {
            for (var j = 0; j < grid.gridSizeY; j++)
            {
                var terrain = terrains[i, j];
                RegenerateEdges(terrain);
            }
        }
    }

    /// <summary>
    /// Rebuilds edges for the tile and its neighbours, the X_Self selection, after a local change;
    /// outer entries are skipped by the type test.
    /// </summary>
    public void RegenerateEdgesAround(MapTerrain terrain)
    {
        var nears = GetNeighbours(terrain, SelectionGridTypeEnum.X_Self);
        for (var i = 0; i < nears.Count; i++)
        {
            var nearCell = nears[i];
            if (nearCell is MapTerrain mapTerrain)
            {
                RegenerateEdges(mapTerrain);
            }
        }
    }

    /// <summary>
    /// Clears the tile's edges and re-checks all four sides, each with its own z offset.
    /// </summary>
    private void RegenerateEdges(MapTerrain terrain)
    {
        terrain.ClearEdges();

        CheckEdge(terrain, Direction.N, 0f);
        CheckEdge(terrain, Direction.W, -0.101f);
        CheckEdge(terrain, Direction.E, -0.101f);
        CheckEdge(terrain, Direction.S, -0.245f);
    }

    /// <summary>
    /// Adds an edge on one side unless the neighbour is outer, or has the same edge type and is at
    /// least as high. When this tile is higher the edge becomes High; otherwise it uses the tile's
    /// own edge type. Example: grass at height 1 next to grass at height 0 gets a High edge, and
    /// grass next to sea gets grass's edge type.
    /// </summary>
    private void CheckEdge(MapTerrain terrain, Direction dir, float depthOffset)
    {
        var v2 = Grid.DirectionToVector2(dir);
        ITerrainSelectable n = GetTerrainSelectable(terrain.cell.i + (int) v2.x,
            terrain.cell.j + (int) v2.y);
        if (n is MapOuterTerrain) return;
        if (terrain.Definition.EdgeType == n.Definition.EdgeType &&
            terrain.Height <= ((MapTerrain) n).Height)
            return;

        string dStr = dir.ToString();

        // If we want to do sth like high-low we can found it here
        TerrainEdgeType edgeType = terrain.Definition.EdgeType;

        if (terrain.Height > ((MapTerrain) n).Height)
        {
            edgeType = TerrainEdgeType.High;
        }

        AddEdge(terrain, dir, dStr, edgeType, depthOffset);
    }

    /// <summary>
    /// Prefab lookup keyed first by edge type, then by direction name; AddEdge checks it before
    /// loading from Resources.
    /// </summary>
    private static Dictionary<TerrainEdgeType, Dictionary<string, GameObject>> edgePrefabDict =
        new Dictionary<TerrainEdgeType, Dictionary<string, GameObject>>();

    private static int NEDGES = 0;

    /// <summary>
    /// Loads the prefab named after the edge type and direction, e.g. "TerrainEdges/Edge_High_N",
    /// parents it to the tile and places it on the tile's ground position shifted toward that side.
    /// A None edge type returns before anything is loaded.
    /// </summary>
    private void AddEdge(MapTerrain terrain, Direction dir, string edgeDirection,
        TerrainEdgeType edgeType, float depthDelta = 0)
    {
        if (edgeType == TerrainEdgeType.None) return; // there is no edge on this kind of tile

        edgePrefabDict.TryAdd(edgeType, new Dictionary<string, GameObject>());
        GameObject prefab;
        if (!edgePrefabDict[edgeType].TryGetValue(edgeDirection, out prefab))
        {
            prefab = Resources.Load<GameObject>(
                $"TerrainEdges/Edge_{edgeType}_{edgeDirection}");
        }

        GameObject edge = Instantiate(prefab, terrain.transform, true);
        var pos = edge.transform.position;

        pos = terrain.GroundPositionWithoutDepth + Vector3.forward * depthDelta;

        if (Creature.OPTIMIZE_SHADERS)
        {
            MapTerrain.ApplyWaveParameters(WaveType.None, edge, 0.3f);
        }

        // Same x and y offsets that RefreshReachableBorders uses to reach the middle of a shared
        // side.
        Vector3 dirVec = Grid.DirectionToVector2(dir);
        pos.x += dirVec.x * 0.53125f;
        pos.y += dirVec.y * 0.390625f;
        edge.transform.position = pos;

        terrain.AddEdge(edge);
        NEDGES++;
        // Hide watery edges for the terrains which are deemed not watery enough (e.g. diagonals)
        if (terrain.Definition.noWateryEdges)
        {
            // The edge prefab must contain a child named "WaterLayer", or Find returns null and
            // this line throws.
            edge.transform.Find("WaterLayer").gameObject.
                SetActiveFast(false);
        }
    }

    /// <summary>
    /// Editor aid that marks walkable tiles blue and others red.
    /// </summary>
    private void DebugWalkability()
    {
        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                MapTerrain t = terrains[i, j];
                DebugUtils.DrawSquare(t.transform.position,
                    t.IsWalkable() ? Color.blue : Color.red);
            }
        }
    }

    /// <summary>
    /// Resets every tile to height 0 and prepares the definition; nothing becomes visible until an
    /// apply pass runs.
    /// </summary>
    private void FillWith(TerrainDefinition def)
    {
        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                MapTerrain terrain = terrains[i, j];
                terrain.Height = 0;
                PrepareDefinition(terrain, def);
            }
        }
    }

    /// <summary>
    /// Same fill as FillWith, followed by an immediate apply on every tile.
    /// </summary>
    public void FillWithBase()
    {
        FillWith(BaseTerrainDefinition);

        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                ApplyCurrentDefinition(terrains[i, j]);
            }
        }
    }

    /// <summary>
    /// Ranges are half-open, [fromX, toX) by [fromY, toY), and are not clamped, so FillArea(0, 1,
    /// 0, H) fills the first column and any index outside the grid throws.
    /// </summary>
    public void FillArea(int fromX, int toX, int fromY, int toY,
        TerrainDefinition def, bool applyToo = false)
    {
        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromY; j < toY; j++)
            {
                MapTerrain terrain = terrains[i, j];
                PrepareDefinition(terrain, def);

                if (applyToo)
                {
                    ApplyCurrentDefinition(terrain);
                }
            }
        }
    }

    /// <summary>
    /// Adds def as an addition on each tile in the half-open area instead of replacing its main
    /// definition.
    /// </summary>
    public void FillAreaWithAddition(int fromX, int toX, int fromY, int toY,
        TerrainDefinition def)
    {
        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromY; j < toY; j++)
            {
                MapTerrain terrain = terrains[i, j];
                terrain.SetTerrainDefinition(def, addition: true);
            }
        }
    }

    public void RemoveAdditionInArea(int fromX, int toX, int fromY, int toY,
        TerrainDefinition def)
    {
        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromY; j < toY; j++)
            {
                MapTerrain terrain = terrains[i, j];
                terrain.RemoveAdditionalDef(def);
            }
        }
    }


    private void FillAt(int x, int y, TerrainDefinition def)
    {
        PrepareDefinition(terrains[x, y], def);
    }

    private void PrepareDefinition(MapTerrain terrain, TerrainDefinition def)
    {
        terrain.PrepareDefinition(def);
    }

    /// <summary>
    /// Commits the prepared definition, then repositions the tile and hides its info and traits, so
    /// it matches the state after a full apply pass.
    /// </summary>
    private void ApplyCurrentDefinition(MapTerrain terrain)
    {
        terrain.ApplyDefinition(terrain.Definition, true, false);
        terrain.ApplyPosition();
        terrain.HideInfoAndTraits();
    }

    /// <summary>
    /// Scatters obstacle tiles just inside the rim: mountains on the second-to-top row, cliffs on
    /// the bottom row, and forests in the second and third columns from each side. Positions come
    /// from RandomUtilities roulette picks. With MORE_OBSTRUCTED_TERRAIN the roll counts become 5,
    /// 5, 5 and 3, and one second-column forest is picked on each side from the first column's
    /// picks.
    /// </summary>
    private void CreateRandomizedInnerBorders()
    {
        // border
        int nFirstLeftRolls = 3;
        int nFirstRightRolls = 3;
        int nLastTopRolls = 3;
        int nLastBottomRolls = 2;

        int nSecondLeftRolls = 0;
        int nSecondRightRolls = 0;

        if (MORE_OBSTRUCTED_TERRAIN)
        {
            nFirstLeftRolls += 2;
            nFirstRightRolls += 2;
            nLastTopRolls += 2;
            nLastBottomRolls += 1;
            nSecondLeftRolls = 1;
            nSecondRightRolls = 1;
        }

        int lastIndexX = grid.gridSizeX - 1;
        int lastIndexY = grid.gridSizeY - 1;

        List<int> leftBorder = RandomUtilities.RouletteSelectNonRepeating(nFirstLeftRolls, 5);
        List<int> rightBorder = RandomUtilities.RouletteSelectNonRepeating(nFirstRightRolls, 5);
        List<int> topBorder = RandomUtilities.RouletteSelectNonRepeating(nLastTopRolls, 6);
        List<int> bottomBorder = RandomUtilities.RouletteSelectNonRepeating(nLastBottomRolls, 6);

        List<int> secondLeftBorder =
            RandomUtilities.RouletteSelectNonRepeating(nSecondLeftRolls, leftBorder, true);
        List<int> secondRightBorder =
            RandomUtilities.RouletteSelectNonRepeating(nSecondRightRolls, rightBorder, true);

        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                // The top row and both outermost columns are left untouched.
                if (j == lastIndexY || i == 0 || i == lastIndexX)
                {
                    continue;
                }

                MapTerrain terrain = terrains[i, j];
                // top mountains
                if (j == lastIndexY - 1)
                {
                    if (topBorder.Contains(i))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Mountain"));
                    }
                }
                // bottom cliffs
                else if (j == 0)
                {
                    if (bottomBorder.Contains(i))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Cliffs"));
                    }
                }
                // left forests
                else if (i == 1)
                {
                    if (leftBorder.Contains(j))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Forest"));
                    }
                }
                else if (i == 2)
                {
                    if (secondLeftBorder.Contains(j))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Forest"));
                    }
                }
                // right forests
                else if (i == lastIndexX - 1)
                {
                    if (rightBorder.Contains(j))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Forest"));
                    }
                }
                else if (i == lastIndexX - 2)
                {
                    if (secondRightBorder.Contains(j))
                    {
                        PrepareDefinition(terrain, GetTerrainDefByName("Forest"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fixed test layout that prepares named definitions on hand-picked cells; where a cell gets
    /// two calls, a base definition is prepared first and another one after it.
    /// </summary>
    private IEnumerator CreateTestClumps()
    {
        yield return null;
        PrepareDefinition(GetTerrain(grid.GetCellAt(1, 2)), GetTerrainDefByName("Sinkhole"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(2, 2)), GetTerrainDefByName("Sinkhole"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(3, 2)), GetTerrainDefByName("Sinkhole"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(2, 3)), GetTerrainDefByName("Sinkhole"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(2, 1)), GetTerrainDefByName("Sinkhole"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(5, 3)), GetTerrainDefByName("Sinkhole"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(1, 4)), GetTerrainDefByName("Sea"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(1, 4)), GetTerrainDefByName("Blood"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(1, 5)), GetTerrainDefByName("Sea"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(1, 5)), GetTerrainDefByName("Mud"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(2, 4)), GetTerrainDefByName("Grass"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(2, 4)), GetTerrainDefByName("Pavement"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 0)), GetTerrainDefByName("Sea"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 0)), GetTerrainDefByName("Seabed"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 1)), GetTerrainDefByName("Sea"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 1)), GetTerrainDefByName("FrozenWater"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 4)), GetTerrainDefByName("Grass"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 4)),
            GetTerrainDefByName("Ashes"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 5)), GetTerrainDefByName("Grass"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 5)),
            GetTerrainDefByName("Wetlands"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 6)), GetTerrainDefByName("Grass"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(4, 6)),
            GetTerrainDefByName("Desert"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(5, 2)), GetTerrainDefByName("Grass"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(5, 2)), GetTerrainDefByName("Snow"));

        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 5)), GetTerrainDefByName("Forest"));
        PrepareDefinition(GetTerrain(grid.GetCellAt(0, 5)),
            GetTerrainDefByName("BurningForest"));
    }

    /// <summary>
    /// Picks 6 clump configs without repeats and grows one clump for each; each clump's size is
    /// drawn from the config's min and max, and its bounds are the config's offsets plus a one-tile
    /// border.
    /// </summary>
    private IEnumerator CreateRandomClumps()
    {
        if (!GConfig.I.createRandomClumps)
        {
            yield break;
        }

        int outerBorderSize = 1;

        MapConfig mapConfig = PConfig.I.MapConfig;
        int n = 6;
        List<MapClumpConfig> selectedClumps =
            RandomUtilities.RouletteSelectNonRepeating(n, mapConfig.clumps);
        for (var iClump = 0; iClump < selectedClumps.Count; iClump++)
        {
            MapClumpConfig clumpConfig = selectedClumps[iClump];
            yield return GenerateClump(
                CRandom.I.Int(clumpConfig.min, clumpConfig.max),
                t => { PrepareDefinition(t, clumpConfig.def); },
                t => { return t.Definition != clumpConfig.def; },
                clumpConfig.dir,
                clumpConfig.offsetLowI + outerBorderSize,
                clumpConfig.offsetHighI + outerBorderSize,
                clumpConfig.offsetLowJ + outerBorderSize,
                clumpConfig.offsetHighJ + outerBorderSize);
        }
    }

    /// <summary>
    /// Runs a Lake-definition river from the bottom row to the top starting at a random column away
    /// from the sides. In each row after the first it has a 70% chance to take its single side
    /// step, until that step has happened. A step fills both the old and the new column in that row
    /// so the river stays connected, e.g. x = 12 turning at y = 1 fills (12, 1) and (13, 1).
    /// </summary>
    private IEnumerator CreateRandomRiver()
    {
        if (!GConfig.I.createRiver)
        {
            yield break;
        }

        if (!CRandom.I.RollControlled(GConfig.I.riverChance))
        {
            yield break;
        }

        TerrainDefinition RiverTerrainDef = GetTerrainDefByName("Lake");

        int offsetFromSides = 4;
        int x = 0;
        bool turned = false;
        for (int y = 0; y < Grid.GRID_SIZE_Y; y++)
        {
            if (y == 0)
            {
                x = CRandom.I.IntControlled(offsetFromSides,
                    Grid.GRID_SIZE_X - offsetFromSides);
            }
            else
            {
                if (CRandom.I.RollControlled(.7f) && !turned)
                {
                    turned = true;
                    FillAt(x, y, RiverTerrainDef);
                    if (x == 0)
                    {
                        x++;
                    }
                    else if (x == Grid.GRID_SIZE_X - 1)
                    {
                        x--;
                    }
                    else
                    {
                        x += CRandom.I.RollControlled(.5f) ? 1 : -1;
                    }
                }
            }

            FillAt(x, y, RiverTerrainDef);
            if (CheckFrameElapsed())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Flood-fills each cluster of Lake tiles from an unvisited start; if any tile in the cluster
    /// borders Sea or Sea_Outer, the whole cluster is prepared as Sea. Skipped for the China elder,
    /// whose channel must stay Lake.
    /// </summary>
    private IEnumerator MergeConnectedWater()
    {
        if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
        {
            yield break;
        }
        
        TerrainDefinition lakeDef = GetTerrainDefByName("Lake");
        TerrainDefinition[] seaDefs = new[]
        {
            GetTerrainDefByName("Sea"),
            GetTerrainDefByName("Sea_Outer")
        };

        List<int> visitedIndices = new List<int>();
        for (int index0 = 0; index0 < terrains.GetLength(0); index0++)
        {
            for (int index1 = 0; index1 < terrains.GetLength(1); index1++)
            {
                MapTerrain start = terrains[index0, index1];
                if (start.HasDefinition(lakeDef) && !visitedIndices.Contains(start.GetMapId()))
                {
                    List<int> clumpIndices = new List<int>();
                    List<MapTerrain> clumpStack = new List<MapTerrain>();
                    clumpStack.Add(start);
                    bool mustBeConverted = false;
                    while (clumpStack.Count > 0)
                    {
                        // Takes from the front of the list, so the search runs breadth-first;
                        // tiles already queued or recorded are not added twice.
                        var terr = clumpStack[0];
                        clumpStack.RemoveAt(0);
                        clumpIndices.Add(terr.GetMapId());
                        var neighs = GetNeighbours(terr);
                        for (int iNeigh = 0; iNeigh < neighs.Count; iNeigh++)
                        {
                            ITerrainSelectable neigh = neighs[iNeigh];
                            if (neigh is MapTerrain)
                            {
                                var neighTerrain = neigh as MapTerrain;
                                if (!mustBeConverted && seaDefs.Any(neighTerrain.HasDefinition))
                                {
                                    mustBeConverted = true;
                                }

                                if (neighTerrain.HasDefinition(lakeDef))
                                {
                                    if (!clumpStack.Contains(neighTerrain) && !clumpIndices.Contains(neighTerrain.GetMapId()))
                                    {
                                        clumpStack.Add(neighTerrain);
                                    }

                                    if (CheckFrameElapsed())
                                    {
                                        yield return null;
                                    }
                                }
                            }
                        }
                    }

                    visitedIndices.AddRange(clumpIndices);
                    if (mustBeConverted)
                    {
                        for (int iNeigh = 0; iNeigh < clumpIndices.Count; iNeigh++)
                        {
                            int ind = clumpIndices[iNeigh];
                            GetTerrain(ind).PrepareDefinition(seaDefs[0]);
                            if (CheckFrameElapsed())
                            {
                                yield return null;
                            }
                        }
                    }
                }

                if (CheckFrameElapsed())
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Chooses a start cell for a clump and grows it there. The offsets shrink the usable bounds,
    /// e.g. offsetHighI 3 on a 30-wide grid gives maxX = 26. The direction picks the starting edge:
    /// E starts at maxX and N at maxY, and others at the minimum. A start is sought on a
    /// base-terrain tile along that edge, falling back to a random position; startFromAnyCell
    /// instead tries up to 1000 random base tiles and throws when none is found.
    /// </summary>
    public IEnumerator GenerateClump(int clumpSize,
        Action<MapTerrain> actionOnTerrain,
        Func<MapTerrain, bool> canApplyOnTerrain,
        Direction dir = Direction.N,
        int offsetLowI = 0,
        int offsetHighI = 0,
        int offsetLowJ = 0,
        int offsetHighJ = 0,
        bool startFromAnyCell = false)
    {
        // we respect the borders but this can be overriden
        int maxX = Mathf.Clamp(grid.gridSizeX - 1 - offsetHighI, 0, grid.gridSizeX - 1);
        int minX = Mathf.Clamp(offsetLowI, 0, grid.gridSizeX - 1);
        int maxY = Mathf.Clamp(grid.gridSizeY - 1 - offsetHighJ, 0, grid.gridSizeY - 1);
        int minY = Mathf.Clamp(offsetLowJ, 0, grid.gridSizeY - 1);
        TerrainDefinition def = BaseTerrainDefinition;

        // Direction starts here
        int fromI = dir == Direction.E ? maxX : minX;
        // Only E and N pick the high end of the range, so W and S both start from the low end.
        int fromJ = dir == Direction.N ? maxY : minY;
        if (startFromAnyCell)
        {
            int BAREBAREMINIMUM = 1000;
            do
            {
                fromI = CRandom.I.Int(minX, maxX);
                fromJ = CRandom.I.Int(minY, maxY);
                if (GetTerrain(fromI, fromJ).Definition == def)
                {
                    break;
                }

                BAREBAREMINIMUM--;
            } while (BAREBAREMINIMUM != 0);

            if (BAREBAREMINIMUM == 0)
            {
                throw new Exception("BROKEN SAFE COUNT");
            }
        }
        else
        {
            if (dir == Direction.N || dir == Direction.S)
            {
                // bounds are respected as "maxcell" reference
                List<int> allowedStarters = new List<int>();
                // The upper bound is exclusive here, so column maxX is never picked as a starter
                // in this loop.
                for (int i = minX; i < maxX; i++)
                {
                    allowedStarters.Add(i);
                }

                bool foundStarter = false;
                while (allowedStarters.Count > 0)
                {
                    fromI = RandomUtilities.ChooseOne(allowedStarters);
                    allowedStarters.Remove(fromI);
                    if (GetTerrain(fromI, fromJ).Definition == def)
                    {
                        foundStarter = true;
                        break;
                    }
                }

                if (!foundStarter)
                {
                    fromI = CRandom.I.Int(minX, maxX);
                }
            }
            else
            {
                List<int> allowedStarters = new List<int>();
                for (int i = minY; i < maxY; i++)
                {
                    allowedStarters.Add(i);
                }

                bool foundStarter = false;
                while (allowedStarters.Count > 0)
                {
                    // Checks the current start row before trying random ones, so an edge start
                    // that is already base terrain is kept.
                    if (GetTerrain(fromI, fromJ).Definition == def)
                    {
                        foundStarter = true;
                        break; // break from inner loop
                    }

                    fromJ = RandomUtilities.ChooseOne(allowedStarters);
                    allowedStarters.Remove(fromJ);
                    if (GetTerrain(fromI, fromJ).Definition == def)
                    {
                        foundStarter = true;
                        break;
                    }
                }

                if (!foundStarter)
                {
                    fromJ = CRandom.I.Int(minY, maxY);
                }
            }
        }

        yield return GenerateClump(clumpSize, fromI, fromJ, actionOnTerrain,
            canApplyOnTerrain);
    }

    /// <summary>
    /// Grows a clump outward from a cell. Each step converts the current tile and every allowed
    /// base-terrain neighbour until clumpSize is reached, then moves to a neighbour converted in
    /// this step that has not been visited. Example, size 5: the start converts (1), three
    /// neighbours convert (4), the walk moves to one of them and the next conversion ends it at 5.
    /// It stops early with a warning when no fresh converted neighbour remains, and logs an error
    /// after 100 steps.
    /// </summary>
    private IEnumerator GenerateClump(int clumpSize, int i, int j,
        Action<MapTerrain> actionOnTerrain, Func<MapTerrain, bool> canApplyOnTerrain)
    {
        Cell currentCell = grid.GetCellAt(i, j);
        int BROKEN_SAFE = 0;
        List<Cell> visitedCells = new List<Cell>();
        int nChanged = 0;
        while (nChanged < clumpSize)
        {
            BROKEN_SAFE++;
            MapTerrain terrain = GetTerrain(currentCell);

            if (canApplyOnTerrain(terrain) && terrain.Definition == BaseTerrainDefinition)
            {
                nChanged++;
                actionOnTerrain(terrain);
            }

            visitedCells.Add(currentCell);
            List<Cell> neighbours = grid.GetNeighbours(currentCell);
            bool exit = false;
            List<MapTerrain> possibleTerrains = new List<MapTerrain>();
            for (int iNeigh = 0; iNeigh < neighbours.Count && !exit; iNeigh++)
            {
                terrain = GetTerrain(neighbours[iNeigh]);
                if (canApplyOnTerrain(terrain) && terrain.Definition == BaseTerrainDefinition)
                {
                    nChanged++;
                    actionOnTerrain(terrain);
                    possibleTerrains.Add(terrain);
                    if (nChanged == clumpSize)
                    {
                        exit = true;
                    }
                }
            }

            if (exit)
            {
                break;
            }

            List<MapTerrain> actualPossible = possibleTerrains
                .Where(x => !visitedCells.Contains(x.cell)).ToList();

            if (actualPossible.Count == 0)
            {
                Debug.LogWarning($"NO NEIGH FOUND - cannot finish clump, still {clumpSize - nChanged} left");
                break;
            }

            currentCell = RandomUtilities.ChooseOne(actualPossible).cell;

            if (BROKEN_SAFE == 100)
            {
                Debug.LogError(
                    "BROKEN SAFE REACHED in GenerateClump! Seed used: " + CRandom.I.Seed);
                break;
            }

            if (CheckFrameElapsed())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Map id layout is i + j * gridSizeX, e.g. (4, 2) on a 30-wide grid gives 64, and MapIdToI/J
    /// give back 64 % 30 = 4 and 64 / 30 = 2. This differs from terrainsLinear's i * gridSizeY + j,
    /// so the two indices are not interchangeable.
    /// </summary>
    public static int MapId(Cell c)
    {
        return MapId(c.i, c.j);
    }

    public static int MapId(int i, int j)
    {
        return i + j * Game.I.grid.gridSizeX;
    }

    public static int MapIdToI(int mapId)
    {
        return mapId % Game.I.grid.gridSizeX;
    }

    public static int MapIdToJ(int mapId)
    {
        return mapId / Game.I.grid.gridSizeX;
    }

    /// <summary>
    /// An id outside the grid logs the id and its decoded indices and returns null instead of
    /// throwing.
    /// </summary>
    public MapTerrain GetTerrain(int mapId)
    {
        try
        {
            return terrains[MapIdToI(mapId), MapIdToJ(mapId)];
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("BROKEN TERRAIN GENERATION - ");
            Debug.LogError(mapId);
            Debug.LogError(MapIdToI(mapId));
            Debug.LogError(MapIdToJ(mapId));
            return null;
        }
    }

    /// <summary>
    /// Bounds-checked lookup; GetTerrain(i, j) below indexes the array directly and throws when out
    /// of range.
    /// </summary>
    public MapTerrain GetTerrainOrNull(int i, int j)
    {
        if (!grid.IsInBounds(i, j))
        {
            return null;
        }
        return terrains[i, j];
    }

    public MapTerrain GetTerrain(int i, int j)
    {
        return terrains[i, j];
    }

    /// <summary>
    /// Outer cells yield null here; GetTerrainOrOuter and GetTerrainSelectable return the outer
    /// terrain instead.
    /// </summary>
    public MapTerrain GetTerrain(Cell c)
    {
        return c.isOuter ? null : terrains[c.i, c.j];
    }

    public MapTerrain GetTerrain(Vector2 villagePos)
    {
        Cell cell = grid.PosToCell(villagePos);
        if (cell == null)
        {
            return null;
        }

        return GetTerrain(cell);
    }

    public ITerrainSelectable GetTerrainOrOuter(Cell c)
    {
        return c.isOuter ? (ITerrainSelectable) GetOuterTerrain(c) : GetTerrain(c);
    }

    /// <summary>
    /// Matches by reference to the definition over every tile, then returns a random match.
    /// </summary>
    public MapTerrain GetTerrainByDefinition(TerrainDefinition def)
    {
        var terrains = EnumerateTerrains.Where(t => t.Definition == def).ToList();
        return RandomUtilities.ChooseOne(terrains, false);
    }

    public MapTerrain[] EnumerateTerrains => terrainsLinear;

    /// <summary>
    /// Half-open rectangle, [fromX, toX) by [fromY, toY), with no bounds clamping.
    /// </summary>
    public List<MapTerrain> GetInnerTerrains(int fromX, int fromY, int toX, int toY)
    {
        List<MapTerrain> list = new List<MapTerrain>();

        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromY; j < toY; j++)
            {
                list.Add(terrains[i, j]);
            }
        }

        return list;
    }

    public List<MapTerrain> GetAllInnerTerrains()
    {
        return innerTerrainsLinearList;
    }

    public Building GetBuildingAt(int i, int j)
    {
        MapTerrain mapTerrain = GetTerrain(i, j);
        return mapTerrain == null ? null : mapTerrain.ActualBuilding;
    }

    /// <summary>
    /// Coordinates outside the grid are checked against the outer terrain through
    /// GetTerrainOrOuter, so this overload does not reject them up front.
    /// </summary>
    public bool TerrainIsWalkableAt(int i, int j)
    {
        Cell cell = grid.GetCellAt(i, j, true);
        return GetTerrainOrOuter(cell).IsWalkable();
    }

    public bool TerrainIsWalkableOrHarshAt(int i, int j)
    {
        Cell cell = grid.GetCellAt(i, j, true);
        ITerrainSelectable ter = GetTerrainOrOuter(cell);
        return ter.IsWalkable() || ter.IsHarsh();
    }

    /// <summary>
    /// Out-of-bounds cells count as unwalkable, and by default a building blocks an otherwise
    /// walkable tile.
    /// </summary>
    public bool TerrainIsWalkableAt(Cell cell, bool considerBuildings = true)
    {
        if (!grid.IsInBounds(cell.i, cell.j))
        {
            return false;
        }

        MapTerrain terrain = Game.I.mapController.GetTerrain(cell);
        if (!terrain.IsWalkable())
        {
            return false;
        }

        if (considerBuildings && terrain.HasBuilding())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks the exact position through IsOnWalkableEdge, not the whole tile, so part of a tile
    /// can be walkable while another part is not.
    /// </summary>
    public bool TerrainIsWalkableAt(Vector3 villagePos, bool considerBuildings = true)
    {
        if (!grid.IsInBounds(villagePos))
        {
            return false;
        }

        MapTerrain terrain = GetTerrain(villagePos);
        if (!terrain.IsOnWalkableEdge(villagePos))
        {
            return false;
        }

        if (considerBuildings && terrain.HasBuilding())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resets the selection visuals on every inner tile and every outer terrain; nothing happens
    /// before terrains exist.
    /// </summary>
    public void ClearSelections()
    {
        if (terrains != null)
        {
            for (int i = 0; i < grid.gridSizeX; i++)
            {
                for (int j = 0; j < grid.gridSizeY; j++)
                {
                    MapTerrain t = terrains[i, j];
                    t.SetGoodness(TerrainSelectionState.None);
                    t.SetBuildability(TerrainSelectionState.None);
                    t.SetReachable(false);
                    t.ClearUIFeedbacks();
                }
            }

            for (int i = 0; i < DirectionHelper.AllDirections.Length; i++)
            {
                Direction dir = DirectionHelper.AllDirections[i];
                MapOuterTerrain outer = GetOuterTerrain(dir);
                outer.SetGoodness(TerrainSelectionState.None);
                outer.SetBuildability(TerrainSelectionState.None);
                outer.SetReachable(false);
                outer.ClearUIFeedbacks();
            }
        }
    }

    public ITerrainSelectable GetTerrainSelectable(Vector3 villagePos)
    {
        CellIndices cellIndices = grid.PosToCellIndices(villagePos);
        return GetTerrainSelectable(cellIndices.i, cellIndices.j);
    }

    public ITerrainSelectable GetTerrainSelectable(int i, int j)
    {
        Cell cell = grid.GetCellAt(i, j, true);
        return GetTerrainSelectable(cell);
    }

    public ITerrainSelectable GetTerrainSelectable(Cell c)
    {
        return c.isOuter ? outerMapTerrains[(int) c.OuterDirection] : GetTerrain(c);
    }

    public MapOuterTerrain GetOuterTerrain(Cell c)
    {
        return c.isOuter ? GetOuterTerrain(c.OuterDirection) : null;
    }

    public MapOuterTerrain GetOuterTerrain(Direction dir)
    {
        return outerMapTerrains[(int) dir];
    }

    /// <summary>
    /// Trait lookups include outer cells and pass the walkability flag, unlike the plain
    /// GetNeighbours defaults.
    /// </summary>
    public List<ITerrainSelectable>
        GetNeighboursForTraits(MapTerrain fromTerrain, SelectionGridTypeEnum selection = SelectionGridTypeEnum.X)
    {
        return GetNeighbours(fromTerrain, selection, true, true);
    }

    /// <summary>
    /// Cells from the grid are mapped through GetTerrainSelectable, so outer cells come back as
    /// MapOuterTerrain entries.
    /// </summary>
    public List<ITerrainSelectable>
        GetNeighbours(MapTerrain fromTerrain,
            SelectionGridTypeEnum selection = SelectionGridTypeEnum.X,
            bool allowOuterCells = false, bool considerWalkability = false)
    {
        return grid.GetNeighbours(fromTerrain.cell, selection, allowOuterCells,
            considerWalkability).ConvertAll(GetTerrainSelectable);
    }

    public List<Cell> GetNeighbourCells(MapTerrain fromTerrain,
        SelectionGridTypeEnum selection = SelectionGridTypeEnum.X,
        bool allowOuterCells = false,
        bool considerWalkability = false)
    {
        return grid.GetNeighbours(fromTerrain.cell, selection, allowOuterCells,
            considerWalkability);
    }

    public Cell GetNeighbour(MapTerrain fromTerrain, Direction edgeDir)
    {
        return grid.GetNeighbour(fromTerrain.cell, edgeDir);
    }

    /// <summary>
    /// Minimum seconds a loading message stays on screen before Notify shows the next one.
    /// </summary>
    public const float MIN_WAIT_FOR_MSG = 2f;

    /// <summary>
    /// Border edges drawn by the last RefreshReachableBorders call, kept so the next call can
    /// delete them first.
    /// </summary>
    private List<RoadController.RoadEdge> border = new List<RoadController.RoadEdge>();
    /// <summary>
    /// Reused path buffer; BuildRoad clears it before each search, so its contents are only valid
    /// until the next call.
    /// </summary>
    private List<Waypoint> _waypointsCache = new List<Waypoint>();

    public RoadController roadController;

    /// <summary>
    /// Redraws the outline of the reachable area. A tile is inside if it is the hovered tile
    /// (unless ignored, or while a placement is pending that cannot go on the current terrain),
    /// road-reachable (not counted for the first building), or reachable during the build phase.
    /// Each inside tile gets a border segment on every side facing an outside neighbour. Nothing is
    /// redrawn while loading unless passThruLoadingCheck is set.
    /// </summary>
    public void RefreshReachableBorders(bool isFirstBuilding,
        bool passThruLoadingCheck = false, bool ignoreReachableDuringBuildingPhase = false)
    {
        bool IsInsideVisibleReachableArea(MapTerrain t)
        {
            bool waitingForBuildingSelect = Game.I.BuildingPlacementHandler.IsCurrentlyBuilding() &&
                                            !Game.I.BuildingPlacementHandler
                                                .CanBuildOnCurrentTerrain();
            if (!ignoreReachableDuringBuildingPhase && t ==
                Game.I.BuildingPlacementHandler.hoveredTerrain)
            {
                if (!waitingForBuildingSelect)
                {
                    return true;
                }
            }

            bool currentlyReachable = !isFirstBuilding && Game.I
                .BuildingPlacementHandler
                .CanBeReachedWithRoad(t);
            bool anyReachableDuringBuildPhase = !ignoreReachableDuringBuildingPhase &&
                                                t.IsReachableDuringBuildPhase;
            if (waitingForBuildingSelect)
            {
                anyReachableDuringBuildPhase = false;
            }

            return anyReachableDuringBuildPhase || currentlyReachable;
        }

        if (Game.I.IsCurrentlyLoading && !passThruLoadingCheck)
        {
            return;
        }

        roadController.DeleteRoad(border);
        border.Clear();

        List<MapTerrain> inners = Game.I.mapController.GetAllInnerTerrains();
        List<Cell> neighs = new List<Cell>();


        for (int i = 0; i < inners.Count; i++)
        {
            MapTerrain mapTerrain = inners[i];
            if (IsInsideVisibleReachableArea(mapTerrain))
            {
                neighs.Clear();
                // Default neighbour query leaves out outer cells, so the map rim itself never gets
                // a border segment.
                neighs.AddRange(Game.I.mapController.GetNeighbourCells(mapTerrain));
                for (int j = 0; j < neighs.Count; j++)
                {
                    Cell neigh = neighs[j];
                    MapTerrain neighMapTerrain = GetTerrain(neigh);
                    if (!IsInsideVisibleReachableArea(neighMapTerrain))
                    {
                        Direction dir = Game.I.grid.GetDirectionOfNeighbour(mapTerrain.cell, neighMapTerrain.cell);
                        Vector3 middle = mapTerrain.transform.position;
                        Vector2 dirVec = Grid.DirectionToVector2(dir);
                        middle.x += dirVec.x * 0.53125f;
                        middle.y += dirVec.y * 0.390625f;

                        // The directions one and three clockwise steps from the shared side give
                        // the segment's two ends around the side midpoint; both ends are converted
                        // to village space by subtracting WorldPos.
                        Vector2 dirVector = Grid.DirectionToVector2(Game.I.grid.RotateDirectionClockwise(dir, 1));
                        Vector2 otherDirVector =
                            Grid.DirectionToVector2(Game.I.grid.RotateDirectionClockwise(dir, 3));

                        Vector3 p1;
                        p1 = middle;
                        p1.x += dirVector.x * 0.53125f;
                        p1.y += dirVector.y * 0.390625f;
                        p1 -= Game.I.WorldPos;

                        Vector3 p2;
                        p2 = middle;
                        p2.x += otherDirVector.x * 0.53125f;
                        p2.y += otherDirVector.y * 0.390625f;
                        p2 -= Game.I.WorldPos;
                        border.Add(roadController.AddNewRoadEdge(p1, p2, RoadEdgeType.Border));
                    }
                }
            }
        }

        roadController.Draw();
    }

    /// <summary>
    /// Connects a building to the road network from the nearer end of the closest existing road
    /// edge or, when no road exists yet, from a random dwelling. It returns null when the building
    /// wants no road or no dwelling is found, and the last leg reaches the entrance unless
    /// NoRoadToEntrance is set.
    /// </summary>
    public List<RoadController.RoadEdge> BuildNewRoadTo(Vector3 toWorldPos, Building toBuilding)
    {
        if (toBuilding.definition.NoRoadAtAll)
        {
            return null;
        }
        Vector3 villagePos = MovementBehaviour.ToVillagePos(toWorldPos);
        RoadController.RoadEdge closestExistingPoint =
            roadController.GetClosestRoadEdge(villagePos);
        Vector2 closesProtoPoint;
        if (closestExistingPoint != null)
        {
            closesProtoPoint =
                ((Vector2) villagePos - closestExistingPoint.vPos1).sqrMagnitude <
                ((Vector2) villagePos - closestExistingPoint.vPos2).sqrMagnitude
                    ? closestExistingPoint.vPos1
                    : closestExistingPoint.vPos2;
        }
        else
        {
            BuildingDwelling dwelling = Game.I.buildingsHandler.GetRandomPipDwelling(false, toBuilding, false, null);
            if (dwelling.NotNull())
            {
                closesProtoPoint = MovementBehaviour.ToVillagePos(dwelling.transform.position);
            }
            else
            {
                return null;
            }
        }


        return BuildRoad(closesProtoPoint, villagePos, !toBuilding.definition.NoRoadToEntrance);
    }

    /// <summary>
    /// Builds a road along a walkable-grid path. The end waypoints are chosen at the nearest right
    /// waypoint when both points share a column i, or on the side facing the other point when they
    /// differ. An empty path returns an empty list without adding edges. The legs are vertical then
    /// horizontal to the first waypoint, then from waypoint to waypoint with diagonals split into L
    /// shapes, then to the entrance if requested. The returned edges are what DeleteRoad later
    /// removes.
    /// </summary>
    public List<RoadController.RoadEdge> BuildRoad(Vector3 fromVilPos, Vector3 toVilPos,
        bool upToEntrance = true, bool anyDirection = true,
        RoadEdgeType type = RoadEdgeType.Road)
    {
        CellIndices from = Game.I.grid.PosToCellIndices(fromVilPos);
        CellIndices to = Game.I.grid.PosToCellIndices(toVilPos);

        Waypoint pointFrom, pointTo;
        if (from.i == to.i)
        {
            pointFrom = Game.I.walkableGrid.GetClosestRightWaypoint(fromVilPos, !anyDirection);
            pointTo = Game.I.walkableGrid.GetClosestRightWaypoint(toVilPos, !anyDirection);
        }
        else
        {
            pointFrom = Game.I.walkableGrid.GetClosestWaypointInXDirectionOfTarget(fromVilPos, toVilPos, !anyDirection);
            pointTo = Game.I.walkableGrid.GetClosestWaypointInXDirectionOfTarget(toVilPos, fromVilPos, !anyDirection);
        }

        _waypointsCache.Clear();
        Game.I.walkableGrid.FindPathTo(pointFrom, pointTo, ref _waypointsCache);
        List<RoadController.RoadEdge> others = new List<RoadController.RoadEdge>();

        if (_waypointsCache.Count == 0)
        {
            return others;
        }

        Waypoint firstWaypoint = _waypointsCache[0];
        Waypoint lastWaypoint = _waypointsCache[_waypointsCache.Count - 1];

        Vector3 from1 = fromVilPos;
        from1.y = firstWaypoint.RoadPos.y;
        others.Add(roadController.AddNewRoadEdge(fromVilPos, from1, type));
        others.Add(roadController.AddNewRoadEdge(from1, firstWaypoint.RoadPos, type));
        for (int i = 0; i < _waypointsCache.Count - 1; i++)
        {
            Waypoint this1 = _waypointsCache[i];
            Waypoint this2 = _waypointsCache[i + 1];
            ConnectWithRoadEdge(others, this1.RoadPos, this2.RoadPos, type);
        }

        if (upToEntrance)
        {
            Vector3 to1 = toVilPos;
            to1.y = lastWaypoint.RoadPos.y;
            ConnectWithRoadEdge(others, lastWaypoint.RoadPos, to1, type);
            others.Add(roadController.AddNewRoadEdge(to1, toVilPos, type));
        }

        // Drawing happens before the per-edge modification checks, which then run over the edges
        // just added.
        roadController.Draw();
        for (int j = 0; j < others.Count; j++)
        {
            RoadController.RoadEdge roadEdge = others[j];
            roadController.CheckRoadModification(roadEdge);
        }

        return others;
    }

    /// <summary>
    /// Splits a diagonal into two axis-aligned edges that turn along the longer axis first: from
    /// (0, 0) to (3, 1) the corner is (3, 0), and from (0, 0) to (1, 3) it is (0, 3).
    /// </summary>
    private void ConnectWithRoadEdge(List<RoadController.RoadEdge> edges, Vector2 p1, Vector2 p2,
        RoadEdgeType type)
    {
        if (IsDiagonal(p1, p2))
        {
            float xDist = p1.x - p2.x;
            float yDist = p1.y - p2.y;
            Vector2 closestPoint = p2;
            if (Mathf.Abs(xDist) > Mathf.Abs(yDist))
            {
                closestPoint.y = p1.y;
            }
            else
            {
                closestPoint.x = p1.x;
            }

            edges.Add(roadController.AddNewRoadEdge(p1, closestPoint, type));
            edges.Add(roadController.AddNewRoadEdge(closestPoint, p2, type));
        }
        else
        {
            edges.Add(roadController.AddNewRoadEdge(p1, p2, type));
        }
    }

    /// <summary>
    /// Treats a segment as diagonal only when both axes differ by more than 0.01, so float noise on
    /// a straight segment does not split it.
    /// </summary>
    private bool IsDiagonal(Vector2 p1, Vector2 p2)
    {
        float diffX = System.Math.Abs(p1.x - p2.x);
        float diffY = System.Math.Abs(p1.y - p2.y);

        return diffX > .01f && diffY > .01f;
    }

    public void DeleteRoad(List<RoadController.RoadEdge> road)
    {
        roadController.DeleteRoad(road);
    }

    /// <summary>
    /// For each direction whose outStructureChance roll succeeds, spawns one random structure from
    /// that outer definition's LandStructures, if it has any.
    /// </summary>
    private IEnumerator GenerateStartOutStructures()
    {
        for (int iDir = 0; iDir < 4; iDir++)
        {
            Direction dir = (Direction) iDir;
            MapOuterTerrain outerTerrain = GetOuterTerrain(dir);
            if (!CRandom.I.RollControlled(GConfig.I.outStructureChance))
            {
                continue;
            }

            var possibles = outerTerrain.Definition.LandStructures;
            if (possibles.HasElements())
            {
                GenerateOutStructure(dir, RandomUtilities.ChooseOne(possibles));
                if (CheckFrameElapsed())
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab under the world transform at the side's outside midpoint and records
    /// it on the outer terrain, replacing the previous reference.
    /// </summary>
    public OutStructure GenerateOutStructure(Direction dir, OutStructure structurePrefab)
    {
        MapOuterTerrain terrain = GetOuterTerrain(dir);
        OutStructure go = Instantiate(structurePrefab);
        go.transform.AssignParent(Game.I.WorldTransform);
        var pos = Game.I.grid.GetMidPoint(dir, SpawnLevel.OUTSIDE);
        go.transform.position = pos;
        terrain.Structure = go.transform.GetComponent<OutStructure>();
        return terrain.Structure;
    }

    public OutStructure GetOutStructure(Direction dir)
    {
        return GetOuterTerrain(dir).Structure;
    }

    /// <summary>
    /// Lazily yields the structures of the four directions, skipping empty ones.
    /// </summary>
    public IEnumerable<OutStructure> EnumerateOutStructures()
    {
        for (int iDir = 0; iDir < 4; iDir++)
        {
            Direction dir = (Direction) iDir;
            OutStructure outStructure = GetOuterTerrain(dir).Structure;
            if (outStructure != null)
            {
                yield return outStructure;
            }
        }
    }

    /// <summary>
    /// Loaded on first request and kept for the component's lifetime.
    /// </summary>
    private List<OutStructureDefinition> allOutStructDefinitions;

    public List<OutStructureDefinition> GetAllOutStructureDefinitions()
    {
        if (allOutStructDefinitions == null)
        {
            allOutStructDefinitions = DataLoader.LoadAllOutStructuresDefinitions();
        }

        return allOutStructDefinitions;
    }

    public void HideAllInfoAndTraits()
    {
        for (int i = 0; i < grid.gridSizeX; i++)
        {
            for (int j = 0; j < grid.gridSizeY; j++)
            {
                terrains[i, j].HideInfoAndTraits();
            }
        }
        for (int i = 0; i < DirectionHelper.AllDirections.Length; i++)
        {
            Direction dir = DirectionHelper.AllDirections[i];
            GetOuterTerrain(dir).HideInfoAndTraits();
        }
    }

    /// <summary>
    /// Totals per packed key; ClearModificationCaches empties it, which must happen whenever
    /// terrain changes can alter gem counts.
    /// </summary>
    private Dictionary<int, int> totGemsCache = new Dictionary<int, int>();

    public int GetTotGems(ScaleDefinition scale, bool forLowering,
        GemSourceType gemSourceType, GameElementDefinition parameterDef)
    {
        // Packs the arguments into one int, e.g. scale 3, lowering, source type 2 and parameter 45
        // give 300000 + 20000 + 1000 + 45 = 321045. Keys stay distinct only while parameter IDs
        // are below 1000 and the source-type value is below 10.
        int combiKey = scale.ID * 100000 + (forLowering ? 1000 : 0) +
                       (int) gemSourceType * 10000 +
                       (parameterDef != null ? parameterDef.ID : 0);
        if (totGemsCache.TryGetValue(combiKey, out var result))
        {
            return result;
        }

        int tot = 0;
        var terrains = GetAllInnerTerrains();
        for (int iTer = 0; iTer < terrains.Count; iTer++)
        {
            MapTerrain mapTerrain = terrains[iTer];
            tot += mapTerrain.GetTotGemsForScale(scale, forLowering, gemSourceType,
                parameterDef);
        }

        totGemsCache[combiKey] = tot;
        return tot;
    }

    /// <summary>
    /// Spawns gems at each inner tile using that tile's total over all sources with no parameter;
    /// it recomputes per tile and does not use totGemsCache.
    /// </summary>
    public void GenerateGems(ScaleDefinition scale, bool forLowering)
    {
        var terrains = GetAllInnerTerrains();
        for (int iTer = 0; iTer < terrains.Count; iTer++)
        {
            MapTerrain mapTerrain = terrains[iTer];
            int nGems = mapTerrain.GetTotGemsForScale(scale, forLowering, GemSourceType.ALL, null);
            if (nGems > 0)
            {
                ScalesHandler.I.GenerateGems(nGems, scale.GetGemFor(forLowering),
                    mapTerrain.transform);
            }
        }
    }

    /// <summary>
    /// Moves the camera's view centre by whole units and saves the new centre so a reload restores
    /// it.
    /// </summary>
    public void ShiftWorld(int dirX, int dirY)
    {
        CameraZoomer.I.ViewCenter.x += dirX;
        CameraZoomer.I.ViewCenter.y += dirY;
        Game.I.saveData.ViewCenterX = CameraZoomer.I.ViewCenter.x;
        Game.I.saveData.ViewCenterY = CameraZoomer.I.ViewCenter.y;
    }

    public void ClearModificationCaches()
    {
        totGemsCache.Clear();
    }
}
