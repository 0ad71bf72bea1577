/*
 * One row of the encyclopedia list. Eventopedia's row callback calls Initialise with the parent
 * and the displayed number, then SetDefinition. SetDefinition picks the icon and label from the
 * definition's state. Clicking the row asks the parent to show that definition, and Highlight
 * marks the row as selected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventopediaListInstance : AbstractMenuButton
{
    GameElementDefinition definition;
    Eventopedia eventopedia;
    
    public GameObject newIcon;
    public TextUI numberTextUI;
    public Image gameDefIconUI;
    public Image gameDefIconUI2;
    public Image gameDefIconUI3;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public void Initialise(Eventopedia eventopedia, int number)
    {
        this.eventopedia = eventopedia;

        // Zero-padded to three digits: 7 shows as "007", while 1234 keeps all four digits.
        numberTextUI.Text = number.ToString().PadLeft(3, '0');
        newIcon.SetActiveFast(false);
    }

    public void SetDefinition(GameElementDefinition definition)
    {
        this.definition = definition;
        UpdateSeenState();
    }

    public void UpdateSeenState()
    {
        bool locked = !definition.IsUnlocked();
        bool unknown = definition.IsUnknown();
        bool toBeEncountered = definition.IsToBeEncountered();
        // The new marker appears when a definition is encountered but not yet examined in the
        // detail pane.
        bool newData = definition.IsEncountered() && !definition.IsAlreadyExamined();

        // The second icon is hidden up front; only SetGameDefIcon may turn it back on.
        if (gameDefIconUI2 != null)
            gameDefIconUI2.enabled = false;

        newIcon.SetActiveFast(newData);
        

        // Checked in order: locked shows a lock icon, while to-be-encountered and unknown show the
        // unknown icon. All three show "???" in place of the name; only the remaining case shows
        // the real icon and name.
        if (locked)
        {
            gameDefIconUI.AssignSprite(SpritesHandler.Instance.GetGeneralIcon("lock"));
            SetText("???");
            return;
        }

        if (toBeEncountered)
        {
            gameDefIconUI.AssignSprite(SpritesHandler.Instance.GetGeneralIcon("unknown"));
            SetText("???");
            return;
        }

        if (unknown)
        {
            gameDefIconUI.AssignSprite(SpritesHandler.Instance.GetGeneralIcon("unknown"));
            SetText("???");
            return;
        }

        UIUtils.SetGameDefIcon(gameDefIconUI, ref gameDefIconUI2, ref gameDefIconUI3, definition, true);
        SetText(definition.GetPrettyName(true));
    }

    public GameElementDefinition GetDefinition()
    {
        return definition;
    }

    public void SetText(string s)
    {
        textUINew.Text = s;
    }

    public override void PerformLogic(bool isOn)
    {
        // A row clicked before SetDefinition has nothing to show, so it only logs a warning.
        if (definition == null)
        {
            Cat.Debug.LogWarning("Trying to click EventopediaListInstance with null definition");
            return;
        }

        eventopedia.ShowInfoFor(definition);
    }

    public override void Update()
    {
        base.Update();

        if (textUINew.textUI.isTextTruncated)
            textUINew.Text = textUINew.textUI.text;
    }

    public void Highlight()
    {
        // Hides the new marker on the selected row and keeps the row pressed.
        newIcon.SetActiveFast(false);
        KeepPressed(true, false, false);
    }
}
