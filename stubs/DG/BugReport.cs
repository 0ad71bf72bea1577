// Stand-in for the DG bug-report tool (reports sent to a Trello board): the report panel opens and closes (logged) and
// draws nothing; the board can't be reached from here, so a report is not sent and the failure is logged.
using UnityEngine;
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

        public void Trigger()
        {
            ToolPanel.IsOpen = !ToolPanel.IsOpen;
            Debug.Log("Bug report panel " + (ToolPanel.IsOpen ? "opened: its Trello board can't be reached, so no report can be sent." : "closed."));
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
