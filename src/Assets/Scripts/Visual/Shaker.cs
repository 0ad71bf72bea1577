/*
 * Jitters its object randomly around the position captured at StartShaking, until StopShaking
 * stops the coroutine and restores that position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shaker : MonoBehaviour {
    public float range = 0.2f;
    Vector3 startPos;

    public void StartShaking () {
        startPos = transform.position;
        // Started by name so that StopCoroutine with the same name can stop it.
        StartCoroutine("ShakeCO", range);
    }

    public void StopShaking () {
        StopCoroutine("ShakeCO");
        transform.position = startPos;
    }

    public IEnumerator ShakeCO (float range) {
        while (true) {
            transform.position = ViewGrid.Align(startPos + new Vector3(CRandom.I.Float(-range, range), CRandom.I.Float(-range, range), 0));
            // Each step waits 0.05 s and then one more frame.
            yield return new WaitForSeconds(0.05f);
            yield return null;
        }
    }
}
