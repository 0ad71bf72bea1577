/*
 * Icon type with no members beyond what ValuedIconUI provides.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameDefTypeIconUI : ValuedIconUI
{
}
