/*
 * Runs an action once after a delay, on a coroutine hosted by Game.I. Start restarts the timer,
 * and Stop cancels it if it is still pending.
 */
using UnityEngine;
using System.Collections;
using System;

class DelayedAction
{
    public Action action;
    public float seconds;
    Coroutine coroutine;

    public void Start()
    {
        Stop();

        coroutine = Game.I.StartCoroutine(DelayCO());
    }

    IEnumerator DelayCO()
    {
        yield return new WaitForSeconds(seconds);

        // The current coroutine is captured so that, if the action calls Start again, the newly
        // started timer is not stopped afterwards.
        Coroutine current = coroutine;

        action();

        if (coroutine == current)
            Stop();
    }

    public void Stop()
    {
        if (coroutine != null)
        {
            Game.I.StopCoroutine(coroutine);
            coroutine = null;
        }
    }
}
