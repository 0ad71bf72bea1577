/*
 * A serializable pairing of building definitions with a tag string.
 */
using UnityEngine;


[System.Serializable]
public class BuildingDefinitionSwitch {
    public BuildingDefinition[] definitions;
    public string BuildingTag;
}
