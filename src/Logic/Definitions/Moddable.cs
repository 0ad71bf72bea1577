#region

using System;

#endregion

[Serializable]
public struct Moddable<T> where T : TraitDefinition {
    #region Fields

    public int              Base;
    public GameElementDefinition ged;

    #endregion

    #region Public Methods

    public int Get() {
        return Base + ged.ValueFromTraits<T>();
    }

    #endregion

    #region Public Operators

    public override string ToString() {
        return Get().ToString();
    }

    public void Set(GameElementDefinition ged, int baseValue) {
        this.ged = ged;
        Base     = baseValue;
    }

    #endregion

    /// <summary>
    /// You can cast a moddable into an int
    /// Example: config.MaxFertilitySlots (MaxFertilitySlots is a Moddable) will return the definition's base value plus bonusses from buildings...
    /// ...without needing to use Get() at all. 
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    public static implicit operator int(Moddable<T> d) {
        return d.Get();
    }
}
