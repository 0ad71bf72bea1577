/*
 * Advances the tutorial when the main button is pressed outside the shown instruction message. It
 * uses the InstructionsHandler found among the parents and the RemoveInstructionButton found among
 * the children. The object starts inactive.
 */
using UnityEngine;

public class RemoveInstructionWhenClickingOutside : MonoBehaviour
{
    private void Awake()
    {
        this.instructionsHandler = base.GetComponentInParent<InstructionsHandler>();
        this.message = base.GetComponent<InstructionMessage>();
        this.removeButton = base.GetComponentInChildren<RemoveInstructionButton>();
        base.gameObject.SetActive(false);
    }

    public virtual void Update()
    {
        if (StaticInput.ButtonMainDown && this.message.IsShown() && !UIUtils.MouseIsOver(base.GetComponent<RectTransform>(), false))
        {
            this.Activate();
        }
    }

    /// <summary>
    /// Clicks are ignored while the message cannot interact or is still moving. The child remove
    /// button is disabled before the flow advances.
    /// </summary>
    private void Activate()
    {
        if (!this.message.CanInteract())
        {
            return;
        }
        if (this.message.IsMoving())
        {
            return;
        }
        this.removeButton.enabled = false;
        this.instructionsHandler.TutorialFlowAdvanceToNext();
    }

    private InstructionsHandler instructionsHandler;

    private InstructionMessage message;

    private RemoveInstructionButton removeButton;
}
