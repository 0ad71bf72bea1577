using System;

[Serializable]
public class MapControllerSaveData
{
}
