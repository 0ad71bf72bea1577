/*
 * Decides whether an unlock condition is met: CheckTrigger requires every statistic target to
 * reach its threshold. Percentages are read by a cached statistics key, and raw values by scope,
 * type and parameter. With no targets it reports false.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Cat.Localization;
using UnityEngine;

[System.Serializable]
public class UnlockTrigger
{
    public bool unlockAtEnd;
    public List<StatisticTarget> statisticTargets = new List<StatisticTarget>();

    /// <summary>
    /// Filled lazily with one key per target index, on the first CheckTrigger that reaches that
    /// index, and reused afterwards.
    /// </summary>
    private List<string> cachedKeys = new List<string>();
    
    public bool HasTrigger()
    {
        return statisticTargets.Count > 0;
    }

    public bool CheckTrigger()
    {
        if (statisticTargets.Count == 0)
        {
            return false;
        }
        
        bool allDone = true;

        for (int i = 0; i < statisticTargets.Count; i++)
        {
            StatisticTarget t = statisticTargets[i];
            if (cachedKeys.Count <= i)
            {
                cachedKeys.Add(StatisticsHandler.GetKey(t.scope, t.type, t.parameter));
            }

            string key = cachedKeys[i];
            
            float value = 0;
            if (t.isPercentage)
            {
                value = Game.I.statisticsHandler.GetPercent(key);
            }
            else
            {
                value = Game.I.statisticsHandler.GetValue(t.scope, t.type, t.parameter);
            }
            
            // Normal targets need value >= targetValue and inverted ones value <= targetValue; for
            // example, target 10 with value 10 passes both ways. The loop stops at the first unmet
            // target.
            bool noted = value >= t.targetValue;
            if (t.invertedCondition)
            {
                noted = value <= t.targetValue;
            }

            if (!noted)
            {
                allDone = false;
                break;
            }
        }

        return allDone;
    }
}
