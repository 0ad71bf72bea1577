/*
 * From Awake, endlessly replays JumpsCO on pixelTransform using the inspector's period,
 * wave_period, xx and yy values.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TestAnimVisualElement : GameVisualElement
{
    public float period;
    public float wave_period;

    public float xx;
    public float yy;
    private void Awake()
    {
        StartCoroutine(TestCO());
    }

    private IEnumerator TestCO()
    {
        while (true)
        {
            yield return JumpsCO(pixelTransform, period, wave_period, xx, yy);
        }
        
    }
}
