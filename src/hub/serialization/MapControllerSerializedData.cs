/*
 * Serializable holder for the map's terrain data, kept as an array of serialized terrain records.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class MapControllerSerializedData
{
    public MapTerrainData_Serialized[] MapTerrainsData;
}
