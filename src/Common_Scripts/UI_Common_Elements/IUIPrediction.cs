/*
 * Members the predictions list uses on one shown prediction. It provides the transform and
 * StartCoroutine so callers can run animations on it, and read-only links to its prediction, event
 * logic and scale. It also has day checks, immediate appear, disappear and reveal changes, and a
 * coroutine for each animated step.
 */
using System.Collections;
using UnityEngine;

// A prediction shown in the predictions list (UIPrediction)
public interface IUIPrediction
{
    Transform transform { get; }
    Transform targetPivot { get; }
    Coroutine StartCoroutine(IEnumerator co);

    EventPrediction EventPrediction { get; }
    EventLogic EventLogic { get; }
    ScaleDefinition EventScale { get; }
    bool Continuous { get; }

    bool IsToday();
    bool IsTomorrow();
    bool IsInThePast();

    void Destroy();
    void ForceAppear();
    void ForceDisappear();
    void ForceHasRevealed();
    void UpdateStatus();
    void ShowLevel();

    IEnumerator MoveAppearCO();
    IEnumerator PredictionRevealCO();
    IEnumerator EventIsPreventedCO();
    IEnumerator EventIsFulfilledCO(bool forceLucky);
    IEnumerator PulseCO(PulseColor pulseColor, int nPulses = 3);
    IEnumerator RemovePredictionCO();
}
