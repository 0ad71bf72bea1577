/*
 * Runs the mini animations found under this object on the building and its creatures, one after
 * another. ActionLogic is wired into any ExecActionMiniAnimation so that it fires at that step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniAnims_SpecialCreatureAction : Building_SpecialCreatureAction
{
    public override IEnumerator PerformCO(List<Creature> creatures)
    {
        // Unity reports a destroyed component as equal to null, so the coroutine stops before it
        // touches gameObject.
        if (this == null)
        {
            Debug.LogError("ERROR - deleted use of MiniAnims_SpecialCreatureAction");
            yield break;
        }
        ExecActionMiniAnimation execAction = gameObject.GetComponentInChildren<ExecActionMiniAnimation>();
        if (execAction != null)
        {
            execAction.action = ActionLogic;
        }
        AbstractMiniAnimation[] array = gameObject.GetComponentsInChildren<AbstractMiniAnimation>();
        StartSequenceGeneralAnimation ssga = gameObject.GetComponent<StartSequenceGeneralAnimation>();
        SSGAData data = new SSGAData
        {
            sharedTargetGO = Building.gameObject,
            selectedBuildings = new List<Building> { Building },
            selectedCreatures = creatures
        };
        // Every mini animation gets the same data and the StartSequenceGeneralAnimation on this
        // object. Each one starts only after the previous one has finished.
        foreach (AbstractMiniAnimation miniAnimation in array)
        {
            miniAnimation.ssga = ssga;
            yield return miniAnimation.TriggerCO(data);
        }
    }
}
