/// <summary>
/// Valid while the village size is within [minSize, maxSize] (maxSize below 0: no upper bound)
/// </summary>
public class VillageSizeEventConstraint : EventConstraint
{
    public int minSize;
    public int maxSize = -1;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        int size = Game.I.pipsHandler.VillageSize;
        if (size >= minSize && (maxSize < 0 || size <= maxSize)) return true;
        errorStr = $"Village size {size} out of [{minSize}, {maxSize}]";
        return false;
    }
}
