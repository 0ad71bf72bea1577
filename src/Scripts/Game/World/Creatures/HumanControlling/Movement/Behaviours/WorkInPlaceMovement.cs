/*
 * Keeps a worker working in place: it leaves any building, may say a short line, then waits
 * forever; talking may interrupt it, movement may not.
 */
using System.Collections;
using UnityEngine;

public class WorkInPlaceMovement : MovementBehaviour
{
    public override void LoadDefaults()
    {
        canInterruptTalk = true;
        canInterruptMove = false;
        animChoice = AnimChoice.Work;
        speedChoice = PipSpeedChoice.Pause;
    }

    protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
    {
        _context.creature.ExitBuilding();

        _context.creature.TestSpeakShortRandom();

        yield return In_WaitForeverCO();
    }
}
