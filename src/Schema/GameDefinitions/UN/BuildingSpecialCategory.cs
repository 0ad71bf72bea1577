/// <summary>
/// Special category of a building, with None first as the default value.
/// </summary>
public enum BuildingSpecialCategory
{
    None,
    Plant
}
