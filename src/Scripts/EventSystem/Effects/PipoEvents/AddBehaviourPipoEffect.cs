/*
 * Pipo effect carrying a behaviour name and no effect type. Performing it throws an exception
 * naming the concrete class. Because Perform is an iterator, the throw happens when the coroutine
 * is first advanced, not when Perform is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AddBehaviourPipoEffect : PipoEventEffect
{
    public string behaviourName;

    public override EffectType EffectType => EffectType.NONE;

    public override IEnumerator Perform(List<Pipo> targets)
    {
        throw new Exception("DEPRECATED EFFECT "+GetType().Name);
    }
}
