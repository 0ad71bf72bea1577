// A terrain addition worked down by buildings (ore, clay...): it goes away when depleted
public class ValuedTerrainTrait : TerrainTrait
{
    public override string EffectName => "valued";

    public void OnDepletion(MapTerrain terrain)
    {
        terrain.RemoveAdditionalDef(this);
    }
}
