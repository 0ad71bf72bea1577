/*
 * Throws the first target resource in a parabola, from its starting position to the first
 * creature's first transported-resource sprite. The resource is then hidden unless HideAtEnd is
 * cleared.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

public class PickupResourceMiniAnimation : AbstractMiniAnimation
{
    public bool HideAtEnd = true;
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        var res = data.targetResources[0];
        var creature = creatures[0];
        var startPos = res.transform.position;
        yield return FXThrowSprite.AnimateParabolicCO(res, 0.5f, 0.5f, 0, () => startPos, () => creature.transportedResourcesSRS[0].transform.position);
        res.SetActive(!HideAtEnd);
    }
}
