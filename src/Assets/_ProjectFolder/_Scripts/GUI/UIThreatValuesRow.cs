/*
 * Holds the two icon and value pairs that make up one threat table row.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIThreatValuesRow : MonoBehaviour
{
    public Image Icon1;
    public TextUI Value1;
    public Image Icon2;
    public TextUI Value2;
}
