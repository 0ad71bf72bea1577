/*
 * Carries the moving creature and its maximum movement duration, set together by Setup.
 */
using System;
using UnityEngine;

[Serializable]
public class MovementBehaviourContext
{
    public Creature creature;
    public float maxDuration;

    public void Setup(Creature _creature, float _maxDuration)
    {
        creature = _creature;
        maxDuration = _maxDuration;
    }
}
