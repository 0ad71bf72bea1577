/// <summary>
/// Global Traits Helper: the traits that hold for the whole village (GameElementDefinition.GlobalTraits),
/// by trait class or by the coded logic (ParametericLogicID) a ParametricLogic_BuildingTrait switches on
/// </summary>
public static class GTH
{
    public static int ValueFromGlobalTrait<T>() where T : TraitDefinition => GameElementDefinition.ValueFromGlobalTraits<T>();

    public static bool HasGlobalTrait(ParametericLogicID logicID)
    {
        var globalTraits = GameElementDefinition.GlobalTraits;
        for (int i = 0; i < globalTraits.Count; i++)
        {
            if (globalTraits[i].trait is ParametricLogic_BuildingTrait logic && logic.logicID == logicID) return true;
        }
        return false;
    }

    public static int ValueFromGlobalTrait(ParametericLogicID logicID)
    {
        int sum = 0;
        var globalTraits = GameElementDefinition.GlobalTraits;
        for (int i = 0; i < globalTraits.Count; i++)
        {
            if (globalTraits[i].trait is ParametricLogic_BuildingTrait logic && logic.logicID == logicID) sum += globalTraits[i].ValueDyn;
        }
        return sum;
    }
}
