/// <summary>
/// What a special state can be put on (buildings and terrains carry a SpecialStateComponent).
/// </summary>
public interface ISSTarget
{
    void AddSpecialStateNotification(BuildingSpecialStateLogic ss);
    void RemoveSpecialStateNotification(BuildingSpecialStateLogic ss);
    void RefreshSSEffects();
    void RefreshFeedback();
    void Damage(int damagePerTurn, DamageType damageType);
}
