using System.Collections.Generic;

/// <summary> How a new map is laid out: the clumps of terrain it may get. </summary>
[System.Serializable]
public class MapConfig
{
    public List<MapClumpConfig> clumps = new List<MapClumpConfig>();
}
