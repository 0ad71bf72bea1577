/*
 * Only wires the owning event logic into the terrain hit handler; parameters are not read.
 */
using UnityEngine;

public class FXTornado : ParameterizedFX
{
    public OnHitTerrainExecution onHitTerrainExecution;
    public override void UpdateParameters(GameObject parametersGo)
    {
        onHitTerrainExecution.eventLogic = eventLogic;
    }
}
