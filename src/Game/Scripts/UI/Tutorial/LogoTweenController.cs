/*
 * Switches between four TweenSequencers by index. The intro coroutine plays sequencer 0 and, after
 * introToLoopDelay seconds, sequencer 1; the menu coroutine plays sequencer 2, and the outro
 * coroutine plays sequencer 3. Each coroutine first disables all four and rewinds the one it
 * starts, since TweenSequencer.Enable does not rewind. The array needs at least four entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LogoTweenController : MonoBehaviour {
    public float introToLoopDelay = 4f;
    [Reorderable]
    public TweenSequencer[] sequencers;
    public RectTransform titleScalerTr;
    public Transform bubblesParentTr;
    private Vector3 startTitleScalerPos;
    public bool testIt;

    private void Awake() {
        // The title's local position is captured once so every intro can restore it.
        this.startTitleScalerPos = titleScalerTr.transform.localPosition;
    }

    private void Update() {
        // With testIt set, L plays the outro and M plays the menu, each on this component's own
        // coroutines.
        if (testIt) {
            if (Input.GetKeyDown(KeyCode.L)) {
                StartCoroutine(PlayOutroCO());
            }
            if (Input.GetKeyDown(KeyCode.M)) {
                StartCoroutine(PlayMenuCO());
            }
        }
    }

    public System.Collections.IEnumerator PlayIntroCO() {
        GetComponentInChildren<TitleLocalizer>().Trigger();

        foreach (Transform t in bubblesParentTr) {
            t.SetActive(false);
        }

        titleScalerTr.localPosition = startTitleScalerPos;
        sequencers[0].Disable();
        sequencers[1].Disable();
        sequencers[2].Disable();
        sequencers[3].Disable();
        sequencers[0].Rewind();
        sequencers[0].Enable();

        // The menu and outro coroutines do not cancel this wait, so sequencer 1 still starts when
        // it ends.
        yield return new WaitForSeconds(this.introToLoopDelay);

        sequencers[1].Rewind();
        sequencers[1].Enable();
    }

    public System.Collections.IEnumerator PlayMenuCO() {
        sequencers[0].Disable();
        sequencers[1].Disable();
        sequencers[2].Disable();
        sequencers[3].Disable();
        sequencers[2].Rewind();
        sequencers[2].Enable();

        yield return null;
    }

    public System.Collections.IEnumerator PlayOutroCO() {
        sequencers[0].Disable();
        sequencers[1].Disable();
        sequencers[2].Disable();
        sequencers[3].Disable();
        sequencers[3].Rewind();
        sequencers[3].Enable();

        yield return null;
    }
}
