/// <summary> A clump of one terrain that a new map may get: its size range, the side it grows from and its index offsets from the borders. </summary>
[System.Serializable]
public class MapClumpConfig
{
    public TerrainDefinition def;
    public int min = 1;
    public int max = 1;
    public Direction dir = Direction.N;
    public int offsetLowI;
    public int offsetHighI;
    public int offsetLowJ;
    public int offsetHighJ;
}
