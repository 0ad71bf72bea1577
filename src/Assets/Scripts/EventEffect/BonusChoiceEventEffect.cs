/*
 * Extends the base choice gathering by attaching one randomly picked bonus to each path. The bonus
 * library is built from definitions looked up by name: four resources, two building bonuses, four
 * building and trait pairs, two building unlocks and two scales, which makes 14 entries.
 */
using System.Collections.Generic;
using Cat;

public class BonusChoiceEventEffect : PoseChoiceEventEffect
{
	public override List<List<EventChoice>> GatherPaths()
	{
		var res = base.GatherPaths();
		var bonusDataLib = new List<BonusData>();

		// add resource
		string[] resNames = { "Wood", "Fruit", "Meat", "Water"};
		foreach (string name in resNames)
		{
			ResourceType resType = DefinitionsHelper.GetDefinitionByName<ResourceType>(name);
			bonusDataLib.Add(new AddResource_BonusData(resType));
		}
		
		// building bonus
		string[] buildingNames = { "Woodcutter", "BerriesBush"};
		foreach (string name in buildingNames)
		{
			BuildingDefinition buildingDef = DefinitionsHelper.GetDefinitionByName<BuildingDefinition>(name);
			bonusDataLib.Add(new BuildingBonus_BonusData(buildingDef));
		}

		// building trait bonus
		string[] buildingNames2 = { "School", "Pensatory"};
		string[] traitNames = { "MalusScale_1_Scale_serenity_slf", "Immunity_Burning_S"};
		// Each building is paired with each trait, so two buildings and two traits add four
		// entries.
		foreach (string bn in buildingNames2)
		{
			BuildingDefinition buildingDef = DefinitionsHelper.GetDefinitionByName<BuildingDefinition>(bn);
			foreach (string tn in traitNames)
			{
				TraitDefinition traitDef = DefinitionsHelper.GetDefinitionByName<TraitDefinition>(tn);
				// The trait is cast to BuildingTrait with "as", so a trait of another kind is
				// stored as null.
				bonusDataLib.Add(new BuildingDefTrait_BonusData(buildingDef, traitDef as BuildingTrait));
			}
		}
		
		// building unlock
		string[] buildingNames3 = { "School", "University"};
		foreach (string name in buildingNames3)
		{
			BuildingDefinition buildingDef = DefinitionsHelper.GetDefinitionByName<BuildingDefinition>(name);
			bonusDataLib.Add(new BuildingUnlock_BonusData(buildingDef));
		}
		
		// personal scale & collective scale
		string[] scaleNames = { "Serenity", "Health"};
		foreach (string name in scaleNames)
		{
			ScaleDefinition scaleDef = DefinitionsHelper.GetDefinitionByName<ScaleDefinition>(name);
			bonusDataLib.Add(new Scale_BonusData(scaleDef));
		}

		// Each path's first choice object gets the bonus components. path[0] exists because the
		// base only keeps non-empty paths.
		for (int i = 0; i < res.Count; i++)
		{
			var path = res[i];
			// randomly select a bonus from lib
			BonusData selectedBonus = RandomUtilities.ChooseOne(bonusDataLib, true);
			selectedBonus.AssignTo(path[0].gameObject);
		}
		return res;
	}
}
