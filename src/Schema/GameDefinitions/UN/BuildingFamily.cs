/// <summary>
/// Kinds a building can belong to, with None as the enum default.
/// </summary>
public enum BuildingFamily
{
    None,
    Dwelling,
    Production,
    Utility,
    Task
}
