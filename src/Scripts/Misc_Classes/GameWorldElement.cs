using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A game element that stands in the world (a building, a creature, a terrain): it has a depth on the grid,
/// can be pulsed, followed by the camera and host other objects (effects, creatures) at its place.
/// </summary>
public class GameWorldElement : GameVisualElement
{
    /// <summary> Whether the element keeps its depth aligned to the view (see CONTINUOUS_ALIGN_TO_VIEW). </summary>
    public virtual bool Alignable => true;

    /// <summary> The transform the camera follows when it follows this element. </summary>
    public virtual Transform TransformForFollow => transform;

    protected virtual void OnEnable()
    {
        pixelTransform.InitFromTransform();
    }

    /// <summary> Gives the element the depth of its row on the grid. </summary>
    public void DoAlign()
    {
        SetPos(Game.I.grid.FixPosDepthOnGrid(SmoothPos), true);
    }

    /// <summary> Flashes the element's sprites in the colour of the pulse type. </summary>
    public virtual void Pulse(PulseType pulseType = PulseType.Neutral)
    {
        PulseColor color = pulseType == PulseType.Correct ? PulseColor.GREEN : pulseType == PulseType.Error ? PulseColor.RED : PulseColor.WHITE;
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>())
        {
            StartCoroutine(PulseMaterialCO(sr, color));
        }
    }

    /// <summary> Puts another object (an effect, a creature) at this element's place, as a child when reparent. </summary>
    public virtual void PlaceHere(GameObject go, bool reparent = false)
    {
        if (reparent) go.transform.SetParent(transform, false);
        go.transform.position = transform.position;
    }

    /// <summary> What the element does when an event hits it; the base element has no reaction. </summary>
    public virtual void CheckEventReaction(EventDefinition eventDef)
    {
    }
}
