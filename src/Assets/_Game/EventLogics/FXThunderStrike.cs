/*
 * Switches the RandomPosition component on or off from the strike parameters; nothing else is
 * configured.
 */
using UnityEngine;

public class FXThunderStrike : ParameterizedFX
{
    FXThunderStrikeParams pars;
    public RandomPosition randomPosition;

    public override void UpdateParameters(GameObject parametersGo)
    {
        pars = parametersGo.GetComponent<FXThunderStrikeParams>();

        randomPosition.enabled = pars.randomPosition;
    }
}
