using UnityEngine;
using UnityEngine.Serialization;

public class BuildingViewer_BuildingColumn : MonoBehaviour
{

    public Transform BuildingsPivot;
    /// This is the building definition the column was set with
    [FormerlySerializedAs("_definition")]
    public BuildingDefinition ContainedBaseDef;
}
