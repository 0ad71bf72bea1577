/*
 * Empty component type that marks objects as CustomFocusUI elements for CustomFocusGroup.
 */
using UnityEngine;

public class CustomFocusUI : MonoBehaviour
{
}
