public class FXAvalancheParams : FXBasicParticlesParams
{
    // how many stones should be shown per second
    public int rate;
    
    // how many rows above we are from the target we
    // need to show the avalanche on?
    public int targetRowFromAbove;
}
