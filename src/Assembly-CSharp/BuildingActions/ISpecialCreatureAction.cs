using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// An animated action that creatures perform at a building (found by the name of its GameObject: a WorkAction).
public interface ISpecialCreatureAction
{
    Building Building { get; set; }

    System.Action ActionLogic { get; set; }

    GameObject GameObject { get; }

    IEnumerator PerformCO(List<Creature> creatures);
}
