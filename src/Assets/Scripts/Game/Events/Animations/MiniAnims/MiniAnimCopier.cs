/*
 * Replaces a placeholder event object's contents with those of another event logic prefab while
 * keeping its own parameter values. CopyOtherEventLogic detaches the existing EventLogicParams
 * objects, instantiates the prefab, moves its top-level children under this object, copies each
 * old parameter component's fields onto the matching new component, and then destroys the detached
 * parameters and the emptied instance. AlreadySet makes it run only once per component.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MiniAnimCopier : MonoBehaviour
{
    public GameObject copiedEventLogicPrefab;

    public bool AlreadySet { get; private set; }

    /// <summary>
    /// Outside a valid scene, such as when the prefab asset itself is edited, the name is left
    /// alone.
    /// </summary>
    private void OnValidate()
    {
        if (!gameObject.scene.IsValid())
        {
            return;
        }
        if (copiedEventLogicPrefab != null)
        {
            name = "Copy_" + copiedEventLogicPrefab.name;
        }
    }

    public void CopyOtherEventLogic()
    {
        if (AlreadySet)
            return;
        AlreadySet = true;
        // EventLogicParams: must be children of an EventLogicParams container
        EventLogicParams[] eventParamsList = GetComponentsInChildren<EventLogicParams>();
        // part 1: we detach these EventParams components from their parents
        foreach (EventLogicParams ep in eventParamsList)
        {
            // Detaching takes the old parameters out of this hierarchy, so the search below finds
            // only the newly moved components as copy targets.
            ep.transform.parent = null;
        }

        // part 2: we replace targeted parents with prefab

        // instantiate prefab
        var copiedEventLogic = Instantiate(copiedEventLogicPrefab);
        // change parent of all children except the root
        List<Transform> children = new List<Transform>();
        // Children are gathered first because reparenting while enumerating the transform would
        // change the collection being iterated.
        foreach (Transform child in copiedEventLogic.transform)
        {
            if (child == copiedEventLogic.transform)
                continue;
            children.Add(child);
        }
        foreach (Transform child in children)
        {
            child.SetParent(transform);
        }

        foreach (var trs in gameObject.GetComponentsInChildren<Transform>())
        {
            foreach (var prevParams in eventParamsList)
            {
                var prevType = prevParams.GetType();
                // GetComponent also matches subclasses; only the first old parameter type found on
                // a transform is copied onto it.
                var newComp = trs.gameObject.GetComponent(prevType);
                if (newComp != null)
                {
                    CopyClassValues(prevParams, newComp);
                    break;
                }
            }
        }
        // part 3: destroy stupid param components
        foreach (EventLogicParams ep in eventParamsList)
        {
            if (ep.transform.parent == null)
                Destroy(ep.gameObject);
        }
        // part 4: destroy the instantiated copy
        Destroy(copiedEventLogic);
    }

    /// <summary>
    /// Copies instance fields, public and non-public, of the source's runtime type by reflection;
    /// private fields declared in base classes are not returned by GetFields, so they are not
    /// copied.
    /// </summary>
    public static void CopyClassValues<T>(T sourceComp, T targetComp)
    {
        var fields = sourceComp.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        for (int k = 0; k < fields.Length; k++)
        {
            var val = fields[k].GetValue(sourceComp);
            fields[k].SetValue(targetComp, val);
        }
    }

}
