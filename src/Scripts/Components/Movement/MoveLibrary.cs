/*
 * Holds the movement course blueprints found among this object's children and picks one per
 * creature by weighted random draw. Initialise must run before any lookup or choice. Priority 1 is
 * tried before priority 0, and a forced blueprint overrides everything. Clear and ResetTurn just
 * pass through to each blueprint.
 */
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using Debug = Cat.Debug;

public class MoveLibrary : MonoBehaviour, IClearable
{
    private List<MovementCourseBlueprint> courseBlueprints = new List<MovementCourseBlueprint>();
    /// <summary>
    /// Refreshed from the pips handler at the start of every candidate search.
    /// </summary>
    public int CachedFreePipsCount;
    private List<MovementCourseBlueprint> availableCourseBlueprintsCache = new List<MovementCourseBlueprint>();
    /// <summary>
    /// Static, so all instances share it; it only grows and is never shrunk.
    /// </summary>
    private static float[] weightsCache = new float[100];

    public MovementCourseBlueprint GetCourseBlueprintByName(string name)
    {
        return courseBlueprints.FirstOrDefault(x => x.name == name);
    }

    public void Initialise()
    {
        // Replaces the whole list with every blueprint component under this object, inactive
        // children excluded by default.
        courseBlueprints = new List<MovementCourseBlueprint>(GetComponentsInChildren<MovementCourseBlueprint>());
    }

    private List<MovementCourseBlueprint> GetCourseBlueprintsForCreature(Creature c, int priority, List<MovementCourseBlueprint> cache)
    {
        // The caller's list is reused, so its contents are overwritten on each call.
        cache.Clear();

        ComputeCache();

        // The first forced blueprint is returned alone, ignoring priority and selectability.
        foreach (MovementCourseBlueprint course in courseBlueprints) {
            if (course.FORCED_CHOICE) {
                cache.Add(course);
                return cache;
            }
        }

        foreach (MovementCourseBlueprint course in courseBlueprints) {
            if (course.priority != priority) continue;
            if (course.IsSelectableFor(c)) {
                cache.Add(course);
            }
        }

        return cache;
    }

    private void ComputeCache()
    {
        CachedFreePipsCount = Game.I.pipsHandler.NWorkableFreePips;
    }

    public MovementCourseBlueprint ChooseCourseBlueprintForCreature(Creature creature)
    {
        // Falls back to priority 0 only when priority 1 has no candidates or only zero weights.
        for (int priority = 1; priority >= 0; priority--) {
            // Proceed if we have courses for this priority
            GetCourseBlueprintsForCreature(creature, priority, availableCourseBlueprintsCache);
            if (availableCourseBlueprintsCache.Count <= 0) continue;

            // Compute total weight
            float totalWeight = 0;
            int count = 0;
            foreach (MovementCourseBlueprint course in availableCourseBlueprintsCache) {
                if (count >= weightsCache.Length) {
                    // Doubles capacity, e.g. 100 to 200 when a hundred-and-first candidate
                    // appears.
                    System.Array.Resize(ref weightsCache, weightsCache.Length * 2);
                }
                weightsCache[count] = course.MeasureWeight(creature);
                totalWeight += weightsCache[count];
                count++;
            }

            if (totalWeight == 0) continue;

            // Random offset
            float randomOffset = CRandom.I.Float(false) * totalWeight;
            float cumulative = 0;
            int courseNumber = 0;
            foreach (MovementCourseBlueprint course in availableCourseBlueprintsCache) {
                float w = weightsCache[courseNumber++];
                // Skipping stops an offset of 0 from landing on a zero-weight course.
                if (w == 0) continue;
                cumulative += w;
                if (randomOffset <= cumulative) {
                    return course;
                }
            }

            // Should not happen!
            Debug.Assert(false, "Weighted select failed!");
            return null;
        }

        // Reached when neither priority produced a positive total weight.
        Debug.LogWarning("No course found for " + creature.name);
        return null;
    }

    public void Clear()
    {
        foreach (MovementCourseBlueprint blueprint in courseBlueprints) {
            blueprint.Clear();
        }
    }

    public void ResetTurn()
    {
        foreach (MovementCourseBlueprint blueprint in courseBlueprints) {
            blueprint.ResetTurn();
        }
    }
}
