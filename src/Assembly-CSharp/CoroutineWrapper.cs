/*
 * Pairs a running coroutine with the MonoBehaviour that started it, so Stop cancels it on that
 * owner; Stop does nothing when no coroutine is held.
 */
using System.Collections;
using UnityEngine;

public struct CoroutineWrapper
{
    public Coroutine coroutine;
    public MonoBehaviour mono;

    public void Stop()
    {
        if (this.coroutine != null)
        {
            this.mono.StopCoroutine(this.coroutine);
            this.coroutine = null;
        }
    }

    public void Start(MonoBehaviour mono, IEnumerator co)
    {
        this.mono = mono;        
        this.coroutine = mono.StartCoroutine(co);
    }
}
