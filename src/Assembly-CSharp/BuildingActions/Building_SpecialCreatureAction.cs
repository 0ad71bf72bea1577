/*
 * Base for actions that animate creatures at a building. The library sets Building and ActionLogic
 * before it runs PerformCO, and each subclass decides how the creatures move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Building_SpecialCreatureAction : MonoBehaviour, ISpecialCreatureAction
{
    public Building Building { get; set; }

    public Action ActionLogic { get; set; }

    public GameObject GameObject
    {
        get
        {
            // Unity reports a destroyed component as equal to null, so callers get null and a
            // logged error instead of the destroyed gameObject.
            if (this == null)
            {
                Debug.LogError("ERROR: SpecialCreatureAction has been DESTROYED already.");
                return null;
            }
            return gameObject;
        }
    }

    public abstract IEnumerator PerformCO(List<Creature> creatures);
}
