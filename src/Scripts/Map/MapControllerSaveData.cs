/// <summary> What MapController saves: the grid's size, the definitions of the four outer sides and the seed of the terrains' parametric bonuses. </summary>
[System.Serializable]
public class MapControllerSaveData : ISaveData
{
    public int gridSizeX;
    public int gridSizeY;
    public int[] outerDefs = new int[0];
    public int parameterizationSeed;
}
