/*
 * Shows a building definition as a composite sprite. The child holding it is created on first use,
 * placed first among its siblings, and reused on later calls.
 */
using UnityEngine;

public class BuildingSilhouetteCursor : GameVisualElement
{

    BuildingCompositeSprite buildingCompositeSprite;
    public void SetBuilding(BuildingDefinition def)
    {
        if (buildingCompositeSprite == null)
        {
            buildingCompositeSprite = this.GetOrAddComponentInNewChild<BuildingCompositeSprite>("CompositeSprite");
            buildingCompositeSprite.transform.SetAsFirstSibling();
        }

        buildingCompositeSprite.LoadDefinition(def, true);
    }
}
