/*
 * Describes a required range on one scale and converts it to threat levels. A maxValue of 0 means
 * the range is the single value minValue. Each threat property takes the larger or smaller end of
 * the range, scales it by the threat cap over Config.MAX_EVENT_WRITTEN_STRENGTH and rounds up. The
 * demo cap replaces the normal cap when demo mode is enabled.
 */
using UnityEngine;

[System.Serializable]
public class ScaleCondition
{
    public ScaleDefinition scale;
    public int minValue;
    public int maxValue;
    public bool anyThreat;

    public int ActualMinValue => this.minValue;
    public int ActualMaxValue => this.maxValue == 0 ? this.minValue : this.maxValue;
    /// <summary>
    /// This uses the raw maxValue, so a single-value condition with maxValue 0 never counts as
    /// spanning zero.
    /// </summary>
    public bool IsInBetweenZero => (this.minValue < 0 && this.maxValue > 0);

    public int MaxThreat
    {
        get
        {
            int value = Mathf.Max(this.ActualMinValue, this.ActualMaxValue);
            int maxThreat = Config.MAX_THREAT_FOR_STRENGTH;
            if (GConfig.I.demoEnabled)
            {
                maxThreat = GConfig.I.demoMaxThreat;
            }
            // For example, a value equal to half of MAX_EVENT_WRITTEN_STRENGTH gives half the cap,
            // rounded up.
            return Mathf.CeilToInt(value * maxThreat * 1.0f / Config.MAX_EVENT_WRITTEN_STRENGTH);
        }
    }

    public int MinThreat
    {
        get
        {
            int value = Mathf.Min(this.ActualMinValue, this.ActualMaxValue);
            int maxThreat = Config.MAX_THREAT_FOR_STRENGTH;
            if (GConfig.I.demoEnabled)
            {
                maxThreat = GConfig.I.demoMaxThreat;
            }
            return Mathf.CeilToInt(value * maxThreat * 1.0f / Config.MAX_EVENT_WRITTEN_STRENGTH);
        }
    }
}
