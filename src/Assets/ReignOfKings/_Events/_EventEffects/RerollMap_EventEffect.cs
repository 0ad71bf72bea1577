/*
 * Regenerates the map's terrain mid-game when the event fires, waiting for the map controller's
 * coroutine to finish; the targets are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RerollMap_EventEffect : VoidEventEffect {
    public override EffectType EffectType => EffectType.TerrainMorph;

    public override GameDefinitionType SelectionType => GameDefinitionType.TerrainDefinition;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        yield return Game.I.mapController.RegenerateTerrainMidGame();
    }
}
