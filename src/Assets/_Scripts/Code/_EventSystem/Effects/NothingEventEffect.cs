/*
 * Does nothing when performed except wait one frame; its key gains an underscore and reasonKey,
 * and it is shown even when it hits no targets.
 */
using System.Collections;
using System.Collections.Generic;

public class NothingEventEffect : VoidEventEffect {
    public string reasonKey;

    public override GameDefinitionType SelectionType => GameDefinitionType.NONE;

    public override EffectType EffectType => EffectType.Mystery;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        yield return null;
    }

    public override string Key => base.Key + "_" + reasonKey;

    public override bool ShowOnlyIfHitTargets => false;
}
