/*
 * Describes one terrain type as game data: inspector flags for visuals, gameplay effects, creature
 * spawning and traits, plus values derived from them. The trait array feeds the base class's
 * default traits, the encountered cascade and the action score, so it must not be null when those
 * run. The random sprite and prop pickers draw from the configured arrays.
 */
#region

using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

#endregion

public class TerrainDefinition : GameElementDefinition {
    #region Constant, Read-Only Fields
    
    [Header("Visuals: Tile")]
    public       bool        changesTile      = true;

    [Header("Visuals: Details")]
    public       bool        changesDetails   = true;

    [Header("Visuals: Props")]
    public       bool        changesProps     = true;

    #endregion
    #region Constructors

    public TerrainDefinition() {
        
    }

    #endregion
    #region Public Fields

    [Header("Parameters")]
    public int          depth;
    public TerrainEdgeType EdgeType;
    public bool         addition;
    public bool         obstructsVision;
    public bool         keptOnTerrainChange;
    public bool         KeepsAdditionsWhenApplied;
    public int          RoadIndex;

    [Header("Gameplay")]
    public bool                walkable;
    public bool                harsh;
    public bool                watery;
    public bool                outer;
    public bool                completelyOffLimits;
    public bool                ruinsBuildings;
    public bool                completelyDestroysBuildings;
    public bool                killsCreatures;
    //Terrains damaged by special states
    public bool                affectedBySS;            
    public TerrainDefinition   ConvertsWithDamageTo;
    //Land Structures
    public OutStructure[] LandStructures;

    [Header("Visuals: UI")]
    public Sprite              BGImage;
    // Mini screenshot Tile Colors
    public Color               baseColor;
    public Color               detailColor;
    public GameObject          animatedTileGO;
    public Sprite[]            detailLowSprites;
    public bool                windOnDetailLow;
    public Sprite[]            detailSprites;
    public GameObject[]        additionalGraphicsGos;
    
    public GameObject[]        randomAnimatedProps;

    [Header("Visuals: Creatures")]
    public bool                spawnsCreatures;
    public bool                disableRefills;
    public CreatureDefinition  spawnedCreature;
    public int                 numberToSpawn;
    
    [Header("Visuals: Special")]
    public bool                burningForest;
    public bool                noWaterAnim;
    public bool                noWateryEdges;

    [Header("Traits")] public TerrainTrait[] traits;
    public float                AddedActionValue;
    public bool                 IsPavement;
    public TerrainDefinition PrevPavement;

    #endregion
    #region Properties

    public override GameDefinitionType DefType => GameDefinitionType.TerrainDefinition;

    /// <summary>
    /// Unlocking a terrain does not by itself mark it as encountered or known.
    /// </summary>
    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked       => false;

    /// <summary>
    /// Scaled by one plus the value read from HigherAnimalCap traits; e.g. numberToSpawn 3 with a
    /// trait value of 1 gives 3 × 2 = 6.
    /// </summary>
    public int NumberToSpawn => numberToSpawn *
                                (1 + this.ValueFromTraits<HigherAnimalCap_BuildingTrait>());

    public bool IsAnimalBounty => spawnsCreatures;
    
    protected override string TextSuffix => "t_";
    #endregion

    public GameObject GetRandomAnimatedProp() {
        return RandomUtilities.ChooseOne(randomAnimatedProps);

    }

    public Sprite GetRandomDetailLowSprite() {
        // An empty array returns null without calling the chooser, so callers must handle a
        // missing sprite.
        if (detailLowSprites.Length == 0) return null;

        return RandomUtilities.ChooseOne(detailLowSprites);
    }

    public Sprite GetRandomDetailHighSprite() {
        // Same empty-array rule as the low-detail picker.
        if (detailSprites.Length == 0) return null;

        return RandomUtilities.ChooseOne(detailSprites);
    }

    /// <summary>
    /// Marking the terrain encountered also marks each of its traits.
    /// </summary>
    protected override void SetEncountered_Inner() {
        foreach (var t in traits) {
            t.SetEncountered();
        }
    }

    /// <summary>
    /// Only this terrain's own traits count as its default traits.
    /// </summary>
    protected override TraitDefinition[] DefaultTraits {
        get {
            var extra = traits;
            return extra;
        }
    }

    /// <summary>
    /// Builds a score: any of the four hazards costs 5, destroying buildings costs a further 10, a
    /// resource bounty trait adds 5, then the designer offset is added. Example: unwalkable,
    /// building-destroying terrain with AddedActionValue 2 scores -5 - 10 + 2 = -13.
    /// </summary>
    public float ActionValue {
        get {
            var tav = 0f;
            if (!walkable || ruinsBuildings || completelyDestroysBuildings || killsCreatures) tav -= 5;
            if (completelyDestroysBuildings) tav                                                -= 10;
            if (traits.Any(x => x is ResourceBountyTerrainTrait)) tav                           += 5;
            tav += AddedActionValue;
            return tav;
        }
    }

    /// <summary>
    /// The result depends only on affectedBySS; the state passed in is not consulted.
    /// </summary>
    public bool CanBeAffectedBySS(BuildingSpecialStateDefinition ssDef)
    {
        return affectedBySS;
    }
}
