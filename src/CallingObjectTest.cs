/*
 * On start, runs the assigned component's coroutine (an override if one exists) inside its own
 * coroutine, and waits for it to finish before logging the end.
 */
#region

using System.Collections;
using UnityEngine;

#endregion

public class CallingObjectTest : MonoBehaviour {
    public BaseCalledObjectTest calledObjectTest;
    void Start() {
        StartCoroutine("CallCoroutine");
    }

    public IEnumerator CallCoroutine() {
        Debug.Log("CALLING CALLED...");
        yield return StartCoroutine(calledObjectTest.CallCoroutine());
        Debug.Log("END!");
    }
}
