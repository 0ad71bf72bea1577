/*
 * Plays a scripted invasion skirmish. It spawns the attackers described by invasionData at random
 * points on the outer border of one side, and pulls the defenders out of the creatures passed in.
 * Attackers and defenders are split into man-to-man groups, each gathered around its own random
 * walkable waypoint. The routine waits until everyone has stopped moving, plays a work animation
 * for two seconds, then rolls a 0.5 death chance for each participant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Age.Combat
{
    /// <summary>
    /// One entry of an attacking force: number pips are spawned from it, each given jobDef and
    /// vipDef.
    /// </summary>
    [Serializable]
    public class Unit
    {
        /// <summary>
        /// Its name is read when naming every spawned attacker, so it needs a value whenever number
        /// is above zero.
        /// </summary>
        public VipDefinition vipDef;
        public JobDefinition jobDef;
        public int number;
    }

    [Serializable]
    public class InvasionData
    {
        /// <summary>
        /// Side of the grid whose outer border each attacker spawns on.
        /// </summary>
        public SpawnPosition invasionDir;
        public List<Unit> attackers;
    }

    public class InvasionMiniAnimation : AbstractMiniAnimation
    {
        public InvasionData invasionData;

        protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
        {
            // gather defenders
            var defenders = creatures.LWhere(x => x.IsDefender).ConvertAll(x => (Pipo) x);

            // add attackers
            var attackerUnits = invasionData.attackers;
            var grid = Game.I.grid;
            var attackers = new List<Pipo>();
            foreach (var unit in attackerUnits)
            {
                for (int i = 0; i < unit.number; i++)
                {
                    var attacker = Game.I.pipsHandler.SpawnNewPip(false);
                    attacker.SetJob(unit.jobDef, false);
                    attacker.SetVIP(unit.vipDef);
                    attacker.name = string.Format("C_Attacker_{0}_{1}", unit.vipDef.name, i);
                    attackers.Add(attacker);

                    // Each attacker draws its own random point, so a unit's copies scatter along
                    // that border instead of stacking.
                    var outerPoint = grid.GetRandomGridPoint(invasionData.invasionDir, SpawnLevel.OUTER_BORDER);
                    attacker.SetPos(outerPoint, false);
                    attacker.SetAnimation(AnimChoice.Idle);
                }
            }

            var nAttackers = attackers.Count;
            var nDefenders = defenders.Count;

            Debug.Log($"N Defenders: {nDefenders}");
            Debug.Log($"N Attackers: {nAttackers}");

            // Man to man combat grouping
            var _nCombats = Mathf.Min(nAttackers, nDefenders);
            // Groups equal the smaller side, so a one-on-one pairing is always possible. If either
            // side is empty this is zero: no group forms, nobody walks, and the roll loops still
            // run.
            var combatPoints = new List<Waypoint>();
            for (int i = 0; i < _nCombats; i++)
            {
                var combatPoint = Game.I.walkableGrid.GetRandomWalkableWaypoint();
                combatPoints.Add(combatPoint);

                var attackersOfCombat = new List<Pipo>();
                // Round-robin split: group i takes every _nCombats-th attacker starting at i. With
                // 5 attackers and 2 defenders there are 2 groups; group 0 gets attackers 0, 2, 4
                // and group 1 gets 1, 3.
                for (int j = i; j < attackers.Count; j += _nCombats)
                {
                    attackersOfCombat.Add(attackers[j]);
                }

                for (var j = 0; j < attackersOfCombat.Count; j++)
                {
                    // Attackers fill LeftRows slots and defenders fill RightRows slots around the
                    // same point, so the two sides line up facing each other; j and the group
                    // count pick the slot.
                    attackersOfCombat[j].Do_TravelAroundPoint(combatPoint.pos, j, WaypointSlotPosition.LeftRows, attackersOfCombat.Count);
                }

                var defendersOfCombat = new List<Pipo>();
                for (int j = i; j < defenders.Count; j += _nCombats)
                {
                    defendersOfCombat.Add(defenders[j]);
                }

                for (var j = 0; j < defendersOfCombat.Count; j++)
                {
                    defendersOfCombat[j].Do_TravelAroundPoint(combatPoint.pos, j, WaypointSlotPosition.RightRows, defendersOfCombat.Count, false);
                }
                Debug.Log($"Combat group {i}");
            }

            // Attackers and defenders are waited on one after the other, so the fight animation
            // starts only once both sides have stopped.
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(attackers.ConvertAll(x => (Creature)x));
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(defenders.ConvertAll(x => (Creature)x));

            // do the fight anim
            foreach (var p in attackers)
            {
                p.SetAnimation(AnimChoice.Work);
            }

            foreach (var p in defenders)
            {
                p.SetAnimation(AnimChoice.Work);
            }

            yield return new WaitForSeconds(2);

            // Each attacker and each defender gets its own roll at this chance, so both sides can
            // lose any number of pips.
            float deathP = 0.5f;
            foreach (var p in attackers)
            {
                if (CRandom.I.RollControlled(deathP))
                {
                    p.Kill();
                }
            }

            foreach (var p in defenders)
            {
                if (CRandom.I.RollControlled(deathP))
                {
                    p.Kill();
                }
            }
        }
    }
}
