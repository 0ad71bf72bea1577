/*
 * A base component whose virtual coroutine logs and waits one frame, and a subclass whose override
 * logs its own message instead.
 */
#region

using System.Collections;
using UnityEngine;

#endregion

public class BaseCalledObjectTest : MonoBehaviour {
    public virtual IEnumerator CallCoroutine() {
        Debug.Log("CALLED BASE!");
        yield return null;
    }
}

public class DerivedCalledObjectTest : BaseCalledObjectTest {
    public override IEnumerator CallCoroutine() {
        Debug.Log("CALLED DERIVED!");
        yield return null;
    }
}
