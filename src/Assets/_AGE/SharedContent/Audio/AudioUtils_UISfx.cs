/*
 * Six user-interface sound kinds, from button clicks to correct and error cues.
 */
using UnityEngine;

public enum UISfxType
{
    button_click,
    button_click_side,
    menu_open,
    menu_close,
    correct,
    error
}
