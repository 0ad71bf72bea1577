using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The intro area (the sea under the title menus): moves from one menu panel to another, shows the loading
/// screen and its messages while a game loads, and clears the area when the game itself begins.
/// </summary>
public class IntroAreaController : MonoBehaviour
{
    public IntroSeaArea seaArea;
    public GameObject loadingRoot;
    public TMP_Text loadingText;
    public GameObject[] introObjects;
    public float transitionPeriod = 0.5f;

    private MessagePanel currentPanel;
    private int transitionId;

    /// <summary> Closes the panel shown, scrolls the sea in the direction (-1 up, 1 down) and opens the new panel. </summary>
    public IEnumerator TransitionToCO(int direction, MessagePanel panel)
    {
        int id = ++transitionId;
        if (currentPanel != null && currentPanel != panel && currentPanel.IsOpen) currentPanel.CloseMessage(false);
        currentPanel = panel;
        if (seaArea != null) seaArea.StartMoving(direction);
        yield return new WaitForSeconds(transitionPeriod);
        if (id != transitionId) yield break; // a later transition, or a forced panel, took over
        if (seaArea != null) seaArea.StopMoving(direction);
        if (panel != null && !panel.IsOpen) panel.OpenMenu();
    }

    /// <summary> Stops any transition and makes the panel the one shown. </summary>
    public void StopAndForcePanel(MessagePanel panel)
    {
        transitionId++;
        if (seaArea != null) seaArea.StopMoving(0);
        if (currentPanel != null && currentPanel != panel && currentPanel.IsOpen) currentPanel.CloseMessage(false);
        currentPanel = panel;
    }

    /// <summary> Removes the intro's objects once the game's level is reached. </summary>
    public void DespawnEverything()
    {
        StopAndForcePanel(null);
        foreach (var go in introObjects)
        {
            if (go != null) go.SetActive(false);
        }
    }

    public IEnumerator EnterLoading()
    {
        ShowLoadingText("");
        loadingRoot.SetActive(true);
        yield return null;
    }

    public IEnumerator ExitLoading()
    {
        yield return null;
        loadingRoot.SetActive(false);
    }

    public void ShowLoadingText(string msg)
    {
        loadingText.text = msg;
    }
}
