/*
 * Adds a parameterized trait chosen by a TagAssignment, either to the global trait list or to the
 * dynamic traits of one game definition. When Global is set, Perform adds the trait to
 * GlobalTraits, records it in the boons recap and refreshes research points. Otherwise it resolves
 * one target definition and adds the trait there; a BuildingDefinition passes the trait to its
 * whole upgrade chain. PreDefineTarget can fix that target ahead of time, and Perform checks it
 * first. TooltipParams reads the trait stored by Perform, so it shows default trait values until
 * the effect has run.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cat;

public class AddDefinitionTraitEventEffect : VoidEventEffect, ITagAssignmentEffect
{
	public override EffectType EffectType
	{
		get
		{
			return EffectType.TraitAdd;
		}
	}

	public override GameDefinitionType SelectionType
	{
		get
		{
			return GameDefinitionType.NONE;
		}
	}

	/// <summary>
	/// When the selector targets a building selection that is not a resource output, elements that
	/// already carry any dynamic trait are removed, so an element never gets a second dynamic trait
	/// from this path.
	/// </summary>
	public override List<VoidGameElement> FilterTargets(List<VoidGameElement> targets)
	{
		List<VoidGameElement> result = base.FilterTargets(targets);
		if (this.Selector.TargetFromBuildingSelection && !this.Selector.TargetIsResOutput)
		{
			result = ListUtilities.LWhere<VoidGameElement>(result, (VoidGameElement x) => !x.DynamicTraits.Any());
		}
		return result;
	}

	public override IEnumerator Perform(List<VoidGameElement> targets)
	{
		// A trait is selected and stored once per Perform, so the tooltip and the target both see
		// the same instance.
		ParameterizedTrait newTrait = this.TagAssignment.SelectAndGetParameterizedTrait();
		this.SpecificAssignedTrait = newTrait;
		if (this.Global)
		{
			Game.I.BoonsRecapMenu.AddTrait(newTrait, null);
			if (GameElementDefinition.VERBOSE_DYNTRAITS)
			{
                Cat.Debug.LogError("Added to GLOBAL TRAITS " + newTrait.GetPrettyName(false));
			}
			GameElementDefinition.GlobalTraits.Add(newTrait);
			Game.I.researchHandler.RefreshCurrentPoints();
			// Crop-size traits also apply at once to buildings that already exist: each planted
			// building that can be activated gets its Cap raised by 2, so a Cap of 4 becomes 6.
			if (newTrait.trait is CropSizeIncrease_BuildingTrait)
			{
				foreach (Building building in Game.I.buildingsHandler.currentBuildings)
				{
					if (building.definition.IsPlanted && building.CanBeActivated(false, false, false))
					{
						Building building2 = building;
						building2.saveData.Cap += 2;
					}
				}
			}
		}
		else
		{
			// The same component on the event definition's prefab acts as a fallback, so a target
			// fixed on the prefab is still used by a runtime copy that has none of its own.
			AddDefinitionTraitEventEffect refEffect = this._relatedEventLogic.eventDefinition.EventLogicPrefab.GetComponent<AddDefinitionTraitEventEffect>();
			GameElementDefinition game_def = null;
			if (this.PreDefinedTarget != null)
			{
				game_def = this.PreDefinedTarget;
			}
			else if (refEffect.PreDefinedTarget != null)
			{
				game_def = refEffect.PreDefinedTarget;
			}
			else
			{
				game_def = this.Selector.Select(this, false);
			}
			if (game_def is BuildingDefinition)
			{
				BuildingDefinition bDef = game_def as BuildingDefinition;
				// Each definition in the full upgrade chain gets the trait, so upgraded or
				// downgraded versions of the building keep it. A duration of 0 is passed here, as
				// on the other branch.
				foreach (BuildingDefinition bDef2 in Game.I.buildingsHandler.GetCompleteUpgradeChainFrom(bDef))
				{
					bDef2.AddDynamicTrait(newTrait, 0);
				}
			}
			else
			{
				game_def.AddDynamicTrait(newTrait, 0);
			}
		}
		yield break;
	}

	/// <summary>
	/// Fixes the target before Perform. Building-selection targets are skipped because they are
	/// resolved from the selection later. Select is called with true and the result is read from
	/// ActualTarget.
	/// </summary>
	public void PreDefineTarget()
	{
		if (this.Selector.TargetFromBuildingSelection)
		{
			return;
		}
		this.Selector.Select(this, true);
		this.PreDefinedTarget = this.Selector.ActualTarget;
	}

	public override string[] TooltipParams
	{
		get
		{
			if (this.TagAssignment.Trait == null)
			{
                Cat.Debug.LogError("UNASSIGNED TAG ASSIGNMENT FOR " + base.name);
				return new string[0];
			}
			// The first parameter is a localized "all buildings" text for global effects, and the
			// selector's display name otherwise.
			string arg0 = this.Global ? Cat.Localization.LocalizationEngine.GetText("all_buildings", new string[0]) : this.Selector.GetPrettyName(false);
			string arg2 = this.SpecificAssignedTrait != null ? this.SpecificAssignedTrait.GetPrettyName(false) : this.TagAssignment.GetPrettyName_Default();
			int[] args = (this.SpecificAssignedTrait != null) ? this.SpecificAssignedTrait.parameters : this.TagAssignment.Parameters_Default;
			// With UseSpecialPercentValue the first parameter becomes a multiplier, 1 + args[0] *
			// ValuePerUnit, with two decimals and invariant culture. For example, 3 and 0.1 give
			// "1.30". Without it, the raw integer is shown.
			string value = this.TagAssignment.Trait.UseSpecialPercentValue ? (1f + (float)args[0] * this.TagAssignment.Trait.ValuePerUnit).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) : args[0].ToString();
			return new string[]
			{
				arg0,
				arg2,
				value
			};
		}
	}

	public override bool ShowOnlyIfHitTargets
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Copies the filters from the sibling BuildingEventSelector into the selector, but only when
	/// the selector targets a building selection.
	/// </summary>
	public void FixSelector()
	{
		if (this.Selector.TargetFromBuildingSelection)
		{
			this.Selector.BuildingSelectionFilters = base.GetComponent<BuildingEventSelector>().buildingSelectionFilters;
		}
	}

	public void Assign(TagAssignment ta)
	{
		this.TagAssignment = ta;
	}

	public TagAssignment TagAssignment;

	public bool Global;

	public GameDefSelector Selector = new GameDefSelector();

	public GameElementDefinition PreDefinedTarget;
}
