/*
 * Shows a label and, when the language is not Polish, Chinese or Japanese, runs a colour band
 * across it. A coroutine repaints every character in a base colour on each step and paints a
 * six-character gradient starting one past currentChar. It can also hide the characters ahead of
 * the band, and it moves on one character every 1/speed seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ArrivedEventTextUI : MonoBehaviour
{
    public TextMeshProUGUI textUI;
    public int speed = 5;
    public bool stopAtEnd = true;
    public bool reveal;

    /// <summary>
    /// Every instance starts by showing a fixed sample string, which callers replace through
    /// ShowText.
    /// </summary>
    private void Awake()
    {
        ShowText("TEST TEXT FOR TEST ON TEXTING TESTS");
    }

    public void ShowText(string s)
    {
        textUI.text = s;

        // Polish, Chinese and Japanese only swap the font according to the font choice, and the
        // band coroutine starts only when none of these three languages is set.
        if (OConfig.Instance.IsPolish)
        {
            if (OConfig.Instance.font == FontChoice.Default) textUI.font = SpritesHandler.Instance.UnicodePixelFont;
            else textUI.font = SpritesHandler.Instance.AccessibleFont_UNICODE;
        }
        else if (OConfig.Instance.IsChinese)
        {
            if (OConfig.Instance.font == FontChoice.Default) textUI.font = SpritesHandler.Instance.PixelartFont_Chinese;
            else textUI.font = SpritesHandler.Instance.AccessibleFont_Chinese;
        }
        else if (OConfig.Instance.IsJapanese)
        {
            if (OConfig.Instance.font == FontChoice.Default) textUI.font = SpritesHandler.Instance.PixelartFont_Japanese;
            else textUI.font = SpritesHandler.Instance.AccessibleFont_Japanese;
        }
        else StartCoroutine(CompleteTextCO());
    }

    public IEnumerator CompleteTextCO()
    {
        var textInfo = textUI.textInfo;
        Vector3[] vertices = null;
        Vector3[] firstVertices = null;
        // Starts seven below zero, so the band's first indices are -6 to -1 and it slides in from
        // before the first character.
        var currentChar = -7;

        while (true)
        {
            // Called on every pass, with both arrays kept across passes through ref.
            TextAnimationUtils.GetStartVertexPositions(textInfo, ref vertices, ref firstVertices);

            int totCharacters = textInfo.characterCount;

            // Checked before the modulo, so with stopAtEnd the loop ends once currentChar reaches
            // the character count, leaving all text in the base colour.
            if (stopAtEnd && currentChar == totCharacters)
            {
                for (int i = 0; i < totCharacters; i++)
                {
                    TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Valhalla, true);
                }

                break;
            }

            // No characters are laid out yet, so it polls again every quarter second.
            if (totCharacters == 0) { yield return new WaitForSeconds(0.25f); }
            else
            {
                // The C# remainder keeps the sign, so the negative starting values pass through
                // unchanged; the wrap from totCharacters back to 0 happens only when stopAtEnd is
                // false.
                currentChar %= totCharacters;

                for (int i = 0; i < totCharacters; i++)
                {
                    TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Valhalla, true);
                }

                // The band runs white at +4 to +6, then GoldenFizz, TahitiGold and BrownRed
                // trailing down to +1; for example, with currentChar 2 the white characters are 6,
                // 7 and 8 and BrownRed is 3.
                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 6, ColorHelper.White, true);
                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 5, ColorHelper.White, true);
                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 4, ColorHelper.White, true);

                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 3, ColorHelper.GoldenFizz, true);
                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 2, ColorHelper.TahitiGold, true);
                TextAnimationUtils.SetCharColor(textUI, textInfo, currentChar + 1, ColorHelper.BrownRed, true);

                if (reveal)
                {
                    // With reveal on, every character beyond the band stays invisible, so the text
                    // appears as the band passes over it.
                    for (int i = currentChar + 7; i < totCharacters; i++)
                    {
                        TextAnimationUtils.SetCharColor(textUI, textInfo, i, ColorHelper.Invisible, true);
                    }
                }

                currentChar = (currentChar + 1);

                // speed is steps per second, so 5 gives 0.2 s per character.
                yield return new WaitForSeconds(1f / speed);
            }
        }
    }
}
