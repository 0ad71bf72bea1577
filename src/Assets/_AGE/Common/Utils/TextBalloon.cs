/*
 * Text box kinds, text colors, and a struct that locates one word by its character range and pairs
 * it with an effect character.
 */
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;



public enum TextBoxType
{
    InGameCharacter = 0,
    ElderNarrator = 1,
    GameNarrator = 2
}


public enum TextColor { WHITE, BLACK, BROWN, GREEN, YELLOW, RED }


internal struct WordInfo
{
    public int startCharIndex;
    public int endCharIndex;
    public string word;
    public char effect;
}
