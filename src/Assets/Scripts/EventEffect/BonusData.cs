/*
 * Describes bonuses that turn themselves into event effects on a choice's GameObject. Each
 * AssignTo adds a new configured effect component to the object it is given, so calling it twice
 * adds two components.
 */
using System.Collections.Generic;
using UnityEngine;
using Cat;

public abstract class BonusData
{
	public BonusType Type { get; }
	public abstract void AssignTo(GameObject go);
}

public class AddResource_BonusData : BonusData
{
	/// <summary>
	/// This declares a new Type member rather than overriding the base property, so code that reads
	/// Type through a BonusData reference gets the base value.
	/// </summary>
	public BonusType Type => BonusType.AddResource;
	
	public ResourceType ResourceType;

	public AddResource_BonusData(ResourceType resType)
	{
		this.ResourceType = resType;
	}

	public override void AssignTo(GameObject go)
	{
		// The added effect gives a value of 10, limited by the filter to this one resource type.
		GiveResourcesAtPipoEventEffect comp = go.AddComponent<GiveResourcesAtPipoEventEffect>();
		comp.value = 10;
		comp.resourceFilters = new ResourceSelectionFilters
		{
			onlyOfTypes = new ResourceType[]
			{
				ResourceType
			}
		};
	}
}

public class BuildingBonus_BonusData : BonusData
{
	public BonusType Type => BonusType.BuildingBonus;

	public BuildingDefinition BDef;

	public BuildingBonus_BonusData(BuildingDefinition BDef)
	{
		this.BDef = BDef;
	}
	public override void AssignTo(GameObject go)
	{
		var eff = go.AddComponent<AddBuildingDefTraitEventEffect>();
		// The selector targets only this one building definition.
		eff.Selector.TargetDefinitions = new BuildingDefinition[]{ BDef };
	}
}

public class BuildingDefTrait_BonusData : BonusData
{
	public BuildingDefinition BDef;
	public BuildingTrait Trait;
	public BuildingDefTrait_BonusData(BuildingDefinition BDef, BuildingTrait Trait)
	{
		this.BDef = BDef;
		this.Trait = Trait;
	}
	public override void AssignTo(GameObject go)
	{
		
	}
}

public class BuildingUnlock_BonusData : BonusData
{
	public BuildingDefinition BDef;

	public BuildingUnlock_BonusData(BuildingDefinition BDef)
	{
		this.BDef = BDef;
	}
	public override void AssignTo(GameObject go)
	{
		
	}
}

public class Scale_BonusData : BonusData
{
	public ScaleDefinition Def;
	public Scale_BonusData(ScaleDefinition Def)
	{
		this.Def = Def;
	}
	public override void AssignTo(GameObject go)
	{
		// Adds one scale change for the stored scale, marked as good and with a value of -1.
		var comp = go.AddComponent<RaiseScaleGameElementEventEffect>();
		comp.scaleChanges = new List<ScaleChange>
		{
			new ScaleChange
			{
				isGood = true,
				scale = this.Def,
				value = -1,
			}
		};
	}
}
