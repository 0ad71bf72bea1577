// Stand-in for the DG bug-report tool (reports sent to a Trello board): the report panel opens and closes (logged) and
// draws nothing, but covers the screen while open, as the real panel does: a pointer click reaches the panel, not the
// game's UI under it; the board can't be reached from here, so a report is not sent and the failure is logged.
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Util;

namespace DG
{
    public class BugReportToolPanel
    {
        public bool IsOpen { get; set; }
    }

    public class BugReportUIManager : Singleton<BugReportUIManager>
    {
        public readonly BugReportToolPanel ToolPanel = new BugReportToolPanel();
        GameObject cover;

        public void Trigger()
        {
            ToolPanel.IsOpen = !ToolPanel.IsOpen;
            Debug.Log("Bug report panel " + (ToolPanel.IsOpen ? "opened: its Trello board can't be reached, so no report can be sent." : "closed."));
            if (cover == null)
            {
                cover = new GameObject("BugReportToolPanel", typeof(BugReportCover));
                cover.transform.SetParent(transform, false);
            }
            cover.SetActive(ToolPanel.IsOpen);
            PointerHost.Cover = cover;
        }
    }

    /// <summary>The open panel's cover, over the whole screen: it takes the pointer's clicks.</summary>
    public class BugReportCover : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("Click on the bug report panel: it covers the game's UI until F8 closes it.");
        }
    }

    public class UsageExample : Singleton<UsageExample>
    {
        public void SendReport(string title, string description, string listName)
        {
            Debug.LogWarning("Bug report \"" + title + "\" for list " + listName + " not sent: the Trello board can't be reached.");
        }
    }
}
