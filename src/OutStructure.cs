using UnityEngine;

// A structure standing on an outer terrain of the map (e.g. a volcano), made from its definition's prefab.
public class OutStructure : MonoBehaviour
{
    public OutStructureDefinition Definition;

    public int ID => Definition.ID;

    public string PrettyName => Definition.GetPrettyName();
}
