using System.Collections.Generic;
using UnityEngine;

// A free course that creatures choose (MoveLibrary): its child MovementBehaviours, played in order.
// One blueprint is shared by all the creatures that chose it: it plays while any creature connected to it is still
// going through its course, so the creatures that took it wait for each other before choosing again.
public class MovementCourseBlueprint : MonoBehaviour
{
    // Chosen by every creature, before any other (to test a course)
    public bool FORCED_CHOICE;
    // Courses of the higher priority are chosen first, when any is selectable
    public int priority;
    public float weight = 1f;

    private readonly List<Creature> connected = new List<Creature>();

    private MovementBehaviour[] Moves => GetComponentsInChildren<MovementBehaviour>(true);

    public bool IsPlaying
    {
        get
        {
            connected.RemoveAll(c => ObjectUtils.IsNull(c) || !c.IsInMiddleOfCourse);
            return connected.Count > 0;
        }
    }

    public bool IsSelectableFor(Creature c)
    {
        foreach (MovementBehaviour move in Moves)
        {
            if (!move.IsSelectableFor(c)) return false;
        }
        return true;
    }

    public float MeasureWeight(Creature c)
    {
        float w = weight;
        foreach (MovementBehaviour move in Moves)
        {
            w *= move.MeasureWeightMultiplier(c);
        }
        return w;
    }

    // The creature gets its own copies of the moves and starts them
    public void ConnectCreature(Creature c)
    {
        foreach (MovementBehaviour move in Moves)
        {
            c.AddNewMovementFromBlueprintToExistingCourse(move, move.maxDuration);
        }
        if (!connected.Contains(c)) connected.Add(c);
        c.StartFreeCourse();
    }

    public void DisconnectCreature(Creature c)
    {
        connected.Remove(c);
    }

    // A new turn: the moves compute their targets again
    public void ResetTurn()
    {
        foreach (MovementBehaviour move in Moves)
        {
            move.ResetTurn();
        }
    }

    public void Clear()
    {
        connected.Clear();
    }
}
