/*
 * Keeps a number of prop objects in the world for each gameplay scale that has world props, and
 * that number follows the scale's normalized value. The props stand on inner terrains that have no
 * building. Initialise subscribes to the scales handler's value changes only once and clears old
 * props. After that, each change calls Refresh for its scale, and InitialisePostLoad refreshes
 * every gameplay scale after a load. Props are registered with the world props handler when they
 * are made and unregistered before they are destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows in the world the props of the gameplay scales (their worldProps): the higher a scale's value, the more of
/// its props stand on free terrains. Follows the scales' value changes; cleared with the game.
/// </summary>
public class ScalePropsHandler : MonoSingleton<ScalePropsHandler>, IClearable
{
    private readonly Dictionary<ScaleDefinition, List<GameObject>> spawned = new Dictionary<ScaleDefinition, List<GameObject>>();
    /// <summary>
    /// Stops Initialise from adding the handler again when it is called for a later game.
    /// </summary>
    private bool listening;

    public void Initialise()
    {
        if (!listening)
        {
            Game.I.scalesHandler.valueChangeHandler += OnScaleValueChanged;
            listening = true;
        }
        Clear();
    }

    /// <summary> After a game is loaded: props for every scale's current value. </summary>
    public void InitialisePostLoad()
    {
        foreach (var scale in Game.I.scalesHandler.GameplayScales)
        {
            Refresh(scale);
        }
    }

    private void OnScaleValueChanged(object sender, bool animate, ScaleDefinition scale, int value)
    {
        Refresh(scale);
    }

    private void Refresh(ScaleDefinition scale)
    {
        if (scale == null || scale.worldProps == null || scale.worldProps.Count == 0) return;
        if (!spawned.TryGetValue(scale, out var props)) spawned[scale] = props = new List<GameObject>();
        // Drops entries whose objects were destroyed elsewhere, so the counts below match what
        // exists.
        props.RemoveAll(p => p == null);

        float v = Mathf.Clamp01(Game.I.scalesHandler.GetNormalizedRawValue(scale));
        // For example, a normalized value of 0.6 with 5 props gives round(3.0) = 3 props, and the
        // clamp keeps the result between 0 and the prop count.
        int wanted = Mathf.RoundToInt(v * scale.worldProps.Count);

        // The newest prop is removed first, so the props that remain are always the first entries
        // of worldProps, in order.
        while (props.Count > wanted)
        {
            var p = props[props.Count - 1];
            props.RemoveAt(props.Count - 1);
            Game.I.WorldPropsHandler.UnregisterProps(p.GetComponentsInChildren<WorldProp>(true));
            Destroy(p);
        }

        var free = Game.I.mapController.GetAllInnerTerrains().Where(t => !t.HasBuilding()).ToList();
        // Stops early when free terrains run out, which leaves fewer props than wanted, and each
        // terrain is used at most once in this pass.
        while (props.Count < wanted && free.Count > 0)
        {
            int index = CRandom.I.IntCosmetic(free.Count);
            var terrain = free[index];
            free.RemoveAt(index);
            // Indexing by the current count picks the next prop in the list, which matches the
            // removal order above.
            var p = Instantiate(scale.worldProps[props.Count], transform);
            p.transform.position = terrain.GridPosition;
            props.Add(p);
            Game.I.WorldPropsHandler.RegisterProps(p.GetComponentsInChildren<WorldProp>(true));
        }
    }

    public void Clear()
    {
        foreach (var props in spawned.Values)
        {
            foreach (var p in props)
            {
                if (p == null) continue;
                Game.I.WorldPropsHandler.UnregisterProps(p.GetComponentsInChildren<WorldProp>(true));
                Destroy(p);
            }
        }
        spawned.Clear();
    }
}
