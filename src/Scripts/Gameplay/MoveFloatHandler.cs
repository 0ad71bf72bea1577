/*
 * Moves a child MoveFloat to one of several pivot transforms, either animated or instantly, and
 * looks the child up again on each call. The animated move runs on the MoveFloat's own coroutine
 * and is followed by a snap to the pivot. Pulse runs a yellow PulseMaterialCO on the first Image
 * of the first child GameUIElement.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoveFloatHandler : MonoBehaviour {
    private MoveFloat moveFloat;
    
    public Transform[] pivots;

    public void MoveTo(int pivotIndex) {
        StartCoroutine(MoveToCO(pivotIndex));
    }
    public System.Collections.IEnumerator MoveToCO(int pivotIndex) {
        yield return MoveToCO(pivots[pivotIndex]);
    }
    public System.Collections.IEnumerator MoveToCO(Transform pivot) {
        this.moveFloat = this.GetComponentInChildren<MoveFloat>();
        // The move is started on the MoveFloat, so it keeps running even if this component's
        // coroutines are stopped.
        yield return this.moveFloat.StartCoroutine(this.moveFloat.MoveToCO(pivot));
        ForceTo(pivot);
    }

    public void ForceTo(int pivotIndex) {
        ForceTo(pivots[pivotIndex]);
    }

    public void ForceTo(Transform pivot) {
        this.moveFloat = this.GetComponentInChildren<MoveFloat>();
        this.moveFloat.ForceTo(pivot);
    }

    public void Pulse() {
        var gui = this.GetComponentInChildren<GameUIElement>();
        gui.StartCoroutine(gui.PulseMaterialCO(gui.GetComponentInChildren<Image>(), PulseColor.YELLOW, PulseColor.NONE, 0f, 1, true));
    }
}
