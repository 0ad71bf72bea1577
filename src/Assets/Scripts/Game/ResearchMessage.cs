using UnityEngine;

public class ResearchMessage : MessagePanel
{
	public TextMesh nameText;

	public BuildingCompositeSprite buildingCompositeSprite;

	public void ShowDiscoveredBuilding(BuildingDefinition bDef)
	{
		buildingCompositeSprite = MonoExtensions.GetOrAddComponentInNewChild<BuildingCompositeSprite>(this, "CompositeSprite");
		buildingCompositeSprite.LoadDefinition(bDef, true, false, 0);
		nameText.text = bDef.name;
		Game.I.SetPaused(true);
		OpenMenu(false);
	}

	public void Skip()
	{
		MoveOutOfSightBottom();
		Game.I.SetPaused(false);
	}
}
