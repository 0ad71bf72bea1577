/*
 * Coroutine helpers for short creature animations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimUtils {
    /// <summary>
    /// Plays the hit. After a 0.25 s wind-up it spawns the hitting effect at the attacker, switches
    /// the work animation and fires onHit. It removes the effect 0.5 s later, about 0.75 s in
    /// total.
    /// </summary>
    public static IEnumerator Hit(Creature fromCreature, Creature toCreature, System.Action onHit) {
        fromCreature.SetAnimation(AnimChoice.Work, true, 0);
        yield return Wait(0.25f);
        
        SpecialFX fx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.hittingFX);
        fromCreature.PlaceHere(fx.gameObject);

        fromCreature.SetAnimation(AnimChoice.Work, true, 1);
        EventExtensions.Trigger(onHit);
        
        yield return Wait(0.5f);
        fx.CleanDestroy();
    }

    public static IEnumerator Wait (float seconds = 1) {
        yield return new WaitForSeconds(seconds);
    }
}
