/*
 * Terrain tile for a border cell of the grid. Several ITerrainSelectable members return fixed
 * values: it is always free, never harsh or walkable, and SetBuildability and SetReachable do
 * nothing. Its traits come from a main definition, an optional appended definition and a list of
 * traits added at runtime, and the info UI is updated alongside them. Initialise creates the info
 * and feedback UIs, so the methods that use feedbackUi depend on it having run. MapTerrainSaveData
 * is a plain serializable record of height, cap, previous definition id and an ssDefs array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class MapTerrainSaveData
{
    public int Height;
    public int Cap;
    public int PrevDefID;

    public int[] ssDefs;
}

public class MapOuterTerrain : MonoBehaviour, ITerrainSelectable
{
    public GameElementInfoUI infoUI;
    public Cell cell;
    public TerrainSelection terrainSelection;
    
    private TerrainFeedbackUI feedbackUi;
    public TerrainDefinition definition;
    public TerrainDefinition additionalDefinition;
    
    private List<ParameterizedTrait> dynamicTraits = new List<ParameterizedTrait>();
    
    public Cell Cell => this.cell;
    public TerrainFeedbackUI TerrainFeedbackUI => feedbackUi;
    public TerrainDefinition Definition => definition;
    public TerrainDefinition AdditionalDefinition => additionalDefinition;
    
    public bool IsFree => true;

    public bool IsHarsh() => false;

    public bool IsWalkable() => false;

    public Direction OuterDirection => cell.OuterDirection;
    
    /// <summary>
    /// ForceDefinition(null) returns at once, so whatever definition is already assigned stays.
    /// SetupFeedbackUI then replaces infoUI with a newly created one.
    /// </summary>
    public void Initialise(Cell c)
    {
        cell = c;
        
        ForceDefinition(null);

        terrainSelection.Initialise();
        SetupFeedbackUI();
    }

    public void SetTerrainDefinition(TerrainDefinition newDef)
    {
        ForceDefinition(newDef);
    }

    /// <summary>
    /// Replaces any earlier appended definition rather than stacking. newDef must not be null. Each
    /// call with a spawning definition spawns a fresh batch of creatures on this terrain's side.
    /// </summary>
    public void AppendDefinition(TerrainDefinition newDef)
    {
        additionalDefinition = newDef;
        if (newDef.spawnsCreatures)
        {
            Cat.Debug.LogError("Spawning border creatures for " + newDef.name);
            SpawnBorderCreatures(newDef.NumberToSpawn, newDef.spawnedCreature, OuterDirection);
        }

        infoUI.Hide();
    }

    /// <summary>
    /// Builds a new array on every read: the main definition's traits, then the appended one's if
    /// present. Runtime traits in dynamicTraits are not included, and definition must be set.
    /// </summary>
    public ParameterizedTrait[] StaticParTraits
    {
        get
        {
            List<ParameterizedTrait> traits = new List<ParameterizedTrait>();
            traits.AddRange(definition.AllTraits.r);
            if (additionalDefinition != null) traits.AddRange(additionalDefinition.AllTraits.r);
            return traits.ToArray();
        }
    }
    
    /// <summary>
    /// Lazily keeps only traits whose trait is a ResourceBountyTerrainTrait or a subclass of it.
    /// </summary>
    public IEnumerable<ParameterizedTrait> BonusStaticParTraits
    {
        get
        {
            foreach (var parameterizedTrait in StaticParTraits)
            {
                if (parameterizedTrait.trait is ResourceBountyTerrainTrait)
                    yield return parameterizedTrait;
            }
        }
    }
    
    public void ShowResources(List<Resource> resources, bool b, Sprite icon, int amount)
        => this.feedbackUi.ShowResources(resources, b, icon, amount);
    
    public void ClearResources() => this.feedbackUi.ClearResources();
    
    /// <summary>
    /// Each creature is spawned at the origin, then moved to the average of a random outer point
    /// and a random outside point on side dir. For example, (10, 0) and (10, -4) give (10, -2). If
    /// n is zero or less, nothing spawns.
    /// </summary>
    public static void SpawnBorderCreatures(int n, CreatureDefinition cDef, Direction dir)
    {
        for (int i = 0; i < n; i++)
        {
            // Spawn base "off-screen"
            var creature = Game.I.creaturesHandler.SpawnCreature(cDef, Vector3.zero);
            
            // Assign random positions
            var basePos = Game.I.grid.GetRandomOuterPoint(dir);
            var finalPos = (Game.I.grid.GetRandomOutsidePoint(dir) + basePos) / 2f;
            creature.SetPos(finalPos);
            
            // Set in world
            creature.PerformNewFreeCourse();
        }
    }

    /// <summary>
    /// A null or unchanged definition is ignored, so only a real change hides the traits and the
    /// info UI; SetTerrainDefinition(null) keeps the current one.
    /// </summary>
    private void ForceDefinition(TerrainDefinition newDef)
    {
        if (newDef == null) return;
        if (definition == newDef) return;
        definition = newDef;

        infoUI.HideTraits();
        infoUI.Hide();
    }

    public override string ToString() => $"OUTER {cell} {definition.name}";
    /// <summary>
    /// Besides forwarding the state to the selection visual, it pushes the runtime traits into the
    /// info UI's traits area.
    /// </summary>
    public void SetGoodness(TerrainSelectionState state)
    {
        terrainSelection.SetGoodness(state);
        infoUI.traitsAreaUI.AddTraits(dynamicTraits);
    }
    
    public void SetBuildability(TerrainSelectionState state) { }
    public void SetReachable(bool choice) {}

    public void AddBuildingTrait(ParameterizedTrait t) => infoUI.AddTrait(t);
    public void ClearBuildingTraits() => infoUI.traitsAreaUI.ClearTraits();

    public void ClearUIFeedbacks() => feedbackUi.ClearAll();

    /// <summary>
    /// The info UI follows this transform 0.0625 units higher. The feedback UI follows with no
    /// offset and may leave the screen. Its prefab must carry a FollowTransformUI, since the lookup
    /// result is used directly.
    /// </summary>
    private void SetupFeedbackUI()
    {
        infoUI = Game.I.gameElementsInfosController.CreateNewInfoUI_Terrain();
        infoUI.SetFollowing(transform, Vector3.up*0.0625f);
        infoUI.Hide();
        
        // WORLD FEEDBACK UI
        this.feedbackUi = Game.I.gameElementsInfosController.CreateNewTerrainFeedbackUI();
        this.feedbackUi.Initialise();
        var followUi = this.feedbackUi.gameObject.GetComponent<FollowTransformUI>();
        followUi.keepInsideScreen = false;
        followUi.SetFollowing(transform, new Vector3());
    }

    /// <summary>
    /// dynamicTraits and the info UI are updated together so CanProduce and the shown traits agree.
    /// </summary>
    public void AddTerrainTrait(ParameterizedTrait terrainTrait)
    {
        dynamicTraits.Add(terrainTrait);
        infoUI.AddTrait(terrainTrait);
    }

    public void RemoveTerrainTrait(ParameterizedTrait terrainTrait)
    {
        // List.Remove drops only the first equal entry and does nothing if the trait is absent.
        dynamicTraits.Remove(terrainTrait);
        infoUI.RemoveTrait(terrainTrait);
    }

    /// <summary>
    /// Only runtime traits are checked, and an empty list gives true. Each entry's trait must be a
    /// TerrainTrait, or the cast throws.
    /// </summary>
    public bool CanProduce() => this.dynamicTraits.TrueForAll(tr => ((TerrainTrait)tr.trait).CanProduce());

    /// <summary>
    /// Counts cells between c and this side: east gives gridSizeX - i, west gives i. With gridSizeX
    /// 20 and i 5, east is 15 and west 5. Any other direction gives 0.
    /// </summary>
    public int GetDistanceFromCell(Cell c)
    {
        int dist = 0;
        switch (OuterDirection)
        {
            case Direction.E: dist = Game.I.grid.gridSizeX - c.i; break;
            case Direction.W: dist = c.i; break;
            case Direction.N: dist = Game.I.grid.gridSizeY - c.j; break;
            case Direction.S: dist = c.j; break;
        }
        
        return dist;
    }

    /// <summary>
    /// Starts at the midpoint of this side's inner border, then copies the coordinate that runs
    /// along the edge from targetPos. A north edge midpoint of (10, 15) with target (3, 7) gives
    /// (3, 15).
    /// </summary>
    public Vector3 GetClosestEdgeMidPoint(Vector3 targetPos)
    {
        var p = Game.I.grid.GetMidPoint(OuterDirection, SpawnLevel.INNER_BORDER);
        if (OuterDirection == Direction.N || OuterDirection == Direction.S) p.x = targetPos.x;
        if (OuterDirection == Direction.E || OuterDirection == Direction.W) p.y = targetPos.y;
        return p;
    }
    /// <summary>
    /// Stops at the first match; an empty argument list gives false.
    /// </summary>
    public bool HasAnyTrait(params TerrainTrait[] traits)
    {
        foreach (TerrainTrait tr in traits)
            if (this.HasTrait(tr))
                return true;
        return false;
    }
    public bool HasAnyDefinition(params TerrainDefinition[] defs)
    {
        foreach (TerrainDefinition def in defs)
            if (this.HasDefinition(def))
                return true;
        return false;
    }

    public bool HasDefinition(TerrainDefinition td)
    {
        // A null argument never matches, even when additionalDefinition is also null.
        if (td == null) return false;
        
        return td == this.definition || td == this.additionalDefinition;
    }

    public bool HasTrait(TerrainTrait tr)
    {
        // The appended definition is asked first, and definition must be non-null when it lacks
        // the trait.
        if (this.additionalDefinition != null && this.additionalDefinition.HasTrait(tr)) return true;
        return this.definition.HasTrait(tr);
    }

    public OutStructure Structure { get; set; }

    public void HideInfoAndTraits()
    {
        infoUI.Hide();
    }
}
