/*
 * Test helper that loads bDef's sprites with variation seed 0 on enable.
 */
using UnityEngine;

public class TestCompositeBuilding : MonoBehaviour {

	public BuildingDefinition bDef;

	void OnEnable() {
		var b = GetComponent<BuildingSpriteFeedback>();
		b.LoadDefinitionSprites(bDef, 0);
	}
}
