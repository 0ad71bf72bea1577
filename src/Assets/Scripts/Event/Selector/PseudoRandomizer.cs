/*
 * Rolls successes at a chance that drifts to pull the observed rate back toward rollChance. After
 * more than 10 rolls, the chance used is rollChance minus one fifth of the gap between the
 * observed rate and rollChance. For example, rollChance 0.5 with 8 successes in 12 rolls gives 0.5
 * − (0.667 − 0.5) / 5 ≈ 0.467. Clear resets both counters, while SetTotalRolls overwrites only the
 * total.
 */
using UnityEngine;

public class PseudoRandomizer
{
    int totalRolls = 0;
    int successRolls = 0;
    float rollChance = 0.0f;

    public int TotalRolls => this.totalRolls;

    public void SetTotalRolls(int totalRolls)
    {
        this.totalRolls = totalRolls;
    }

    public PseudoRandomizer(float rollChance)
    {
        this.rollChance = rollChance;
    }

    public void Clear() {
        this.totalRolls = 0;
        this.successRolls = 0;
    }

    public bool Roll()
    {
        var tmpChance = rollChance;
        if (totalRolls > 10)
        {
            tmpChance = (successRolls * 1.0f) / totalRolls;
        }
        var delta = tmpChance - this.rollChance;
        var targetChance = rollChance - (delta / 5.0f);

        var checkIfSuccesssfull = CRandom.I.RollControlled(targetChance);
        totalRolls += 1;
        if (checkIfSuccesssfull)
        {
            successRolls += 1;
        }

        return checkIfSuccesssfull;
    }
}
