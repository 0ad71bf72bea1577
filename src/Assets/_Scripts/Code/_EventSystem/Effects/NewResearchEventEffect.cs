/*
 * Finishes whatever research is currently in progress through the research handler, then waits one
 * frame; it selects no definition and ignores its targets.
 */
using System.Collections;
using System.Collections.Generic;

public class NewResearchEventEffect : VoidEventEffect {
    public override GameDefinitionType SelectionType => GameDefinitionType.NONE;

    public override EffectType EffectType => EffectType.ResearchKnowledge;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        Game.I.researchHandler.CompleteCurrentResearch();
        yield return null;
    }
}
