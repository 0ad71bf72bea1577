/*
 * Per-step cutscene settings live as components on the creature. A plain holder carries the look
 * that stays fixed across all steps.
 */
using UnityEngine;

public class CutsceneCreatureParams : MonoBehaviour {

    public AnimChoice startAnim;
    public JobDefinition jobDef;

    /// <summary>
    /// Seconds this step stays active before CutsceneCreature moves to the next one.
    /// </summary>
    public float duration = 1f;

}

public class CutsceneCreatureStaticParams
{
    public CreatureDefinition CreatureDef { get; set; }

    public bool IsMale { get; set; }

    public int ColorIndex { get; set; }

    public int HairIndex { get; set; }

    public int ChinIndex { get; set; }
}
