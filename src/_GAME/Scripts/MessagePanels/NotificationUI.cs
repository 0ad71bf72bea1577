/*
 * Shows a list of notification icons, each with a number and a temporary flag. NotificationUI
 * forwards adds and removals to NotificationValuedIconListUI, which binds IconData to icon
 * widgets. Entries are matched by sprite reference, so one sprite stands for one kind of
 * notification. Removing icons does not hide the panel; CheckShow hides it when asked or when no
 * icons remain.
 */
using UnityEngine;

public class NotificationUI : GameUIElement
{
    public NotificationValuedIconListUI listUI;


    bool justAdded = false;

    public void Initialise()
    {

    }

    public void AddNotification(Sprite icon, int number, bool temporary = false)
    {
        IconData data = new IconData(icon, number, temporary);
        // justAdded is written here and cleared by RemoveTemporaryNotifications; nothing shown
        // here reads it.
        justAdded = true;
        listUI.Add(data);
        Show();
    }

    public void RefreshNumber(Sprite icon, int number)
    {
        // Updates the number on the first widget whose sprite is this icon.
        NotificationValuedIconUI existing = listUI.GetUI(x => x.iconUI.sprite == icon);
        existing.SetNumber(number);
    }

    public void RemoveNotification(Sprite icon)
    {

        listUI.RemoveAllIfSpriteIs(icon);
    }

    public void RemoveTemporaryNotifications()
    {
        justAdded = false;
        listUI.RemoveAllIfTemporary();
    }

    public void RemoveAllNotifications()
    {
        listUI.Clear();
        CheckShow(false);
    }

    public bool HasSomeIcons()
    {
        return listUI.Count > 0;
    }

    public bool AlreadyHasNotification(Sprite icon)
    {
        for (int i = 0; i < listUI.Assignments.Count; i++)
        {
            var assign = listUI.Assignments[i];
            if (assign.ui.iconUI.sprite == icon)
            {
                return true;
            }
        }

        return false;
    }

    public void CheckShow(bool show)
    {
        // Visible only when show is true and at least one icon remains; otherwise Show(false)
        // hides it.
        Show(show && HasSomeIcons());
    }


}

public class NotificationValuedIconListUI : GenericListUI<NotificationValuedIconUI, IconData>
{
    protected override void AssignToUI(IconData data, NotificationValuedIconUI ui)
    {
        ui.SetIcon(data.icon);
        ui.ShowNumberIfPositive(data.number);
    }

    public void RemoveAllIfSpriteIs(Sprite icon)
    {
        // Iterates backwards so that RemoveAt does not shift entries that are still to be checked.
        for (int i = assignments.Count - 1; i >= 0; i--)
        {
            var assign = assignments[i];
            if (assign.data.icon == icon)
            {
                assignments.RemoveAt(i);
                assign.ui.Hide();
                // The widget is hidden and marked false in uiStates, matching its removal from
                // assignments.
                uiStates[assign.ui] = false;
            }
        }
    }

    public void RemoveAllIfTemporary()
    {
        for (int i = assignments.Count - 1; i >= 0; i--)
        {
            var assign = assignments[i];
            if (assign.data.temporary)
            {
                assignments.RemoveAt(i);
                assign.ui.Hide();
                uiStates[assign.ui] = false;
            }
        }
    }
}
