/*
 * A slide-in panel that, once shown, polls every frame and hides itself as soon as the game no
 * longer suggests holding the turn for idle workers or hunger.
 */
using UnityEngine;
using System.Collections;
using static Game;

public class ConfirmNextTurnPanel : HidingMenuHandler
{
    public override void Initialise()
    {
        InitIdlePosition(GetAnchoredPos());
        SetPositionDeltas(Vector3.left * -300f, Vector3.zero, Vector3.left * 1f);
        SetShownDelta(0f);
        base.Initialise();
        DisableManualControlForever();
    }

    public override void SetPhaseShown(bool testing = false, bool resetAutoBlock = false)
    {
        base.SetPhaseShown(testing, resetAutoBlock);
        // Stopping first keeps only one polling coroutine alive when the panel is shown again;
        // test shows skip polling.
        StopCoroutine("TryToHideCO");
        if (!testing) StartCoroutine("TryToHideCO");
    }
    
    private IEnumerator TryToHideCO()
    {
        while (true)
        {
            if (!Game.I.ShouldSuggestToNotPassTurn_Workers() && !Game.I.ShouldSuggestToNotPassTurn_Hungry())
            {
                SetPhaseHidden(false, true);
                yield break;
            }
            yield return null;
        }
    }
}
