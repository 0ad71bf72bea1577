using UnityEngine;

public enum PlatformType
{
    Fake,
    /// <summary>
    /// Mac / Windows / Linux Editor
    /// </summary>
    Steam,
    Switch,
    GOG,
    Epic,
}
