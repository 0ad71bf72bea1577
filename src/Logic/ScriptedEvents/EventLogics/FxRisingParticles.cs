using UnityEngine;

/// <summary>
/// Used by some mini animations (poof, magic, food giving).
/// </summary>
public class FXRisingParticles : FXBasicParticles
{
    public override void UpdateParameters(GameObject parametersGo)
    {
        base.UpdateParameters(parametersGo);
        
        var pars = parametersGo.GetComponent<FXRisingParticlesParams>();

        var main = ps.main;

        if (pars != null)
        {
            main.startSpeed = pars.rising ? 0.1f : 0f;
        }
    }
}
