/*
 * Holds the chance and difficulty widgets of the gem details popup and starts the popup hidden
 * when it wakes.
 */
using Cat.Localization;
using Cat;
using UnityEngine;

public class UIGemsDetails : MonoBehaviour
{
    public ValuedIconUI chanceUI;
    public UIDifficultyModifier difficultyUI;

    void Awake()
    {
        gameObject.SetActiveFast(false);
    }
}
