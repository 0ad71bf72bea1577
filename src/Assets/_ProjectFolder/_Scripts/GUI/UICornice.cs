/*
 * Holds references to a menu frame's title and its two background panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICornice : MonoBehaviour
{
    public UITitle uiTitle;
    public Image backPanel;
    public Image bgPanel;
}
