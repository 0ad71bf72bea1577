/*
 * Oscillates an object along direction around its Awake position, placing it at start + direction
 * × magnitude × v for v in -1..1. Awake starts the object's own sine coroutine using frequency and
 * phase. In global mode, Start instead registers with MathController, which then calls SetValue
 * each frame, and stops the local coroutine and disables the component. OnDestroy unregisters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SineMove : GameVisualElement {

    public bool globalSine = true;
    public Vector3 direction;
    
    private Vector3 start;
    public float magnitude;
    public float frequency;
    public float phase;

    private Coroutine co;

    public void Awake() {
        start = this.transform.localPosition;
        Show();
    }

    private void Start() {
        if (globalSine) {
            // Without a MathController instance, the warning is logged and the local coroutine
            // keeps running.
            if (MathController.Instance == null) {
                Debug.LogWarning("Could not find MathController.Instance from SineMove");
                return;
            }
            MathController.Instance.registeredSineMoves.Add(this);
            enabled = false;
            StopCoroutine(co);
        }
    }

    private void OnDestroy() {
        if (globalSine && MathController.Instance != null) {
            MathController.Instance.registeredSineMoves.Remove(this);
        }
    }

    /// <summary>
    /// This writes the transform directly and bypasses SetLocalPos.
    /// </summary>
    public void ResetState() {
        transform.localPosition = start;
    }

    public override void Hide() {
        base.Hide();
        StopCoroutine(co);
    }

    public override void Show() {
        base.Show();
        co = StartCoroutine(UpdateCoroutine());
    }

    IEnumerator UpdateCoroutine() {

        var t = 0f;
        while (true) {
            t += Time.deltaTime;

            SetValue(Mathf.Sin((t*frequency) + this.phase));

            yield return null;
        }
    }

    /// <summary>
    /// Example: direction (0,1), magnitude 2 and v 0.5 place the object 1 unit above start.
    /// </summary>
    public void SetValue(float v) {
        SetLocalPos(start + direction*magnitude*v, true);
    }
}
