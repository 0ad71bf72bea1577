/*
 * Icon type that adds nothing to GameDefIconUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameDefValuedIconUI : GameDefIconUI
{
}
