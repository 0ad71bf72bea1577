/*
 * Runs an output resource amount through each stored building trait in order, then rounds to an
 * int.
 */
using UnityEngine;

public class BuildingTraitModifier : TraitsModifier<BuildingTrait>
{
	public int GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain terrain)
	{
		foreach (BuildingTrait trait in traits)
		{
			bool _;
			value = trait.GetOutputResourcesValue(resType, value, buildingDefinition, terrain, out _, trait.Value, null);
			// A required trait reporting false stops the loop and gives zero output.
			if (trait.RequiredForAnyOutputAtAll_CheckBuildable && _ == false) return 0;
		}
		return Mathf.RoundToInt(value);
	}
}
