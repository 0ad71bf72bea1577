/*
 * Holds morph data. A morph supplies visual overrides for creature, job, colour, sex and hair,
 * plus the special states it is immune to and the creature it counts as.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class MorphDefinition : GameElementDefinition
{
    [Header("Visuals")]
    public CreatureDefinition visualCreature;

    public JobDefinition visualJob;
    public bool forceColor;
    public int forcedColorIndex;
    public bool forceSex;
    public bool maleSex;
    public bool hideHair;
    public bool forceHair;
    public int forcedHairIndex;

    [Header("Modifiers")]
    public List<CreatureSpecialStateDefinition> immunities;
    public CreatureDefinition countsAsCreature;

    public override GameDefinitionType DefType => GameDefinitionType.MorphDefinition;
}
