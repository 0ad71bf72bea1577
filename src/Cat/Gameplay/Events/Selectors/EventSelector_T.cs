/*
 * Typed selector base where subclasses list their candidate targets; the availability check
 * compares that count against MinTargetsConstraint and reports a message built from errorStr when
 * there are too few.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class EventSelector<T> : EventSelector
{
    public abstract List<T> Select(bool checkOnly);
    public abstract List<T> GetPossibleTargets();

    public string errorStr { get; set; }

    /// <summary>
    /// Success leaves error empty; on failure the message names the required and found counts, with
    /// errorStr appended when it is not empty.
    /// </summary>
    public override bool CheckSelectionAvailable(out string error)
    {
        var targets = GetPossibleTargets();
        int totalTargets = targets.Count;

        bool serializedCondition = totalTargets >= MinTargetsConstraint;
        if (!serializedCondition)
        {
            error = string.Format("Min Targets {0} but only {1} found", MinTargetsConstraint, totalTargets);
            if (errorStr != string.Empty)
            {
                error += (" " + errorStr);
                return serializedCondition;
            }
        }
        else
        {
            error = string.Empty;
        }

        return serializedCondition;
    }

}
