/*
 * Press-to-play prompt that stays hidden until TitleMessagePanel activates it after the logo
 * intro. While it is active, any key or button press asks the panel to switch to the menu phase.
 * Its texts blink on and off each frame through a coroutine restarted on every enable.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenPressToPlay : MonoBehaviour
{
    public TitleMessagePanel titleMessagePanel;
    public ShadowedText textUI;

    private void Awake()
    {
        // The object is deactivated on Awake, and OnEnable restarts the blink each time it is
        // shown again.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (StaticInput.AnyKeyOrButtonDown)
        {
            titleMessagePanel.SwitchToMenuPhase();
        }
    }

    private void OnEnable()
    {
        StartCoroutine(PulseAppearCO());
    }

    public float pulseSpeed = 1;

    IEnumerator PulseAppearCO()
    {
        float t = 0f;
        while (true)
        {
            t += Time.deltaTime * pulseSpeed;
            // With pulseSpeed 1, PingPong gives a 2 s cycle: texts show while the value is under
            // 0.5, that is for 1 s of each cycle.
            var alpha = Mathf.PingPong(t, 1f);
            for (int i = 0; i < textUI.EnumerateAllTexts.Length; i++)
                textUI.EnumerateAllTexts[i].textUI.enabled = alpha < 0.5f;

            // 100 is a whole number of 2-unit cycles, so wrapping t keeps the float small without
            // a jump in the blink.
            if (t > 100f)
            {
                t -= 100f;
            }

            yield return null;
        }
    }
}
