using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FreeAreaMiniAnimation : AbstractMiniAnimation
{
    public bool waitForArrival = true;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        // Firstly, we stop all logic, so all Pips stop talking and
        // no new stuff is thought while getting away from the area.
        if (FlowConfig.I.PauseEveryoneWhenEventStarts)
        {
            List<Creature> cs = Game.I.creaturesHandler.GetAllAliveCreatures();
            for (int i = 0; i < cs.Count; i++)
            {
                cs[i].StopSpeaking();
                cs[i].PauseAllLogic();
            }
        }

        // We assume that if we're here, there is no choice to be made,
        // so the number of targets must be one.
        GameWorldElement t = targets[0];

        // Then, we find a point free of obstruction, that we
        // can direct the Pipos to.
        Waypoint area = Game.I.walkableGrid.GetClosestWaypoint(t.transform.position, false, false);

        // Then, we find all Pip-like entities that are close to the target.
        List<Pipo> allThatAreInTheTile = Game.I.pipsHandler.GetAllPips();
        List<Pipo> thoseInTheTile = new List<Pipo>();

        for (int i = 0; i < allThatAreInTheTile.Count; i++)
        {
            Pipo p = allThatAreInTheTile[i];

            if (p.CanWalk &&
                !creatures.Contains(p) && 
                (p.transform.position - t.transform.position).sqrMagnitude <= 1)
            {
                thoseInTheTile.Add(p);
            }
        }

        foreach (Pipo p in thoseInTheTile)
        {
            p.ClearPauseLogic();
        }

        foreach (Pipo p in thoseInTheTile)
        {
            // Next, we find some new waypoint that we can travel to.
            Waypoint newTarget = null;

            // We try to find one that is not where the object is.
            do
            {
                newTarget = Game.I.walkableGrid.GetRandomWalkableWaypoint(false, false);
            }
            while (newTarget == area);

            // Finally, we make the pip travel there.
            p.Do_TravelAroundPoint(newTarget.pos,0, WaypointSlotPosition.Circle,1,false);
        }

        if (waitForArrival)
        {
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(new List<Creature>(thoseInTheTile));
        }

    }

}
