using System;

[Serializable]
public class MapClumpConfig
{
}
