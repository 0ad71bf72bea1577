/*
 * Stages a scene for a building target: a random pip walks in front of it and, once it stops
 * moving, is paused while playing firstAnim then secondAnim, with 1 s, 1 s and 0.5 s pauses,
 * before resuming.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatePipForBuildingAnimation : BuildingEventAnimation
{
    public AnimChoice firstAnim;
    public AnimChoice secondAnim;
    public override IEnumerator AnimateSingle(Building target)
    {
        Pipo p = Game.I.pipsHandler.GetRandomPip();
        p.Do_TravelInFrontOfBuilding(target);
        yield return CreaturesHandler.AnyCreatureIsStillMovingCO(p);
        p.PauseAllLogic();
        yield return new WaitForSeconds(1);
        p.SetAnimation(firstAnim, false);
        yield return new WaitForSeconds(1);
        p.SetAnimation(secondAnim,false);
        yield return new WaitForSeconds(0.5f);
        p.UnpauseAllLogic();
    }
}
