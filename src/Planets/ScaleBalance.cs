/*
 * Holds one scale's state on a planet. The save data keeps separate flow, snowball, seasonal and
 * temporary contributions, and the balance combines them into a permanent value, a clamped actual
 * value and a threat colour taken from the scale definition.
 */
using System;
using System.Linq;
using Cat;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

[Serializable]
public class ScaleBalanceSaveData
{
    public bool Enabled;
    public bool Visible;
    public bool Destroyed;
    public int flowValue = 0;
    public int snowballValue = 0;
    public int temporaryValue = 0;
    public int seasonalValue = 0;
    public int nFailedEventsInARow;
}

[Serializable]
public class ScaleBalance 
{
    public ScaleDefinition scale;
    public float totalLoweringDefense, totalRisingDefense;

    public ScaleBalanceSaveData saveData = new ScaleBalanceSaveData();

    /// <summary>
    /// The temporary value is left out here; it only joins in ActualScaleValue and in ThreatColor.
    /// </summary>
    public int PermanentValue => saveData.flowValue + saveData.snowballValue + saveData.seasonalValue;
    
    /// <summary>
    /// The sum is clamped between the scale's Min and the global maximum, so a sum of -3 reads as
    /// Min, which is 0 for the shown ScaleDefinition.
    /// </summary>
    public int ActualScaleValue => Mathf.Clamp(PermanentValue + saveData.temporaryValue, scale.Min, Config.MAX_SCALE_VALUE);
    public float NormalizedScaleValue => Mathf.Abs(ActualScaleValue * 1.0f / Config.MAX_SCALE_VALUE);

    public ScaleBalance(ScaleDefinition scale, int flowValue)
    {
	this.scale = scale;
	saveData.flowValue = flowValue;
	saveData.temporaryValue = 0;
	saveData.snowballValue = 0;
	saveData.seasonalValue = 0;
    }
    
    public ScaleDefinition Scale => scale;

    /// <summary>
    /// The permanent value's sign sets the direction. For example, permanent 0 with temporary -2
    /// gives the minus colour, while permanent 1 with temporary -5 still gives the plus colour.
    /// </summary>
    public Color ThreatColor => scale.ColorForThreats(PermanentValue, saveData.temporaryValue);
    public Color ThreatColorAt(int v)
    {
	return scale.ColorForThreats(v, 0);
    }
}
