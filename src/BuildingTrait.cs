/*
 * Base definition for traits attached to building definitions. Subclasses override its virtual
 * hooks for tile matching, resource value changes, build and dweller checks, and display flags;
 * the defaults leave values unchanged and allow everything. ShowTraitOnMap gathers the cells
 * around a terrain using the shape in conditionGridType. It tests each cell with MatchesCondition
 * or MatchesOuterCondition and colours it good, bad or neutral when AffectsTerrainSelection is
 * true. It then attaches DefaultParameterized to the tiles it shows. Range turns the grid type
 * into the number used in the trait's localisation text.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingTrait : ParameterizableTraitDefinition
{
    [Header("Building Trait")]
    public Sprite effectIconSprite;
    public SelectionGridTypeEnum conditionGridType = SelectionGridTypeEnum.slf;
    public string tagName;
    public bool inverted = false;
    public bool showCross = false;
    public bool invertColor = false;

    public override TraitType TraitType => TraitType.Building_Trait;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.BuildingDefinition; }


    /// <summary>
    /// Man1 to Man4 give 1 to 4, X and X_Self give 1, and every other grid type, including the
    /// default slf, gives 0.
    /// </summary>
    public int Range
    {
        get
        {
            switch (conditionGridType)
            {
                case SelectionGridTypeEnum.Man1: return 1;
                case SelectionGridTypeEnum.Man2: return 2;
                case SelectionGridTypeEnum.Man3: return 3;
                case SelectionGridTypeEnum.Man4: return 4;
                case SelectionGridTypeEnum.X: return 1;
                case SelectionGridTypeEnum.X_Self: return 1;
            }

            return 0;
        }
    }

    public override string[] GetCustomLocParameters(int[] pars)
    {
        // The only localisation parameter is the range as text, so Man3 produces "3".
        return new string[] { Mathf.Abs(Range).ToString()
        };
    }

    public virtual bool InvertGoodFeedback { get { return false; } }

    public virtual bool ShowWrongTiles { get { return false; } }

    public virtual bool RequiredForAnyOutputAtAll_CheckBuildable { get { return false; } }
    /// <summary>
    /// Follows CheckBuildable by default, so a subclass that overrides only CheckBuildable changes
    /// both checks.
    /// </summary>
    public virtual bool RequiredForAnyOutputAtAll_CheckOutputs { get { return RequiredForAnyOutputAtAll_CheckBuildable; } }

    public virtual bool VisualizedOnTerrain { get { return true; } }

    public virtual bool VisualizeOnlyWithGridColor { get { return false; } }

    public virtual bool VisualizedWhenNeutral { get { return true; } }


    public virtual bool ChangesOutputValues { get { return false; } }
    public virtual int ChangesOutputValuesWithX { get { return 0; } }

    public virtual int NRequiredForMatching { get { return 0; } }

    public virtual int MaxOutputBonusForBalance { get { return 0; } }
    public virtual int MinOutputBonusForFeedback { get { return 0; } }
    public virtual int MaxOutputBonusForFeedback { get { return 0; } }
    public virtual bool AffectsTerrainSelection { get { return false; } }

    /// <summary>
    /// The default reports a match and returns the value unchanged.
    /// </summary>
    public virtual float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain,
        out bool matched, int parameter, int[] parameters)
    { matched = true; return value; }

    public virtual float GetInputResourcesValue(float value, BuildingDefinition buildingDefinition, MapTerrain terrain)
    {
        return value;
    }

    public virtual Resource ScaleGem { get { return null; } } 

    public virtual bool CanBuildOn(MapTerrain terrain) { return true; }

    public virtual bool CanAcceptDweller(Creature c) { return true; }

    public virtual void ApplyModifiers(MapTerrain startingTerrain, int dynPar0)
    {
    }

    public virtual void SpecificPerTurnLogic()
    {
    }

    public virtual void Activate()
    {
    }

    public virtual void Deactivate()
    {
    }

    public virtual bool StopOtherTraitsFromShowing(MapTerrain t) { return false; }

    public virtual void ShowTraitOnMap(MapTerrain startingTerrain)
    {
        // Traits that are not visualised on terrain leave the map untouched.
        if (!VisualizedOnTerrain)
            return;

        // The neighbour set depends on conditionGridType, so the same trait code can check cross,
        // Manhattan or other shapes.
        List<Cell> toTest = Game.I.grid.GetNeighboursForTraits(startingTerrain.cell, conditionGridType);

        bool somethingMatched = false;

        List<ITerrainSelectable> neutrals = new List<ITerrainSelectable>();

        int nmatch = 0;

        for (int i = 0; i < toTest.Count; i++)
        {
            Cell cell = toTest[i];
            bool performVisualUpdate = false;
            bool matched = false;

            ITerrainSelectable terrSelectable = Game.I.mapController.GetTerrainSelectable(cell);
            // Outer cells are tested with MatchesOuterCondition and inner cells with
            // MatchesCondition; in the base class both return false, so nothing matches unless a
            // subclass overrides them.
            if (cell.isOuter)
            {
                matched = MatchesOuterCondition(terrSelectable as MapOuterTerrain);
            }
            else
            {
                matched = MatchesCondition(terrSelectable as MapTerrain);
            }
            if (matched)
            {
                somethingMatched = true;
                nmatch++;
            }
            // Tiles are coloured only when the trait affects terrain selection; otherwise only the
            // trait icon is attached.
            bool needsColors = AffectsTerrainSelection;

            // In inverted mode a matching tile is bad. A non-matching tile gets no colour and is
            // not put on the neutral list.
            if (inverted)
            {
                if (matched)
                {
                    if (needsColors)
                        terrSelectable.SetGoodness(TerrainSelectionState.Bad);
                    performVisualUpdate = true;
                }
            }
            else
            {
                // A matching tile is good, or bad when invertColor is set.
                if (matched)
                {
                    if (needsColors)
                        terrSelectable.SetGoodness(invertColor ? TerrainSelectionState.Bad : TerrainSelectionState.Good);
                    performVisualUpdate = true;

                    if (InvertGoodFeedback)
                    {

                    }

                }
                else
                {
                    // A non-matching tile is marked bad (good with invertColor) when
                    // ShowWrongTiles or InvertGoodFeedback is set; otherwise it waits in the
                    // neutral list.
                    if (ShowWrongTiles)
                    {
                        if (needsColors)
                            terrSelectable.SetGoodness(invertColor ? TerrainSelectionState.Good : TerrainSelectionState.Bad);
                        performVisualUpdate = true;
                    }
                    else
                    {
                        if (InvertGoodFeedback)
                        {
                            if (needsColors)
                                terrSelectable.SetGoodness(invertColor ? TerrainSelectionState.Good : TerrainSelectionState.Bad);
                            performVisualUpdate = true;
                        }
                        else
                        {
                            neutrals.Add(terrSelectable);
                        }
                    }
                }
            }

            if (performVisualUpdate)
            {
                // With VisualizeOnlyWithGridColor the tile keeps its colour but gets no trait
                // icon.
                if (!VisualizeOnlyWithGridColor)
                {
                    terrSelectable.AddBuildingTrait(this.DefaultParameterized);
                }
            }
        }

        // Example: the trait affects selection and 2 of 6 neighbours match. The 2 are coloured
        // good, and the 4 neutral tiles are left alone because a match was found.
        if (somethingMatched && AffectsTerrainSelection)
            return;
        if (neutrals.Count <= 0)
            return;

        // Neutral tiles are shown only when the list is not empty and VisualizedWhenNeutral is
        // true.
        if (!VisualizedWhenNeutral)
            return;

        for (int i = 0; i < neutrals.Count; i++)
        {
            ITerrainSelectable ts = neutrals[i];
            // Neutral tiles always get the trait icon, but their Neutral state is set only when
            // the trait affects terrain selection.
            if (AffectsTerrainSelection)
            {
                ts.SetGoodness(TerrainSelectionState.Neutral);
            }
            ts.AddBuildingTrait(DefaultParameterized);
        }
    }

    /// <summary>
    /// The base class matches no outer tile and no inner tile; subclasses give the real conditions.
    /// </summary>
    protected virtual bool MatchesOuterCondition(MapOuterTerrain terrain)
    {
        return false;
    }

    protected virtual bool MatchesCondition(MapTerrain terrain)
    {
        return false;
    }


}
