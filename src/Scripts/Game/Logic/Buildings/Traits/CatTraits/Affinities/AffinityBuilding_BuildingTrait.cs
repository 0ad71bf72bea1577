/*
 * Decides how a building's output or input amounts change, based on which buildings stand on the
 * neighbouring cells in the grid pattern named by conditionGridType. GetOutputResourcesValue and
 * GetInputResourcesValue both route into ComputeValue. ComputeValue asks MatchesCondition about
 * each neighbour and counts the matches. It turns that count into a yes/no result using
 * conditionChoice, inverted and nRequiredForBonus, then applies effectChoice to the value.
 * discountsInputs decides which entry point does the work; the other returns its value unchanged.
 * MatchesCondition writes the static lastWasDueToAbandoned flag and ComputeValue reads it straight
 * after each call, so the two must run back to back, one neighbour at a time.
 */
using Cat;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AffinityBuilding_BuildingTrait : BuildingTrait
{
	public bool DEBUG_MATCHING;
	public BuildingSelectionFilters buildingFilters;
    public bool considerAnyBuilding;
    public TerrainTrait considerAlsoTerrainTrait;
	public AffinityConditionChoice conditionChoice;
	public int bonus = 1;
	public int nRequiredForBonus = 1;
	public string customEffectName;
	public bool percent;
	public AffinityEffectChoice effectChoice;
    public bool discountsInputs;
	/// <summary>
	/// Shared by every instance. It is reset at the start of each MatchesCondition call and set
	/// only when a neighbour is rejected as abandoned or off season; ComputeValue reads it
	/// immediately after that call.
	/// </summary>
	static bool lastWasDueToAbandoned;

	public override bool IsLeveled { get => IsType_RawBonus() ; }
	public override int NRequiredForMatching
	{
		get
		{
			return nRequiredForBonus;
		}
	}
	public override int Value
    {
        get
        {
            return bonus;
        }
	}

    public override bool UseSpecialPercentValue { get => percent; }
	public override float CustomShownValue
    {
		get 
		{ 
			// Each bonus point counts as 50%: bonus 2 shows as 1 + 2*50/100 = 2.0.
			if (percent)
				return 1 + (bonus * 50f / 100);

			return Value;

		}
	}
	public override bool Multiplies { get => effectChoice == AffinityEffectChoice.MultiBonus; }

	public override bool ShowCrossOnTarget { get => showCross; }
	public override bool ChangesOutputValues { get => true; }
	public override int ChangesOutputValuesWithX
	{
		get
		{
			if (IsType_BonusEach())
				return bonus;
			return 0;
		}
	}
	public override bool AffectsTerrainSelection { get => true; }

	/// <summary>
	/// Number of relative directions in the selection pattern, which is the most neighbours that
	/// can count toward a MultiBonus.
	/// </summary>
	public int MaxTilesForBonuses { get => Grid.SelectionGridType(conditionGridType).relativeDirections.Count(); }
	public override int MaxOutputBonusForFeedback
	{
		get
		{
			// ParametricBonus uses the global limits. MultiBonus scales with the tiles that can
			// match: a 6-direction pattern with Value 2 gives 12. Other kinds report Value.
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return GConfig.I.maxParametricBonus;
			else if (effectChoice == AffinityEffectChoice.MultiBonus)
				return MaxTilesForBonuses * Value;

			return Value;
		}
	}
	public override int MinOutputBonusForFeedback
	{
		get
		{
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return GConfig.I.minParametricBonus;

			return 0;
		}
	}

	public override int MaxOutputBonusForBalance
	{
		get
		{
			// Same as the feedback maximum, except that ParametricBonus adds nothing to balance
			// and the MultiBonus product is floored at 0.
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return 0;
			else if (effectChoice == AffinityEffectChoice.MultiBonus)
				return Mathf.Max(0, MaxTilesForBonuses * Value);

			return Value;
		}
	}

	public override bool ShowWrongTiles
	{
		get
		{
			return conditionChoice == AffinityConditionChoice.AllMustMatch;
		}
	}

	public override bool VisualizedOnTerrain { get => true; }

	public override bool VisualizedWhenNeutral { get => IsType_RequiresAll() || IsType_RequiresOne(); }

	public override bool RequiredForAnyOutputAtAll_CheckBuildable
	{
		get
		{
			return effectChoice == AffinityEffectChoice.FullOrZero;
		}
	}

	public override string EffectName
	{
		get
		{
			// A custom name wins, then discountsInputs. Otherwise the key is built from
			// effectChoice and conditionChoice, and it stays empty for combinations not listed.
			if (!string.IsNullOrEmpty(customEffectName))
				return customEffectName;

			if (discountsInputs)
				return "discount";

			string name = "";
			switch (effectChoice)
			{
				case AffinityEffectChoice.MultiBonus:
					name = "building_multipowered";
					if (inverted)
						name = "building_multiinhibited";
					break;
				case AffinityEffectChoice.SingleBonus:
					if (conditionChoice == AffinityConditionChoice.Full)
						name = "full";
					else if (conditionChoice == AffinityConditionChoice.AtLeastOne)
						name = "building_powered";
					else if (conditionChoice == AffinityConditionChoice.Raw)
						name = "raw";
					break;
			
				case AffinityEffectChoice.SingleMalus:
					name = "inhibited";
					break;
				case AffinityEffectChoice.FullOrZero:
					if (conditionChoice == AffinityConditionChoice.Full)
						name = "building_onlyneeder";
					else if (conditionChoice == AffinityConditionChoice.AtLeastOne)
					{
						name = "building_needer";
						if (inverted)
							name = "building_hater";
					}
					break;
			}
			// Evaluated as (not ProducesPips and has producing definitions) or has producing
			// traits, so a producing-trait filter always adds the suffix.
			if (!buildingFilters.ProducesPips && ListUtilities.HasElements(buildingFilters.onlyProducingDef) || ListUtilities.HasElements(buildingFilters.onlyProducingTrait))
				name += "_prod";
			if (percent)
				name += "_mult";
			return name;
		}
	}

	protected override string TargetName(int[] pars)
	{
		// Raw bonuses are named after the produced resource rather than the building filter.
		if (IsType_RawBonus())
			return buildingFilters.ProducedResPrettyName;

		return buildingFilters.GetPrettyName(false, false, false);
	}

	public bool IsType_Full()
	{
		return conditionChoice == AffinityConditionChoice.Full && effectChoice == AffinityEffectChoice.SingleBonus;
	}

	public bool IsType_RequiresOne()
	{
		return conditionChoice == AffinityConditionChoice.AtLeastOne && effectChoice == AffinityEffectChoice.FullOrZero;
	}
	public bool IsType_RequiresAll()
	{
		return conditionChoice == AffinityConditionChoice.Full && effectChoice == AffinityEffectChoice.FullOrZero;
	}

	public bool IsType_BonusOne()
	{
		return conditionChoice == AffinityConditionChoice.AtLeastOne && effectChoice == AffinityEffectChoice.SingleBonus;
	}
	public bool IsType_BonusEach()
	{
		return conditionChoice == AffinityConditionChoice.AtLeastOne && effectChoice == AffinityEffectChoice.MultiBonus;
	}
	public bool IsType_Discount()
	{
		return discountsInputs;
	}
	public bool IsType_RawBonus()
	{
		return conditionChoice == AffinityConditionChoice.Raw;
	}
	public bool IsType_RequiresZero()
	{
		return inverted && conditionChoice == AffinityConditionChoice.AtLeastOne && effectChoice == AffinityEffectChoice.FullOrZero;
	}
	public bool IsType_BonusHug()
	{
		return customEffectName == "bonushug";
	}
	public override float GetInputResourcesValue(float value, BuildingDefinition buildingDefinition, MapTerrain terrain)
	{
        // Only discount traits change input amounts, and the amount used is Value (bonus) rather
        // than a per-call parameter.
        if (!discountsInputs)
            return value;

		return ComputeValue(value, terrain, out _, Value);
    }
    public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
	{
		// matched stays true when this trait discounts inputs, because the output value is then
		// returned untouched.
		matched = true;
		if (discountsInputs)
			return value;

		return ComputeValue(value, buildTerrain, out matched, parameter);
    }
	/// <summary>
	/// Shared core of both entry points. parameter is the amount added per match, or the 50% step
	/// count when percent is set, once the condition holds.
	/// </summary>
	private float ComputeValue(float value, MapTerrain terrain, out bool matched, int parameter)
    {
        List<Cell> checkedCells = Game.I.grid.GetNeighboursForTraits(terrain.cell, this.conditionGridType);
        int matching = 0;
        bool everyNeighborIsMachingPre = true;

        for (int i = 0; i < checkedCells.Count; i++)
        {
            Cell cell = checkedCells[i];

            bool matches = false;

            MapTerrain neigh = Game.I.mapController.GetTerrain(cell);
            matches = this.MatchesCondition(neigh);
            // A neighbour rejected only for being abandoned can still count for the building pairs
            // listed in SolveCircularLogics. The flag is set only after MatchesCondition's null
            // check, so neigh is non-null here.
            if (lastWasDueToAbandoned)
                matches = SolveCircularLogics(terrain, neigh);

			if (matches)
            {
                // When the filter's first producing definition is a creature that isn't a pip, a
                // neighbouring dwelling counts once per dweller: dwellings holding 3 and 2 give
                // matching 5.
                if (ListUtilities.HasElements(buildingFilters.onlyProducingDef) &&
						buildingFilters.onlyProducingDef[0].IsCreature &&
						!buildingFilters.onlyProducingDef[0].IsPip &&
						neigh != null && neigh.HasBuilding() && neigh.Building is BuildingDwelling)
                {
                    matching += ((BuildingDwelling) neigh.Building).NDwellers;
                }
                else
                    matching++;
            }
            else
                everyNeighborIsMachingPre = false;

        }

        bool everyNeighborIsMactching = false;
        // Full and Raw need every checked cell to match, and AtLeastOne needs a nonzero count. Any
        // other condition choice leaves the result false.
        switch (conditionChoice)
        {
            case AffinityConditionChoice.Full:
                everyNeighborIsMactching = everyNeighborIsMachingPre;

                break;

            case AffinityConditionChoice.AtLeastOne:
                everyNeighborIsMactching = matching > 0;


                break;
            case AffinityConditionChoice.Raw:
                everyNeighborIsMactching = everyNeighborIsMachingPre;
                break;
        }

        // Inversion happens before the count threshold, so an inverted trait with
        // nRequiredForBonus above 1 still needs that many matches.
        if (inverted)
            everyNeighborIsMactching = !everyNeighborIsMactching;

        // With nRequiredForBonus 3 and only 2 matches, the condition fails even if it held above.
        if (nRequiredForBonus > 1)
        {
            if (matching < nRequiredForBonus)
                everyNeighborIsMactching = false;
        }

        float newValue = 0;

        // Effect choices outside these four cases give 0.
        switch (effectChoice)
        {
            case AffinityEffectChoice.FullOrZero:

                if (everyNeighborIsMactching)
                    newValue = value;
                else
                    newValue = 0;

                break;
            case AffinityEffectChoice.SingleBonus:


                if (everyNeighborIsMactching)
                {
                    // percent turns the parameter into 50% steps: value 4 with parameter 1 gives 4
                    // * 1.5 = 6.
                    if (percent)
                        newValue = value * (1 + (parameter * 50f / 100f));
                    else
                        newValue = value + parameter;
                }
                else
                    newValue = value;

                break;
            case AffinityEffectChoice.SingleMalus:

                if (everyNeighborIsMactching)
                    newValue = value - parameter;
                else
                    newValue = value;

                break;
            case AffinityEffectChoice.MultiBonus:

                // Adds the parameter once per match: value 2, parameter 1 and matching 3 give 5.
                if (everyNeighborIsMactching)
                    newValue = value + parameter * matching;
                else
                    newValue = value;

                break;
        }
        matched = everyNeighborIsMactching;

        // Output never goes below 0, which is what bounds SingleMalus here.
        if (newValue < 0)
            newValue = 0;

        return newValue;

    }

	/// <summary>
	/// Treats fixed pairs of building definition IDs as matching even though the neighbour is
	/// abandoned; the mixed pairs are accepted in either order. A missing building on either side
	/// means no match.
	/// </summary>
	private bool SolveCircularLogics(MapTerrain terrain, MapTerrain neighTerrain)
	{
		if (!terrain.HasBuilding() || !neighTerrain.HasBuilding())
			return false;

		Building actualBuilding = terrain.Building;
		Building neighBuilding = neighTerrain.Building;

		if (actualBuilding.definition.ID == 460 && neighBuilding.definition.ID == 460)
			return true;


		if (actualBuilding.definition.ID == 177 && neighBuilding.definition.ID == 307 ||
			actualBuilding.definition.ID == 307 && neighBuilding.definition.ID == 177)
			return true;

		if (actualBuilding.definition.ID == 178 && neighBuilding.definition.ID == 307 ||
			actualBuilding.definition.ID == 307 && neighBuilding.definition.ID == 178)
			return true;

		if (actualBuilding.definition.ID == 43 && neighBuilding.definition.ID == 456 ||
			actualBuilding.definition.ID == 456 && neighBuilding.definition.ID == 43)
			return true;

		if (actualBuilding.definition.ID == 43 && neighBuilding.definition.ID == 482 ||
			actualBuilding.definition.ID == 482 && neighBuilding.definition.ID == 43)
			return true;

		return false;
    }
    protected override bool MatchesOuterCondition(MapOuterTerrain terrain)
    {
		return false;
	}
	protected override bool MatchesCondition(MapTerrain terrain)
	{
		lastWasDueToAbandoned = false;
		// The cheat makes every neighbour match, or none when inverted, before any other check
		// runs.
		if (TConfig.I.CheatTraitsFulfilled)
		{
			if (inverted)
				return false;

			return true;
		}

		// A neighbour carrying considerAlsoTerrainTrait counts even without a building. This check
		// runs before the null check, so it guards against null itself.
		if (ObjectUtils.NotNull(considerAlsoTerrainTrait) && terrain != null && terrain.HasTrait(considerAlsoTerrainTrait))
			return true;

		if (terrain == null)
		{
			Debug.LogError("ERROR: Checking inside NULL terrain for " + this.name);
			return false;
		}

		if (!terrain.HasNonTaskBuilding())
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " NOT MATCHED: No building");
			return false;
		}
        // Ruined buildings are rejected unless their definition has the crop trait.
        if (terrain.ActualBuilding.IsRuined && !terrain.ActualBuilding.definition.HasTrait(Game.I.traitsHandler.CropTrait))
        {
            if (DEBUG_MATCHING)
                Debug.Log(this.name + " NOT MATCHED: Ruined");
            return false;
        }
        // Only this rejection sets lastWasDueToAbandoned, which lets ComputeValue retry the
        // neighbour through SolveCircularLogics.
        if (!GConfig.I.AbandonedBuildingsCountForTraits && terrain.ActualBuilding.IsAbandonedOrOffSeason)
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " NOT MATCHED: Abandoned");
			lastWasDueToAbandoned = true;
			return false;
		}
		if (!GConfig.I.UnreachableBuildingsCountForTraits && terrain.ActualBuilding.IsUnreachable)
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " NOT MATCHED: Unreachable");
			return false;
		}
		if (!terrain.ActualBuilding.CountsForTraits)
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " NOT MATCHED: no CountsForTraits");
			return false;
		}

        // considerAnyBuilding skips the filters, but only after the ruined, abandoned, unreachable
        // and CountsForTraits checks have passed.
        if (considerAnyBuilding && terrain.HasNonTaskBuilding())
        {
            if (DEBUG_MATCHING)
                Debug.Log(this.name + " MATCHED: Considers any building");
            return true;
        }


        if (!buildingFilters.MatchesFilter(terrain.ActualBuilding, true, true))
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " NOT MATCHED: Filters");
			return false;
		}

		// Raw bonuses also require the neighbour's output resources to match the filters.
		if (IsType_RawBonus() && !buildingFilters.MatchesResources(terrain.ActualBuilding.outputResources))
		{
			if (DEBUG_MATCHING)
				Debug.Log(this.name + " MATCHED: Resources not matching");
			return false;
		}

		if (DEBUG_MATCHING)
			Debug.Log(this.name + " MATCHED: All is fine");
		return true;
	}



}
