/*
 * Records the player's trust-or-doubt answer in save data; its key appends trust or doubt after
 * the inherited reason-key suffix.
 */
using System.Collections;
using System.Collections.Generic;

public class DilemmaEventEffect : NothingEventEffect {
    public bool Trusting;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        Game.I.playerGameDetails.saveData.dilemmaTrust = Trusting;
        yield break;
    }

    public override string Key => base.Key + (Trusting ? "trust" : "doubt");
}
