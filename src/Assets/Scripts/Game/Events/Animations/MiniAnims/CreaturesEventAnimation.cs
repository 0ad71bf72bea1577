/*
 * Small per-target event animations for pips, creatures and the whole screen, each run as a
 * coroutine through the base class hooks. Some pause a target's logic, play timed animation
 * changes and then resume it; others only set an animation, wait, or shake the camera.
 * MoveCreaturesToAnimation and MoveToPipAnimation only declare fields and keep the base hooks,
 * which wait one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BrieflyShowCreaturePipoAnimation : PipoEventAnimation
{
    public CreatureDefinition creatureDefinition;
    public override IEnumerator AnimateSingle(Pipo target)
    {
        target.PauseAllLogic();
        target.LookLeft();

        // The spawned creature is placed 0.3 units left of the pip, which was turned left to face
        // it, and is destroyed 1.5 s later.
        var creature = Game.I.creaturesHandler.SpawnCreature(creatureDefinition, false);
        var creatureTargetPos = target.transform.position + Vector3.left * 0.3f;
        creature.SetPos(creatureTargetPos);
        yield return new WaitForSeconds(0.5f);
        creature.StartSpeaking(SpeakBalloonType.angry);
        target.SetAnimation(AnimChoice.Scared, false);
        yield return new WaitForSeconds(1f);
        creature.FinalDestroy();
        target.SetAnimation(AnimChoice.Idle, false);
        target.UnpauseAllLogic();
    }
}

public class MoveCreaturesToAnimation : CreatureEventAnimation
{
    public SpawnPosition targetPosition;
    public SpawnLevel targetLevel;
}
public class MoveToPipAnimation : PipoEventAnimation
{
    public SpawnPosition targetPosition;
    public SpawnLevel targetLevel;
}

public class SetAnimationCreatureAnimation : CreatureEventAnimation
{
    public AnimChoice animChoice;
    public override IEnumerator AnimateSingle(Creature target)
    {
        target.SetAnimation(animChoice, false);
        yield return null;
    }
}

public class SetAnimationPipoAnimation : PipoEventAnimation
{
    public AnimChoice animChoice;
    public override IEnumerator AnimateSingle(Pipo target)
    {
        target.SetAnimation(animChoice, false);
        yield return null;
    }
}

public class TremorsEventAnimation : VoidEventAnimation
{
    public float range = 0.2f;
    public float duration = 1;
    float shakeDelay = 0.05f;
    Vector3 startCameraPos;
    public override IEnumerator AnimateAll(List<VoidGameElement> targets)
    {
        // The start position is stored first so the shake offsets from it and the camera returns
        // to it afterwards; ShakeScreen called on its own would offset from whatever value this
        // field already holds.
        startCameraPos = Game.I.MainCamera.transform.position;
        yield return StartCoroutine(ShakeScreen(range));
        Game.I.MainCamera.transform.position = startCameraPos;
    }
    public IEnumerator ShakeScreen(float range)
    {
        float t = 0;
        while (t < duration)
        {
            // Each step jitters x and y independently within ±range and snaps the result through
            // ViewGrid.Align; with the defaults that gives 1 / 0.05 = 20 steps.
            Game.I.MainCamera.transform.position = ViewGrid.Align(startCameraPos + new Vector3(CRandom.I.Float(-range, range), CRandom.I.Float(-range, range), 0));
            yield return new WaitForSeconds(shakeDelay);
            t += shakeDelay;
        }
    }
}
public class WaitThereCreatureAnimation : CreatureEventAnimation
{
    public float waitTime = 1;
    public override IEnumerator AnimateSingle(Creature target)
    {
        // Runs once per creature target, so a list of targets handled one after another waits
        // waitTime for each of them.
        yield return new WaitForSeconds(waitTime);
    }
}
