using System.Collections;
using UnityEngine;

// The next-day button with its sun, which pops while the village has no action left, and the text of the phase
// the passing turn is in. With a controller the button is held: the day passes once held for the delay of the options.
public class DayTimeAnimation : HidingMenuHandler
{
    public GameObject nextDayButton;
    public PixelAnimation poppingSun;
    public GameObject phaseTextPivot;
    public TextUI phaseText;

    // How long the pass-turn button has been held (0: not held)
    public float passTurnTimer;

    public override void Initialise()
    {
        SetHidingDirection(Direction.E, 300);
        base.Initialise();
        phaseTextPivot.SetActiveFast(false);
        passTurnTimer = 0;
    }

    public void StartPoppingSun()
    {
        poppingSun.StartIt();
    }

    public void StopPoppingSun()
    {
        poppingSun.StopIt();
    }

    public void StartPassTurnDelay()
    {
        StopCoroutine(nameof(PassTurnDelayCO));
        StartCoroutine(nameof(PassTurnDelayCO));
    }

    public void StopPassTurnDelay()
    {
        StopCoroutine(nameof(PassTurnDelayCO));
        passTurnTimer = 0;
    }

    private IEnumerator PassTurnDelayCO()
    {
        passTurnTimer = Mathf.Epsilon;
        while (passTurnTimer < OConfig.Instance.controllerPassTurnDelay)
        {
            yield return null;
            passTurnTimer += Time.deltaTime;
        }
        passTurnTimer = 0;
        Game.I.GoToNextDay();
    }
}
