/*
 * While enabled, runs a coroutine that resets this RectTransform's world position to zero at the
 * end of every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KeepPositionUI : AbstractVisualKeeper
{
    /// <summary>
    /// A single cached WaitForEndOfFrame is shared by all instances, so the loop does not allocate
    /// a new one each frame.
    /// </summary>
    private static WaitForEndOfFrame fr = new WaitForEndOfFrame();
    private RectTransform rectTr;

    public RectTransform canvasTr;
    public int multiplier = -67;

    void Awake()
    {
        rectTr = transform as RectTransform;
    }
    void OnEnable()
    {
        StartCoroutine(UpdateCO());
    }
    IEnumerator UpdateCO()
    {
        while (true)
        {
            yield return fr;
            rectTr.position = Vector3.zero;
        }
    }

}
