/// <summary>
/// What a special state can be put on (buildings and terrains carry a SpecialStateComponent).
/// </summary>
public interface ISSTarget
{
}
