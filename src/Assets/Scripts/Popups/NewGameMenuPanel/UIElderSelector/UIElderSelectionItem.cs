/*
 * One entry in the new-game elder selector. SetElderDef binds an elder definition to it: a default
 * elder is marked as encountered, the button is wired to the owning panel's SelectElderItem, the
 * preview is filled, and the lock state is applied. RefreshElder reapplies the lock state and can
 * be called again when unlock conditions change.
 */
using Cat;
using UnityEngine;

public class UIElderSelectionItem : InteractableUIElement
{
    public ElderDefinition elderDefinition;
    public GameObject wipGO;
    public GameElementPreview preview;

    [HideInInspector]
    public UIElderSelectionPanel panel;

    [HideInInspector]
    public ActionButton actionButton;

    public void SetElderDef(ElderDefinition def)
    {
        if(def.IsDefaultElder)
            def.SetEncountered();
        actionButton = gameObject.GetComponent<ActionButton>();
        // The lambda reads the elderDefinition field when the button is clicked, not when it is
        // created, so the assignment a few lines below still applies; panel must be set before any
        // click.
        actionButton.action = () => { panel.SelectElderItem(elderDefinition); };
        preview.SetPreviewOrUnknown(def);

        elderDefinition = def;

        RefreshElder();
    }

    /// <summary>
    /// True when the definition itself is locked, and also for every non-default elder while elders
    /// are disabled in the game config.
    /// </summary>
    bool Locked
    {
        get
        {
            var locked = elderDefinition.IsLocked();
            
            // if elders are disabled, only allow default elder
            if(!GConfig.I.EnableElders && !elderDefinition.IsDefaultElder)
                locked = true;

            return locked;
        }
    }

    public void RefreshElder()
    {
        // Returns early until SetElderDef has stored a definition.
        if (elderDefinition == null)
            return;

        // A locked entry shows the hinted creature with a "coming soon" marker, and its button
        // stops responding and loses its image; unlocking reverses all of this.
        if (Locked)
        {
            preview.SetHintedCreature();
            preview.SetComingSoon();
            actionButton.SetInteractable(false);
            actionButton.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }
        else
        {
            preview.SetHintedCreature(false);
            actionButton.SetInteractable(true);
            actionButton.GetComponent<UnityEngine.UI.Image>().enabled = true;
        }
    }

    public override void Enter() => base.Enter();

    public override void Exit() => base.Exit();
}
