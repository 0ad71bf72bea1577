/// <summary>
/// Valid when the scale's threat (or, with SnowballOnly, the part of it that snowballed) reaches MinValue
/// </summary>
public class HasThreatEventConstraint : EventConstraint
{
    public ScaleDefinition ScaleDef;
    public int MinValue;
    public bool SnowballOnly;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        int value = SnowballOnly
            ? Game.I.scalesHandler.GetBalance(ScaleDef).saveData.snowballValue
            : Game.I.scalesHandler.ThreatWithoutBoss(ScaleDef);
        if (value >= MinValue) return true;
        errorStr = $"{ScaleDef.name} threat {value} under {MinValue}";
        return false;
    }
}
