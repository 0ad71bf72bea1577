/// <summary>
/// Particle parameters extended with a single rising flag.
/// </summary>
public class FXRisingParticlesParams : FXBasicParticlesParams
{
    public bool rising;
}
