/*
 * Drives the banner that announces an event. SetEvent fills the title, the severity decoration
 * and, for choice events, the outcome text, and a caller then yields on AnimateRoutineStrong or
 * AnimateRoutineEasy to slide it in. While sliding in, it holds the FRONT_COVER input layer open
 * and sets isAppearing. The action button calls AnimateOut, which waits for isAppearing to clear,
 * closes that layer, slides the banner down and parks it off screen. Skip cuts short both the
 * slide-in and the pause after it, and the win and lose messages stop any running animation and
 * reset these flags.
 */
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ArrivedEventUI : GameUIElement
{
    public ArrivedEventTextUI eventNameTextUI;
    public ArrivedEventTextUI choiceOutcomeTextUI;
    public int middlePosY = 50;
    public AnimationCurve appearenceAnimationCurve_easy;
    public AnimationCurve appearenceAnimationCurve_strong;
    public AnimationCurve travelAnimationCurve;
    public GameObject strongGo;
    public GameObject apocalypticGo;
    public GameObject simpleGo;
    public GameObject goodGo;
    public GameObject moreDetailsGo;
    public Image bgPanelUI;

    public ActionButton actionButton;

    private bool skipIt;
    private bool isAppearing;
    private bool isDisappearing;

    /// <summary>
    /// Parks the banner off screen and makes the action button dismiss it.
    /// </summary>
    public void Initialise()
    {
        PlaceOutOfSight();

        actionButton.action = AnimateOut;
    }

    public void SetEventName(string s)
    {
        eventNameTextUI.ShowText(s);
    }

    /// <summary>
    /// For apocalyptic, strong, simple and good, exactly one of the four decoration objects stays
    /// active; minor hides all four along with moreDetailsGo.
    /// </summary>
    public void SetEventSeverity(EventSeverity es)
    {
        switch (es)
        {
            case EventSeverity.apocalyptic:
                moreDetailsGo.SetActiveFast(true);

                EnableDisable(apocalypticGo, strongGo, goodGo, simpleGo);

                break;
            case EventSeverity.strong:
                moreDetailsGo.SetActiveFast(true);

                EnableDisable(strongGo, apocalypticGo, goodGo, simpleGo);

                break;
            case EventSeverity.simple:
                moreDetailsGo.SetActiveFast(true);

                EnableDisable(simpleGo, apocalypticGo, goodGo, strongGo);

                simpleGo.SetActiveFast(true);
                break;
            case EventSeverity.good:
                moreDetailsGo.SetActiveFast(true);

                EnableDisable(goodGo, apocalypticGo, simpleGo, strongGo);

                break;
            case EventSeverity.minor:
                moreDetailsGo.SetActiveFast(false);

                DisableAll(goodGo, apocalypticGo, simpleGo, strongGo);

                break;
        }
    }

    void EnableDisable(GameObject g, params GameObject[] others)
    {
        g.SetActiveFast(true);
        DisableAll(others);
    }

    void DisableAll(params GameObject[] others)
    {
        for (int i = 0; i < others.Length; i++)
        {
            others[i].SetActiveFast(false);
        }
    }

    /// <summary>
    /// Parks the banner 3000 units to the right of the parent's anchored position and hides it.
    /// </summary>
    public void PlaceOutOfSight()
    {
        SetPos(transform.parent.GetComponent<RectTransform>().anchoredPosition + Vector2.right * 3000);
        Hide();
    }

    public void Skip()
    {
        skipIt = true;
    }

    /// <summary>
    /// Slide-in with the strong curve and FlowConfig timings; yielding on it waits through the
    /// pause that follows.
    /// </summary>
    public IEnumerator AnimateRoutineStrong()
    {
        yield return StartCoroutine(AnimateInCO(appearenceAnimationCurve_strong, FlowConfig.I.eventui_strongArrivalTime, FlowConfig.I.eventui_strongWaitTime));
    }

    public IEnumerator AnimateRoutineEasy()
    {
        yield return StartCoroutine(AnimateInCO(appearenceAnimationCurve_easy, FlowConfig.I.eventui_easyArrivalTime, FlowConfig.I.eventui_easyWaitTime));
    }

    private IEnumerator AnimateInCO(AnimationCurve appearCurve, float appearPeriod, float waitTime)
    {
        Game.I.audioController.Play("ui_swosh");

        // Closed in AnimateOutCO, or by the win and lose messages when isAppearing shows the
        // slide-in was cut off.
        InputEnabler.Instance.OpenLayer(InputEnabler.InputLayer.FRONT_COVER);

        isAppearing = true;
        // Cleared here so that a Skip left over from an earlier banner does not cut this one
        // short.
        skipIt = false;

        EnableDetailsAnimations(true);
        yield return TopToMiddleAnimationRoutine(appearCurve, appearPeriod, true);

        Game.I.audioController.Play("ui_thump_2");

        // The camera zoom reset is waited for in full, even after a skip.
        yield return CameraZoomer.I.ResetZoomCO();

        yield return SkippablePause(waitTime);

        EnableDetailsAnimations(false);


        // isAppearing clears only after the pause, and AnimateOutCO waits on exactly that.
        skipIt = false;
        isAppearing = false;
    }


    void EnableDetailsAnimations(bool choice)
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so only the
        // decoration active at this moment is toggled.
        strongGo.transform.GetComponentsInChildren<MoveUIPP>().ForEach(x => x.enabled = choice);
        goodGo.transform.GetComponentsInChildren<MoveUIPP>().ForEach(x => x.enabled = choice);
        simpleGo.transform.GetComponentsInChildren<MoveUIPP>().ForEach(x => x.enabled = choice);
        apocalypticGo.transform.GetComponentsInChildren<MoveUIPP>().ForEach(x => x.enabled = choice);
    }


    void AnimateOut()
    {
        // Repeat presses while a dismissal is running are ignored.
        if (isDisappearing) return;

        isDisappearing = true;

        StartCoroutine(AnimateOutCO());
    }

    private IEnumerator AnimateOutCO()
    {
        while (isAppearing) yield return null;

        // A press during the slide-in waits until AnimateInCO finishes before the layer closes and
        // the banner leaves.
        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.FRONT_COVER);

        yield return StartCoroutine(MiddleToBottomCO());
        PlaceOutOfSight();

        isDisappearing = false;
    }

    public IEnumerator SkippablePause(float period)
    {
        float t = 0f;

        while (t < period)
        {
            // Checked before the time is added, so a skip ends the pause on the next frame.
            if (skipIt) yield break;

            t += Time.deltaTime;
            yield return null;
        }
    }

    public IEnumerator TopToMiddleAnimationRoutine(AnimationCurve curve, float period, bool skippable = false)
    {
        transform.localScale = Vector3.one; //unzoom this for it to read well

        float t = 0f;
        var start = new Vector3(0f, 300f, transform.position.z);
        var end = new Vector3(0f, middlePosY, transform.position.z);

        // The z read from transform.position is overwritten, so both points lie at local z 0.
        start.z = 0;
        end.z = 0;

        while (t < 1f)
        {
            if (skippable && skipIt) break;

            // Progress scales with eventui_animSpeed; for example, period 0.5 at speed 1 reaches t
            // = 1 after about 0.5 s, and LerpUnclamped lets curve values above 1 overshoot the
            // middle.
            t += Time.deltaTime * FlowConfig.I.eventui_animSpeed / period;
            SetLocalPos(Vector3.LerpUnclamped(start, end, curve.Evaluate(t)), true);
            yield return null;
        }
        // Snaps to the middle whether the loop was skipped or overshot.
        SetLocalPos(end);
    }

    public IEnumerator MiddleToBottomCO()
    {
        Vector3 p1 = GetAnchoredPos();
        // Slides 500 units straight down from the current position over eventui_toPredictionTime
        // seconds, then snaps to the end point.
        Vector3 p2 = p1 + Vector3.down * 500;

        float t = 0f;
        var period = FlowConfig.I.eventui_toPredictionTime;

        while (t < 1f)
        {
            t += Time.deltaTime / period;
            var dt = travelAnimationCurve.Evaluate(t);
            SetPos(Vector3.LerpUnclamped(p1, p2, dt), true);
            yield return null;
        }
        SetPos(p2);
    }

    public void ShowYouLoseMessage()
    {
        this.gameObject.SetActive(true);
        SetEventSeverity(EventSeverity.strong);
        SetEventName(LocalizationEngine.GetText("you_lose"));
        // Stops any slide in or out that is in progress. If a slide-in was running, its input
        // layer is closed here, and both flags are reset so that later AnimateOut calls are not
        // blocked.
        StopAllCoroutines();
        if (isAppearing) InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.FRONT_COVER);
        isAppearing = false;
        isDisappearing = false;
        // This slide-in is not skippable and opens no input layer.
        StartCoroutine(TopToMiddleAnimationRoutine(appearenceAnimationCurve_strong, FlowConfig.I.eventui_endgameAppearTime));
    }

    /// <summary>
    /// Same sequence as the lose message, but with the good decoration and the win text.
    /// </summary>
    public void ShowYouWinMessage()
    {
        this.gameObject.SetActive(true);
        SetEventSeverity(EventSeverity.good);
        SetEventName(LocalizationEngine.GetText("you_win"));
        StopAllCoroutines();
        if (isAppearing) InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.FRONT_COVER);
        isAppearing = false;
        isDisappearing = false;
        StartCoroutine(TopToMiddleAnimationRoutine(appearenceAnimationCurve_strong, FlowConfig.I.eventui_endgameAppearTime));
    }

    public void SetEvent(EventDefinition eDef, EventLogic eLogic)
    {
        SetEventName(eDef.GetPrettyName(true));

        SetEventSeverity(eDef.Severity);

        // The outcome label is hidden for every event, but for choice events its text is still
        // filled in.
        choiceOutcomeTextUI.gameObject.SetActive(false);

        if (eDef.isChoice)
        {
            // Expects a PoseChoiceEventEffect under the event logic, with its choice already made.
            var effect = eLogic.GetComponentInChildren<PoseChoiceEventEffect>();
            choiceOutcomeTextUI.ShowText(LocalizationEngine.GetText(effect.chosenChoice.OutcomeLocKey));
        }
    }
}
