/*
 * Wraps a building definition's integer ID as a reference.
 */
using UnityEngine;

public class BuildingDefinitionRef {
    public int defId;
    public BuildingDefinitionRef(int defId) {
        this.defId = defId;
    }
}
