/*
 * Visual style identifiers for buttons and panels, with explicit values that do not follow
 * declaration order.
 */
using TMPro;
using Twitter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;


public enum VisualsType
{ 
    ButtonBright=0,
    ButtonM = 1,
    ButtonS=2,
    ButtonBrightBorder = 3,
    TabL=7,
    Button3D = 11, 
    ButtonBu=4,
    OLD_ButtonM_Border=9,
    OLD_ButtonSquareM=5,
    OLD_ButtonSquareL_Border=10,
    OLD_DataCircleM=6,
    OLD_BackM=8,
    /// <summary>
    /// Custom sits at 100, apart from the 0 to 11 range that the other styles fill.
    /// </summary>
    Custom=100,
}
