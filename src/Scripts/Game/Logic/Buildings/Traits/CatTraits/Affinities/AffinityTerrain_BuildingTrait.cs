/*
 * Changes a building's output according to the terrain on the cells around it, in the grid pattern
 * named by conditionGridType. GetOutputResourcesValue checks each neighbour with MatchesCondition,
 * or with MatchesOuterCondition for outer cells. Both need a cell that can produce and that passes
 * terrainFilters. The match count becomes a yes/no result through conditionChoice,
 * nRequiredForBonus and inverted, and is narrowed to building families or types when asked. That
 * result is then applied through effectChoice, which here also supports extracting
 * (ParametricBonus) and Depleting.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AffinityTerrain_BuildingTrait : BuildingTrait
{
	public TerrainSelectionFilters terrainFilters;
	public AffinityConditionChoice conditionChoice;

    public bool ForceNotVisualizedOnTerrain;
    public bool ForceVisualizedOnTerrain;

    public int bonus = 1;
	public int nRequiredForBonus = 1;
	public bool onlyForProductionBuildings;
    public bool onlyForDwellings;
    public BuildingType2 onlyForBType2 = BuildingType2.UNDEFINED;
    public string customEffectName; 
	public bool percent;
	public AffinityEffectChoice effectChoice;



	public override bool isMasked => true;
	public override int NRequiredForMatching
	{
		get
		{
			// Multi and depleting effects report no required count, though GetOutputResourcesValue
			// still applies nRequiredForBonus.
			if (effectChoice == AffinityEffectChoice.MultiBonus || effectChoice == AffinityEffectChoice.Depleting)
				return 0;
			return nRequiredForBonus;
		}
	}

	public override bool UseSpecialPercentValue { get => percent; }
	public override float ValuePerUnit { get => 0.5f; }
	public override float CustomShownValue
    {
		get 
		{ 
			// bonus 2 with percent shows 1 + 2*0.5 = 2.0.
			if (percent)
				return 1 + (bonus * ValuePerUnit);

			return bonus;

		}
	}
	public override int Value { get => bonus; }
	public override bool Multiplies { get => effectChoice == AffinityEffectChoice.MultiBonus ; }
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

	public int MaxTilesForBonuses { get => Grid.SelectionGridType(conditionGridType).relativeDirections.Count(); }
	public override int MinOutputBonusForFeedback {
		get
		{
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return GConfig.I.minParametricBonus;

			return 0;
		}
	}

    public override int MaxOutputBonusForFeedback
    {
        get
        {
			// The MultiBonus maximum is tiles times bonus: a 6-direction pattern with bonus 2
			// gives 12.
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return GConfig.I.maxParametricBonus;
			else if (effectChoice == AffinityEffectChoice.MultiBonus)
				return MaxTilesForBonuses * bonus;

			return bonus;
        }
    }
	public override int MaxOutputBonusForBalance
	{
		get
		{
			// Extracting traits are excluded from balance before any other case is checked.
			if (IsType_Extracting())
				return 0;
			if (effectChoice == AffinityEffectChoice.Undefined)
				return 0;
			else if (effectChoice == AffinityEffectChoice.ParametricBonus)
				return GConfig.I.maxParametricBonus;
			else if (effectChoice == AffinityEffectChoice.MultiBonus)
				return MaxTilesForBonuses * bonus;

			return bonus;
		}
	}

	public override bool ShowCrossOnTarget { get => showCross; }

	public override bool VisualizedOnTerrain
	{
		get
		{
            // Precedence is forced hiding, then forced showing, then extracting traits shown.
            // Otherwise the base class decides.
            if (ForceNotVisualizedOnTerrain)
                return false;
            if (ForceVisualizedOnTerrain)
                return true;

            if (IsType_Extracting())
				return true;

			return base.VisualizedOnTerrain;
		}
	}

	public override bool VisualizeOnlyWithGridColor
	{
		get
		{
            if (IsType_Extracting())
                return true;
			return base.VisualizeOnlyWithGridColor;
		}
	}



	public override bool AffectsTerrainSelection { get => true; }
	public override bool ShowWrongTiles
	{
		get
		{
			return conditionChoice == AffinityConditionChoice.AllMustMatch;
		}
	}

	public override bool RequiredForAnyOutputAtAll_CheckBuildable
	{
		get
		{
			return effectChoice == AffinityEffectChoice.FullOrZero;
		}
	}

	public bool IsType_Full()
	{
		return conditionChoice == AffinityConditionChoice.Full && effectChoice == AffinityEffectChoice.SingleBonus;
	}

	public bool IsType_RequiresOne()
	{
		return conditionChoice==AffinityConditionChoice.AtLeastOne && effectChoice==AffinityEffectChoice.FullOrZero;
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
	public bool IsType_BonusHug()
	{
		return customEffectName == "bonushug";
	}
	public bool IsType_Extracting()
	{
		return effectChoice == AffinityEffectChoice.ParametricBonus;
	}
	public bool IsType_Depleting()
	{
		return effectChoice == AffinityEffectChoice.Depleting;
	}


	public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
	{
		List<Cell> checkedCells = Game.I.grid.GetNeighboursForTraits(buildTerrain.cell, this.conditionGridType);

		int matching = 0;
		bool everyNeighborIsMachingPre = true;

		for (int i = 0; i < checkedCells.Count; i++)
		{
			Cell cell = checkedCells[i];

			bool matches = false;
			// Outer cells are judged by MatchesOuterCondition, which applies the same production
			// and filter rules.
			if (cell.isOuter)
			{
				MapOuterTerrain outer = Game.I.mapController.GetOuterTerrain(cell);
				matches = MatchesOuterCondition(outer);
			}
			else
			{ 
				MapTerrain inner = Game.I.mapController.GetTerrain(cell);
				matches = MatchesCondition(inner);
			}

			if (matches)
				matching++;
			else
				everyNeighborIsMachingPre = false;

		}

		bool everyNeighborIsMactching = false;
		// Full needs every cell to match and AtLeastOne needs a nonzero count. Raw always holds
		// whatever the cells are, and other condition choices leave false.
		switch (conditionChoice)
		{
			case AffinityConditionChoice.Full:
				everyNeighborIsMactching = everyNeighborIsMachingPre;

				break;

			case AffinityConditionChoice.AtLeastOne:
				everyNeighborIsMactching = matching > 0;
				break;
			case AffinityConditionChoice.Raw:
				everyNeighborIsMactching = true;
				break;
		}

		// Here the threshold comes before inversion, so an inverted trait with nRequiredForBonus 3
		// holds whenever fewer than 3 cells match.
		if (nRequiredForBonus>1)
        {
			if (matching < nRequiredForBonus)
				everyNeighborIsMactching = false;
        }

		if (inverted)
			everyNeighborIsMactching = !everyNeighborIsMactching;

		// Family and type restrictions run after inversion, so a building outside them never
		// matches, inverted or not.
		if (onlyForProductionBuildings)
		{
			everyNeighborIsMactching = everyNeighborIsMactching && buildingDefinition.Family == BuildingFamily.Production;
		}
		if (onlyForDwellings)
		{
			everyNeighborIsMactching = everyNeighborIsMactching && buildingDefinition.Family == BuildingFamily.Dwelling;
		}
		if (onlyForBType2 != BuildingType2.UNDEFINED)
		{
			everyNeighborIsMactching = everyNeighborIsMactching && buildingDefinition.buildingType2 == onlyForBType2;
		}

		float newValue = 0;

		// An Undefined effect leaves the output at 0.
		switch (this.effectChoice)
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
					if (percent)
						newValue = value * (1 + ((float)bonus * ValuePerUnit));
					else
						newValue = value + bonus;
				}
				else
					newValue = value;

				break;
			// This malus is applied when the condition does not hold: value 3, bonus 1 and no
			// match give 2.
			case AffinityEffectChoice.SingleMalus:
				if (!everyNeighborIsMactching)
					newValue = value - bonus;
				else
					newValue = value;

				break;
			// value 1, bonus 1 and 4 matching cells give 5.
			case AffinityEffectChoice.MultiBonus:
				if (everyNeighborIsMactching)
					newValue = value + bonus * matching;
				else
					newValue = value;

				break;


			// Depleting keeps or zeroes the output in the same way as FullOrZero.
			case AffinityEffectChoice.Depleting:
				if (everyNeighborIsMactching)
					newValue = value;
				else
					newValue = 0;

				break;

			// Each bonus point adds half the base value: value 4 with bonus 2 gives 4 + 4*1 = 8.
			case AffinityEffectChoice.ParametricBonus:
				if (everyNeighborIsMactching)
					newValue = value + value * (bonus * 0.5f);
				else
					newValue = value;

				break;
		}
		
		matched = everyNeighborIsMactching;
		return newValue;

	}

	protected override bool MatchesOuterCondition(MapOuterTerrain terrain)
	{
		// The cheat matches every cell, here and in MatchesCondition; inverted is still applied
		// afterwards in GetOutputResourcesValue.
		if (TConfig.I.CheatTraitsFulfilled)
		{
			return true;
		}
		// Cells that cannot produce never match, whatever the filters say.
		if (!terrain.CanProduce())
			return false;

		return terrainFilters.MatchesFilters(terrain);
	}
	protected override bool MatchesCondition(MapTerrain terrain)
	{
		if (TConfig.I.CheatTraitsFulfilled)
		{
			return true;
		}
		if (!terrain.CanProduce())
			return false;

		return terrainFilters.MatchesFilters(terrain);
	}
    protected override string TargetName(int[] pars)
    {
		return terrainFilters.GetPrettyName(false);
    }
	public override string EffectName
	{
		get
		{
			// customEffectName overrides the built key. Full with SingleBonus gives "full", and
			// combinations not listed give an empty string.
			if (!string.IsNullOrEmpty(customEffectName))
				return customEffectName;

			string name = "";
			switch (effectChoice)
			{
				case AffinityEffectChoice.MultiBonus:
					name = "terrain_multipowered";
					if (inverted)
						name = "terrain_multiinhibited";
					break;
				case AffinityEffectChoice.SingleBonus:
					if (conditionChoice == AffinityConditionChoice.Full)
						name = "full";
					else if (conditionChoice == AffinityConditionChoice.AtLeastOne)
					{
						name = "terrain_powered";
						if (percent)
							name += "_mult";
					}
					break;
				case AffinityEffectChoice.SingleMalus:
					name = "terrain_inhibited";
					break;
				case AffinityEffectChoice.FullOrZero:
					if (conditionChoice == AffinityConditionChoice.Full)
						name = "terrain_onlyneeder";
					else if (conditionChoice == AffinityConditionChoice.AtLeastOne)
					{
						name = "terrain_needer";
						if (inverted)	//WARNING: INVERTED, order of IFs needed
							name = "terrain_hater";
						if (terrainFilters.onlyFreeCells)	//WARNING: onlyFreeCells, MUST BE AFTER INVERTED
							name = "terrain_needer_free";
					}
					break;
				case AffinityEffectChoice.ParametricBonus:
					name = "terrain_extractor";
					break;
				case AffinityEffectChoice.Depleting:
					name = "terrain_depleting";
					break;
			}
			return name;
		}
	}
}
