using System;

[Serializable]
public class MapConfig
{
}
