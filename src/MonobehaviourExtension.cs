/*
 * Extension helpers over Unity objects: name-based delayed invocation, activation toggles that
 * skip SetActive when the state already matches, get-or-add component lookups, and child creation
 * and cloning that reset the new object's local scale to one. It also has coroutine starters and
 * lazy walks of the active scene's hierarchy. Overloads taking a GameElement work on the
 * GameObject held in its go member. The two scene walkers are iterators, so the scene is read only
 * when their result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class MonoExtensions
{
    /// <summary>
    /// Only the delegate's method name reaches Invoke, which looks that name up on mono. The
    /// delegate's target object is dropped, so the method must be a parameterless method of mono's
    /// own class.
    /// </summary>
    public static void InvokeM(this MonoBehaviour mono, Action method, float delay)
        => mono.Invoke(method.Method.Name, delay);

    /// <summary>
    /// Cancels by name, so every pending Invoke of that name on mono stops, including ones
    /// scheduled with a plain string.
    /// </summary>
    public static void CancelInvokeM(this MonoBehaviour mono, Action method)
        => mono.CancelInvoke(method.Method.Name);

    public static void FindMe(this MonoBehaviour mono)
        => Debug.Log(mono.name + " IS HERE!", mono);

    /// <summary>
    /// Compares activeSelf, not activeInHierarchy. An object set active under an inactive parent
    /// already matches true and is left untouched.
    /// </summary>
    public static void SetActive(this Component c, bool choice)
    {
        if (c.gameObject.activeSelf == choice) return;
        c.gameObject.SetActive(choice);
    }
    public static void SetActive(this GameElement c, bool choice)
    {
        if (c.go.activeSelf == choice) return;
        c.go.SetActive(choice);
    }
    public static void SetActiveFast(this GameObject go, bool choice)
    {
        if (go.activeSelf == choice) return;
        go.SetActive(choice);
    }
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null) component = go.AddComponent<T>();
        return component;
    }
    public static T GetOrAddComponent<T>(this Component comp) where T : Component
    {
        if (!comp.TryGetComponent<T>(out T component))
            component = comp.gameObject.AddComponent<T>();
        return component;
    }
    public static T GetOrAddComponent<T>(this GameElement comp) where T : Component
    {
        if (!comp.go.TryGetComponent<T>(out T component))
            component = comp.go.AddComponent<T>();
        return component;
    }
    /// <summary>
    /// GetComponentInChildren also checks comp's own GameObject and skips inactive descendants. An
    /// existing T under an inactive child is therefore not found, and another T is created on a new
    /// child called name.
    /// </summary>
    public static T GetOrAddComponentInNewChild<T>(this Component comp, string name) where T : Component
    {
        T component = comp.GetComponentInChildren<T>();
        if (component == null)
        {
            var child = AddNewChildGameObject(comp, name);
            component = child.AddComponent<T>();
        }
        return component;
    }
    /// <summary>
    /// SetParent keeps the world position, so local position and scale are reset afterwards. This
    /// puts the child at the parent's origin with local scale one, whatever the parent's scale.
    /// </summary>
    public static GameObject AddNewChildGameObject(this Component comp, string name)
    {
        GameObject child = new GameObject(name);
        Transform tr = child.transform;
        tr.SetParent(comp.transform);
        tr.localPosition = Vector3.zero;
        tr.localScale = Vector3.one;
        return child;
    }
    /// <summary>
    /// The copy gets the source's parent and world pose, then its local scale is forced to one, so
    /// a non-unit scale on the source is not carried over.
    /// </summary>
    public static GameObject Clone(this GameObject prefabGo)
    {
        GameObject go = Object.Instantiate(prefabGo, prefabGo.transform.parent, true);
        go.transform.localScale = Vector3.one;
        return go;
    }
    public static T Clone<T>(this T prefabMono) where T : MonoBehaviour
    {
        GameObject prefabGo = prefabMono.gameObject;
        GameObject go = Object.Instantiate(prefabGo, prefabGo.transform.parent, true);
        go.transform.localScale = Vector3.one;
        return go.GetComponent<T>();
    }

    /// <summary>
    /// The copy is made at the root and handed to TransformUtils.AssignParent; the scale reset runs
    /// after that call.
    /// </summary>
    public static GameObject Clone(this GameObject prefabGo, Transform parentTr)
    {
        GameObject go = Object.Instantiate(prefabGo);
        TransformUtils.AssignParent(go.transform, parentTr);
        go.transform.localScale = Vector3.one;
        return go;
    }
    public static T Clone<T>(this T prefabMono, Transform parentTr) where T : MonoBehaviour
    {
        GameObject prefabGo = prefabMono.gameObject;
        GameObject go = Object.Instantiate(prefabGo);
        TransformUtils.AssignParent(go.transform, parentTr);

        go.transform.localScale = Vector3.one;
        return go.GetComponent<T>();
    }

    /// <summary>
    /// The Coroutine handle is dropped here; CallCO with an IEnumerator returns it when the
    /// coroutine must be stopped later.
    /// </summary>
    public static void Call(this MonoBehaviour mono, Func<IEnumerator> method)
        => mono.StartCoroutine(method());
    public static Coroutine CallCO(this MonoBehaviour mono, IEnumerator coroutineEnumerator)
        => mono.StartCoroutine(coroutineEnumerator);
    public static void CallCO(this MonoBehaviour mono, Func<IEnumerator> method)
        => mono.StartCoroutine(method());

    public static IEnumerable<GameObject> EnumerateAllSceneGameObjects(bool includeInactive)
    {
        var rootGOs = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (GameObject rootGO in rootGOs)
        {
            if (!includeInactive && !rootGO.activeSelf) continue;
            
            yield return rootGO;
            // GetComponentsInChildren lists the root's own Transform too, hence the check below so
            // the root is not yielded twice. With includeInactive false, inactive descendants are
            // left out.
            var allTransforms = rootGO.GetComponentsInChildren<Transform>(includeInactive);
            foreach (Transform tr in allTransforms)
                if (tr != rootGO.transform) yield return tr.gameObject;
        }
    }
    
    public static IEnumerable<T> GetAllSceneComponents<T>(bool includeInactive) where T : Component
    {
        var rootGOs = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (GameObject rootGO in rootGOs)
        {
            if (!includeInactive && !rootGO.activeSelf) continue;
            
            // The root's first T is yielded up front. The inclusive child search lists it again,
            // so its results are filtered against it.
            var rootComp = rootGO.GetComponent<T>();
            if (rootComp != null) yield return rootComp;
            
            var comps = rootGO.GetComponentsInChildren<T>(includeInactive);
            foreach (T comp in comps) if (comp != rootComp) yield return comp;
        }
    }
}
