// A tag of terrains, with a number when it counts something
public class TaggingTerrainTrait : TerrainTrait
{
    public int CustomNumber;

    public override int Value => CustomNumber;
    public override string EffectName => "tag_" + name.ToLower();
}
