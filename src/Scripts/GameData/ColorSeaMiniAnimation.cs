/*
 * Finds the scene's SeaCreator and either restores its sea color or sets new base and wave colors.
 * Without a SeaCreator it logs an error and does nothing.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ColorSeaMiniAnimation : AbstractMiniAnimation
{
    public bool resetSea;

    public Color baseColor;
    public Color waveColor;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        var seaCreator = FindObjectOfType<SeaCreator>();

        if (!seaCreator)
        {
            UnityEngine.Debug.LogError("No sea creator found.");
            yield break;
        }

        if (resetSea)
        {
            seaCreator.RestoreSeaColor();
        }
        else
        {
            seaCreator.SetSeaColor(baseColor, waveColor, false);
        }
        yield break;
    }
}
