/*
 * Shows a definition's primary and secondary building type icons, each with a tooltip key built
 * from the type name. It tints the optional subtype background with the colour listed for the
 * primary type.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingTypesUI : MonoBehaviour
{
	public Image buildingTypeImage;
	public Image buildingSubtypeImage;
	public Image buildingSubtypeBG;


	public void SetDefinition( BuildingDefinition def)
	{
    	buildingTypeImage.sprite = SpritesHandler.GetBuildingTypeSprite(def.buildingType1);
    	buildingTypeImage.GetOrAddComponent<OhTooltip>().key = "building_type1_" + def.buildingType1;

		buildingSubtypeImage.sprite = SpritesHandler.GetBuildingTypeSprite(def.buildingType2);
		if (buildingSubtypeBG != null)
		{
			buildingSubtypeBG.color = Game.I.buildingsHandler.TypeColors[def.buildingType1];
		}
		buildingSubtypeImage.GetOrAddComponent<OhTooltip>().key = "building_type2_" + def.buildingType2;

	}


}
