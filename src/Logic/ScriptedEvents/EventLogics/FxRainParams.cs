/// <summary>
/// Parameters for FXRain: particle settings plus thunder and lightning toggles.
/// </summary>
public class FXRainParams : FXBasicParticlesParams
{
    public bool withThunders;
    public bool withLightnings;
}
