/*
 * Abstract base components for event animations: every hook is a coroutine that by default waits
 * one frame and does nothing, so subclasses override only the hooks they need. The generic layer
 * adds per-target hooks typed by target kind, and the empty subclasses fix that type for voids,
 * terrains, pips, creatures, buildings and elders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/*
 One-scene animations driven by event logic, anims can use universe events selector
*/
public abstract class EventAnimation : MonoBehaviour
{
    [HideInInspector]
    public EventTimingType CurrentTiming;
    [HideInInspector]
    public bool IsLoading;
    public virtual IEnumerator AnimateAllGeneralCO(SSGAData data, bool _fastSharedAnimations = false, bool skipAnimations = false)
    {
        yield return null;
    }
    public virtual IEnumerator RevertAnimation(SSGAData data)
    {
        yield return null;
    }
}

public abstract class EventAnimation<T> : EventAnimation
{
    public virtual IEnumerator AnimateAll(List<T> targets)
    {
        yield return null;
    }
    public virtual IEnumerator AnimateSingle(T target)
    {
        yield return null;
    }
}


public abstract class VoidEventAnimation : EventAnimation<VoidGameElement>
{

}
public abstract class TerrainEventAnimation : EventAnimation<MapTerrain>
{

}
public abstract class PipoEventAnimation : EventAnimation<Pipo>
{

}
public abstract class CreatureEventAnimation : EventAnimation<Creature>
{

}
public abstract class BuildingEventAnimation : EventAnimation<Building>
{

}

public abstract class ElderEventAnimation : EventAnimation<Elder>
{

}
