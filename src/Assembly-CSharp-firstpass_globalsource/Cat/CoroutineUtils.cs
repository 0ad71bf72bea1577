using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CoroutineUtils
{
    /// <summary>
    /// Runs a coroutine to its end on the spot, nested coroutines included; waits are not waited
    /// </summary>
    public static void Exec(IEnumerator coroutine)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(coroutine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
            {
                stack.Pop();
                continue;
            }
            if (top.Current is IEnumerator nested && !(nested is CustomYieldInstruction))
                stack.Push(nested);
        }
    }

    /// <summary>
    /// Runs the coroutine within the one of parent that yields it (stopping that one stops it too), nested coroutines
    /// included, catching what it throws: done gets the exception (null when it ended well). With throwException the
    /// exception is also logged as one.
    /// </summary>
    public static IEnumerator StartThrowingCoroutine(bool throwException, MonoBehaviour parent, IEnumerator coroutine, Action<Exception> done)
        => RunThrowing(throwException, coroutine, done);

    static IEnumerator RunThrowing(bool throwException, IEnumerator coroutine, Action<Exception> done)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(coroutine);
        while (stack.Count > 0)
        {
            IEnumerator top = stack.Peek();
            object current;
            try
            {
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                current = top.Current;
            }
            catch (Exception ex)
            {
                if (throwException) Debug.LogException(ex);
                done?.Invoke(ex);
                yield break;
            }
            if (current is IEnumerator nested && !(nested is CustomYieldInstruction))
                stack.Push(nested);
            else
                yield return current;
        }
        done?.Invoke(null);
    }

    public static WaitForSeconds WaitForSeconds(float seconds)
        => new WaitForSeconds(seconds);
}
