/*
 * Types a string into a TextMeshPro label one visible character at a time. ShowText and OnEnable
 * start the coroutine when text is stored and the component is active. ShowText and OnDisable stop
 * it, so re-enabling retypes from the first character.
 */
using System.Collections;
using TMPro;
using UnityEngine;


public class AppearingTextUI : MonoBehaviour
{
    public TextMeshProUGUI textUI;
    public int speed = 5;

    private string completeText = "";
    private string temporaryText;

    public void ShowCurrentText()
    {
        ShowText(textUI.text);
    }

    public void ShowText(string s)
    {
        StopAllCoroutines();
        temporaryText = "";
        completeText = s;

        if (completeText != "" && isActiveAndEnabled)
        {
            StartCoroutine(CompleteTextCO());
        }
    }

    public void OnEnable()
    {
        if (completeText != "" && isActiveAndEnabled)
        {
            StartCoroutine(CompleteTextCO());
        }
    }

    public void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator CompleteTextCO()
    {
        textUI.text = completeText;
        // The full text is laid out once to learn where each visible character ends in the source
        // string, so each shown prefix is cut at a character boundary.
        textUI.ForceMeshUpdate();

        TMP_TextInfo textInfo = textUI.textInfo;

        int totCharacters = textInfo.characterCount;

        int[] characterEnds = new int[totCharacters];
        for (int i = 0; i < totCharacters; i++)
        {
            characterEnds[i] = textInfo.characterInfo[i].index + textInfo.characterInfo[i].stringLength;
        }

        // Put back after the measuring layout; it is empty after a ShowText call.
        textUI.text = temporaryText;

        int currentCharacter = 0;

        while (true)
        {

            // totCharacters is not re-read here, so with an empty layout this keeps waiting until
            // ShowText or OnDisable stops the coroutine.
            if (totCharacters == 0) { yield return new WaitForSeconds(0.25f); }
            else
            {
                if (currentCharacter == totCharacters) break;
                currentCharacter %= totCharacters;

                currentCharacter++;

                currentCharacter = Mathf.Min(completeText.Length, currentCharacter);

                // For "Hi!" the ends are 1, 2 and 3, so the steps show "H", "Hi", "Hi!", and the
                // loop stops when currentCharacter reaches 3.
                temporaryText = completeText.Substring(0, Mathf.Min(completeText.Length, characterEnds[currentCharacter - 1]));

                textUI.text = temporaryText;

                yield return new WaitForSeconds(1f / speed);
            }
        }
    }
}
