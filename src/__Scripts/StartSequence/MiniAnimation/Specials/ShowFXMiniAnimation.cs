/*
 * Shows event FX through the parent EventLogic. It shows the global FX when there are no targets
 * or showInTheMiddle is set, and FX on all event targets when requested. It also shows the named
 * animation FX on each target, registered for removal at the end of the appearance.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class ShowFXMiniAnimation : AbstractMiniAnimation
{
    public string fxName;
    public bool showOnEventTargets;
    public bool showInTheMiddle;

    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        var ev = GetComponentInParent<EventLogic>();

        if (targets.Count == 0 || showInTheMiddle)
        {
            ev.ShowGlobalFX();
        }

        if (showOnEventTargets)
        {
            ev.ShowFXOnAllTargets();
        }

        foreach (var t in targets)
        {
            ev.ShowAnimationFX(t, fxName, data.spawnedFXsToDeleteAtEndOfAppearance);
        }



        yield return null;
    }
}
