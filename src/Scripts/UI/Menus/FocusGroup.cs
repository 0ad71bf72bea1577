/*
 * Static state shared by input focus groups: the currently focused group, every registered group,
 * a flag that pauses focus updates, and the special focus flag. InSpecialFocus reads false until
 * the game is ready, and also while the pause menu is open without the options message.
 */
using Cat;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class FocusGroupStatics
{
    public static InputFocusGroupNonGeneric CurrentlyFocused;

    public static bool _actualInSpecialFocus;

    public static bool InSpecialFocus
    {
        get
        {
            if(!Game.Ready) return false;
            if (Game.I.pauseMenu.IsOpen)
            {
                if(!Game.I.optionsMessage.IsOpen) return false;
            }
            return _actualInSpecialFocus;
        }
        set
        {
            if (value)
            {
                StaticInput.I.SpecialFocusFlag = true;
                _actualInSpecialFocus = true;
            }
            else
            {
                StaticInput.I.SpecialFocusFlag = false;
            }
        }
    }

    public static List<InputFocusGroupNonGeneric> AllGroups = new List<InputFocusGroupNonGeneric>();
    public static bool PauseFocusUpdate;
}
