using UnityEngine;

/// <summary>
/// A simple compound of fx without extra params editing
/// (a few of the particle effects like heatwave or volcano).
/// </summary>
public class FXNoLogic : ParameterizedFX
{
    public override void UpdateParameters(GameObject parametersGo)
    {
        // no logic needed as no params
    }
}
