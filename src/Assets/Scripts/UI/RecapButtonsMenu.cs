/*
 * Adds no members; it is a HidingMenuHandler under its own type name.
 */
using UnityEngine;

public class RecapButtonsMenu : HidingMenuHandler
{
}
