/*
 * Shows each selected creature, or hides each one when hideInstead is set, and finishes in the
 * same frame.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class ShowMiniAnimation : AbstractMiniAnimation
{
    public bool hideInstead;

    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var c in creatures)
        {
            if (hideInstead) c.Hide();
            else c.Show();
        }
        yield break;
    }
}
