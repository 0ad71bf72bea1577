/// <summary>
/// The two kinds of bonus: adding a resource, or a building bonus.
/// </summary>
public enum BonusType
{
    AddResource,
    BuildingBonus
}
