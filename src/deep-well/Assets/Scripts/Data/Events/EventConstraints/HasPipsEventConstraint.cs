/*
 * Counts the pips the filters return, then tests that count against the bounds and against the
 * share of living pips; the static helpers build the label, tooltip and icon from the bounds and
 * filters they are given.
 */
using Cat.Localization;
using UnityEngine;

/// <summary>
/// Valid if the number of pips matching the filters is within [minNumber, maxNumber] (maxNumber below 0: no upper bound)
/// and, if minNumberPercentOnTotal is set, is at least that share of the living pips
/// </summary>
public class HasPipsEventConstraint : EventConstraint
{
    public PipSelectionFilters pipFilters = new PipSelectionFilters();
    public int minNumber = 1;
    public int maxNumber = -1;
    [Range(0, 1)] public float minNumberPercentOnTotal;
    public bool canTargetEverybody;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        int n = pipFilters.GetAllFiltered(canTargetEverybody).Count;
        // A maxNumber of -1 leaves the range open above, and the error text then shows -1 as its
        // upper end.
        if (n < minNumber || (maxNumber >= 0 && n > maxNumber))
        {
            errorStr = $"{n} pips matching, out of [{minNumber}, {maxNumber}]";
            return false;
        }
        // With minNumberPercentOnTotal 0.25 and 10 living pips, 2 matching pips fail (2 < 2.5) and
        // 3 pass; a value of 0 skips this check.
        if (minNumberPercentOnTotal > 0 && n < minNumberPercentOnTotal * Game.I.pipsHandler.NAlivePips)
        {
            errorStr = $"{n} pips matching, under {minNumberPercentOnTotal * 100}% of the village";
            return false;
        }
        return true;
    }

    public override string Text => PipConstraintText(minNumber, maxNumber, pipFilters);
    public override string TooltipText => PipConstraintTooltipText(minNumber, maxNumber, pipFilters);
    public override Sprite Sprite => PipConstraintSprite(pipFilters);

    /// <summary>
    /// The range key is used only when an upper bound exists and differs from the minimum: min 2,
    /// max 5 gives constraint_pips_range, while min 3, max 3 or max -1 gives constraint_pips.
    /// </summary>
    static string PipConstraintKey(int minNumber, int maxNumber) => maxNumber >= 0 && maxNumber != minNumber ? "constraint_pips_range" : "constraint_pips";

    /// Empty when the filters name no kind of pip
    public static string PipConstraintText(int minNumber, int maxNumber, PipSelectionFilters filters)
    {
        string name = filters.GetPrettyName();
        if (name.IsNullOrEmpty()) return string.Empty;
        return LocalizationEngine.GetText(PipConstraintKey(minNumber, maxNumber), minNumber.ToString(), maxNumber.ToString(), name);
    }

    public static string PipConstraintTooltipText(int minNumber, int maxNumber, PipSelectionFilters filters)
    {
        // No empty-name check here, unlike the label; the tooltip key is the label key with the
        // tp_ prefix.
        return LocalizationEngine.GetText("tp_" + PipConstraintKey(minNumber, maxNumber), minNumber.ToString(), maxNumber.ToString(), filters.GetPrettyName());
    }

    public static Sprite PipConstraintSprite(PipSelectionFilters filters)
    {
        // Falls back to the general adult pip icon when the filters carry none.
        return filters.Icon != null ? filters.Icon : SpritesHandler.Instance.GetGeneralIcon("pip_adult");
    }
}
