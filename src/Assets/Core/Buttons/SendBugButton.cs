/*
 * Opens the bug report UI when this menu button is pressed, or when F8 is pressed in any frame.
 * Both paths look up the BugReportUIManager singleton only on first use, cache it, and call
 * Trigger.
 */
using UnityEngine;
using DG;
using DG.Util;

public class SendBugButton : AbstractMenuButton
{
    private BugReportUIManager trelloUIManager;
    
    public override void PerformLogic(bool isOn)
    {
        if (trelloUIManager == null)
            trelloUIManager = Singleton<BugReportUIManager>.Instance;

        trelloUIManager.Trigger();
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.F8))
        {
            if (trelloUIManager == null)
                trelloUIManager = Singleton<BugReportUIManager>.Instance;

            trelloUIManager.Trigger();
        }
    }
}
