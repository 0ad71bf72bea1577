/*
 * Three small cursor kinds: Agepedia, Pulse and Question.
 */
using UnityEngine;

public enum SmallCursorType
{
    Agepedia, Pulse, Question 
}
