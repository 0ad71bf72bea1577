using UnityEngine;
using System;
using TMPro;
using UnityEngine.Events;





public enum WarningChoice //Copied for PipJob Type //WorkAction
{
    GENERIC,
    FOOD,
    DEATH,
    GROWTH,
    REPAIR,
    DISMANTLE_RUINS,
    BSS,
    CSS,
    CUSTOM,
    NONE=-1

}
