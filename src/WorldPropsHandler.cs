/*
 * Keeps the set of world props, which Initialise fills from the scene and the register and
 * unregister calls change. Each register or unregister call raises onPropsChanged afterwards, and
 * registration calls InitPosition on each prop before adding it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles all props that can be interacted with directly from the world.
/// </summary>
[DefaultExecutionOrder(-2000)]
public class WorldPropsHandler : MonoSingleton<WorldPropsHandler>
{
    private HashSet<WorldProp> worldProps;
    public System.Action onPropsChanged;

    public IEnumerable<WorldProp> Props
    {
        get
        {
            // remove destroyed objects from the list
            worldProps.RemoveWhere(x => x == null);

            foreach (var v in worldProps)
            {
                yield return v;
            }
        }
    }

    public void Initialise()
    {
        // Must run before any register call or any use of Props, since the set is created here.
        worldProps = new HashSet<WorldProp>();
        RegisterProps(GameObject.FindObjectsOfType<WorldProp>());
    }

    public void RegisterProps(IEnumerable<WorldProp> props)
    {
        foreach(var p in props)
        {
            p.InitPosition();
        }

        // Set semantics drop duplicates, so registering a prop twice keeps one entry but still
        // calls InitPosition on it again.
        worldProps.UnionWith(props);
        onPropsChanged.Trigger();
    }

    public void UnregisterProps(IEnumerable<WorldProp> props)
    {
        foreach (var p in props)
        {
            worldProps.Remove(p);
        }

        onPropsChanged.Trigger();
    }
}
