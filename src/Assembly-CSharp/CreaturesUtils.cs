/*
 * Extension helpers that set or clear the event-controlled flag on every creature in an array or a
 * list. Other sequences wait on this flag before they start.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CreaturesUtils
{
    public static void SetEventControlled(this Creature[] creatures, bool choice)
    {
        if (DConfig.I.animSequencesVerbose)
        {
            Cat.Debug.Log($"[AnimSeq] setting EVENT CONTROLLED {choice}");
        }
        for (int i = 0; i < creatures.Length; i++)
        {
            creatures[i].SetEventControlled(choice);
        }
    }

    public static void SetEventControlled(this List<Creature> creatures, bool choice)
    {
        for (int i = 0; i < creatures.Count; i++)
        {
            Creature creature = creatures[i];
            // Unlike the array overload, an exception from one creature is logged and the loop
            // goes on to the remaining creatures.
            try
            {
                creature.SetEventControlled(choice);
            }
            catch (global::System.Exception arg)
            {
                Debug.LogError($"SetEventController: {arg}");
            }
        }
    }
}
