/*
 * Plays looping per-character animations on a TextMeshPro label, driven by inline tags. ShowText
 * assigns a string and starts CompleteTextCO. The coroutine first strips three-character start
 * tags such as "[r]" and the "[]" end markers, turning them into character ranges that each carry
 * an effect letter. Then, every frame, it reads the base vertex positions, recolours or offsets
 * each range according to its letter, and pushes the changes to the mesh. Awake runs this on
 * whatever text the label already holds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TestTextUI : MonoBehaviour
{

    public TextMeshProUGUI textUI;

    void Awake()
    {
        ShowText(textUI.text);
    }

    public void ShowText(string s)
    {
        textUI.text = s;
        StartCoroutine(CompleteTextCO());
    }


    public IEnumerator CompleteTextCO()
    {
        TMP_TextInfo textInfo = textUI.textInfo;
        string text = textUI.text;
        char effect = '\0';

        List<WordInfo> words = new List<WordInfo>();
        WordInfo newWord = new WordInfo();

        // Removing a tag shortens the string, and i -= 1 makes the loop revisit the same index,
        // which now holds the next character. Example: "[r]hi[]" becomes "hi" with one 'r' range
        // covering 0..1.
        for (int i = 0; i < text.Length; i++)
        {
            // Every '[' must be followed by at least one more character, since text[i + 1] is read
            // without a bounds check.
            if (text[i] == '[')
            {
                //if we have a '[]' in the string simply treat it as a stop indicator
                if (text[i + 1] == ']')
                {
                    // The range ends on the character just before the marker. Only a "[]" adds a
                    // range, so a start tag with no closing marker never animates.
                    newWord.endCharIndex = i - 1;
                    text = text.Remove(i, 2);
                    i -= 1;

                    words.Add(newWord);
                    newWord = new WordInfo();

                    continue;
                }

                effect = text[i + 1];
                // This removes '[', the effect letter and whichever character follows it, without
                // checking that the third character is ']'.
                text = text.Remove(i, 3);

                newWord.effect = effect;
                newWord.startCharIndex = i;

                i -= 1;
            }
        }

        Vector3[] startVertexPositions = null;
        Vector3[] firstStartVertexPositions = null;


        while (true)
        {
	        // The ranges index characters of the stripped text, which is written back to the label
	        // at the end of every frame.
	        TextAnimationUtils.GetStartVertexPositions(textInfo, ref startVertexPositions, ref firstStartVertexPositions);

            for (int j = 0; j < words.Count; j++)
            {
                WordInfo word = words[j];
                char wordEffect = word.effect;

                switch (wordEffect)
                {
                    case 'r':
                        // cycling colours
                        for (int k = word.startCharIndex; k <= word.endCharIndex; k++)
                        {
                            UnityEngine.Color col = Color.white;

                            float colSpeed = 5f;

                            // Time.time is never negative, so % 7 stays in 0..6. The palette
                            // shifts one step every 0.2 s, and neighbouring characters sit one
                            // colour apart. Example: k=3 at time 1.0 gives (3+5)%7=1, which is
                            // Clairvoyant.
                            switch ((k + (int)(Time.time * colSpeed)) % 7)
                            {
                                case 6: col = ColorHelper.Mandy; break;
                                case 5: col = ColorHelper.TahitiGold; break;
                                case 4: col = ColorHelper.GoldenFizz; break;
                                case 3: col = ColorHelper.Atlantis; break;
                                case 2: col = ColorHelper.RoyalBlue; break;
                                case 1: col = ColorHelper.Clairvoyant; break;
                                case 0: col = ColorHelper.Plum; break;
                            }

                            TextAnimationUtils.SetCharColor(textUI, textInfo, k, col);
                        }

                        break;

                    case 'g':
                        for (int k = word.startCharIndex; k <= word.endCharIndex; k++)
                        {

                            float colSpeed = -5f;

                            UnityEngine.Color col = Color.white;
                            
                            // The negative speed makes the sum negative, and C# % keeps that sign,
                            // so adding 7 and taking % 7 again brings it back into 0..6. Example:
                            // k=0 at time 1.0 gives -5, then 2, which is DimGray. The colours run
                            // the opposite way to 'r'.
                            switch ((((k + (int)(Time.time * colSpeed)) % 7) + 7) % 7)
                            {
                                case 0: col = ColorHelper.DimGray; break;
                                case 1: col = ColorHelper.White; break;
                                case 2: col = ColorHelper.DimGray; break;
                                case 3: col = ColorHelper.Black; break;
                                case 4: col = ColorHelper.SmokeyAsh; break;
                                case 5: col = ColorHelper.DimGray; break;
                                case 6: col = ColorHelper.White; break;
                            }

                            TextAnimationUtils.SetCharColor(textUI, textInfo, k, col);
                        }

                        break;

                    case 'w':
                        // Wibbly wobbly
                        for (int k = word.startCharIndex; k <= word.endCharIndex; k++)
                        {
                            float yOffset = 0.5f;
                            float speed = 10f;
                            // The sine term ranges from -0.75 to 0.25. The per-character phase
                            // step of PI/4 makes the wave repeat every eight characters.
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, k, 0,
                                yOffset * (-0.5f + Mathf.Sin(speed * Time.time + k * Mathf.PI / 4)));

                            float colSpeed = 5f;

                            UnityEngine.Color col = Color.white;

                            switch ((k + (int)(Time.time * colSpeed)) % 7)
                            {
                                case 0: col = ColorHelper.VeniceBlue; break;
                                case 1: col = ColorHelper.VeniceBlue; break;
                                case 2: col = ColorHelper.RoyalBlue; break;
                                case 3: col = ColorHelper.RoyalBlue; break;
                                case 4: col = ColorHelper.VeniceBlue; break;
                                case 5: col = ColorHelper.VeniceBlue; break;
                                case 6: col = ColorHelper.RoyalBlue; break;
                            }

                            TextAnimationUtils.SetCharColor(textUI, textInfo, k, col);
                        }

                        break;

                    case 'h':

                        //Slowly up and down
                        for (int k = word.startCharIndex; k <= word.endCharIndex; k++)
                        {
                            float height = 1f;

                            float speed = 10f;

                            // The same phase is used for all characters, so the whole range moves
                            // together. The absolute value keeps the offset between 0 (sin=0.5)
                            // and 3 (sin=-1).
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, k, 0,
                                height * 2 * Mathf.Abs(-0.5f + Mathf.Sin(speed * Time.time)));
                        }
                        break;

                    case 't':
                        // bouncy
                        for (int k = word.startCharIndex; k <= word.endCharIndex; k++)
                        {
                            float speed = 30f;

                            float yOffset = 0.5f;

                            // Cos and sin of the same angle make each character circle with radius
                            // 0.5 around an offset of (-0.25, -0.25), at 30 radians per second.
                            TextAnimationUtils.SetCharOffset(textUI, textInfo, startVertexPositions, k,
                                yOffset * (-0.5f + Mathf.Cos(speed * Time.time + k * Mathf.PI / 4)),
                                yOffset * (-0.5f + Mathf.Sin(speed * Time.time + k * Mathf.PI / 4)));

                            TextAnimationUtils.SetCharColor(textUI, textInfo, k, ColorHelper.Mandy);
                        }

                        break;
                }

                // The vertex and colour changes are pushed after each range. If there are no
                // ranges, nothing is applied to the mesh.
                TextAnimationUtils.ApplyVertexPositions(textUI);

                TextAnimationUtils.ApplyCharColor(textUI);
            }

            textUI.text = text;
            yield return null;
        }
    }
}
