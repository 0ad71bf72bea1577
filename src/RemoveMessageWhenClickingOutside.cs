/*
 * Closes the MessagePanel on the same object when the main button is pressed outside its rect
 * while the panel is shown and can interact.
 */
using UnityEngine;

public class RemoveMessageWhenClickingOutside : MonoBehaviour
{
    private void Awake()
    {
        this.mp = base.GetComponent<MessagePanel>();
        // The object starts inactive, so Update only runs once something activates it.
        base.gameObject.SetActive(false);
    }

    public virtual void Update()
    {
        if (StaticInput.ButtonMainDown && this.mp.IsShown() && !UIUtils.MouseIsOver(base.GetComponent<RectTransform>(), false))
        {
            this.Activate();
        }
    }

    private void Activate()
    {
        if (!this.mp.CanInteract())
        {
            return;
        }
        this.mp.CloseMessage(false);
    }

    private MessagePanel mp;
}
