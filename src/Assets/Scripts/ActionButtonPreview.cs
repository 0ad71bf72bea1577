/*
 * Shows a version label when enabled: the latest available balance version in experimental builds,
 * otherwise the game's unique version.
 */
using Age;
using UnityEngine;
using UnityEngine.UI;


public class UIVersion : MonoBehaviour
{
    public TextUI TextUI;
    public void OnEnable()
    {
        if (VersionChecker.EXPERIMENTAL)
        {
            TextUI.Text = $"v{VersionChecker.LatestAvailableBalanceVersion}";
        }
        else
        {
            TextUI.Text = $"v{VersionChecker.GameUniqueVersion}";
        }
    }
}
