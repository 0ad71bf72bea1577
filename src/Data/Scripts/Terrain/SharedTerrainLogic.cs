/*
 * Keeps a seed and computes a terrain's parametric bonus for one building and resource. Each
 * static trait updates a running value by reference, and the result is returned as an additive
 * bonus, or as one plus that value when the global config makes bonuses multipliers.
 */
#region


#endregion

public static class SharedTerrainLogic {
    #region Static Method
    static int seed;

    #endregion
    #region Public Static Methods

    public static void InitParametricBonusSeed(int _seed) {
        seed = _seed;
    }

    public static float GetParametricBonus(this ITerrainSelectable terrain, BuildingDefinition bDef, ResourceType resType) {
        var bonus = 0f;

        if (GConfig.I.bonusesAreMultipliers) {
            bonus = 1f;
        }

        // Buildings that ignore parametric bonuses get the neutral result: 0 when additive, 1 when
        // a multiplier.
        if (bDef.ignoreParametericBonuses) {
            return bonus;
        }

        var cBonus = 0f;

        for (var i = 0; i < terrain.StaticParTraits.Length; i++) {
            terrain.StaticParTraits[i].FilterResourceMaxParametricBonus(bDef, resType, ref cBonus);
        }

        if (GConfig.I.bonusesAreMultipliers) {
            // Example: if the traits leave 0.25, multiplier mode returns 1.25.
            cBonus = 1 + cBonus;
        }

        return cBonus;
    }

    #endregion
}
