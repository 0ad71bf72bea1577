/*
 * Declares an empty scene singleton named SelectionPrompt with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionPrompt : MonoSingleton<SelectionPrompt>
{
}
