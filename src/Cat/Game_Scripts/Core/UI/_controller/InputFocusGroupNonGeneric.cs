using UnityEngine;
using UnityEngine.EventSystems;

// What every controller focus group offers whatever its items: starting and stopping the focus, the action set
// it switches the controller to, and the pointer event data its moves send (so that the UI can tell a
// controller's enter and exit from the mouse's).
public abstract class InputFocusGroupNonGeneric : MonoBehaviour
{
	/// <summary>Whether the last focus move came from the player's stick or keys (not from code).</summary>
	public static bool manualFocus;

	/// <summary>The event data the focus groups send to the items they enter and exit.</summary>
	protected static readonly PointerEventData ControllerEventData = new PointerEventData(EventSystem.current);

	/// <summary>Lets this group move while a tutorial's special focus blocks the others.</summary>
	public bool IgnoreSpecialFocus;

	/// <summary>A paused group keeps its focus but doesn't move it.</summary>
	public bool paused;

	public virtual StaticInput.ActionSetHandle ActionHandle => StaticInput.ActionSetHandle.MenuControls;

	public abstract void StartFocusing();

	public virtual void StopFocusing()
	{
		enabled = false;
		if (FocusGroupStatics.CurrentlyFocused == this) FocusGroupStatics.CurrentlyFocused = null;
	}

	public static bool IsEventDataController(BaseEventData eventData)
	{
		return eventData != null && eventData == ControllerEventData;
	}
}

public static class FocusEventDataExtensions
{
	public static bool IsEventDataController(this BaseEventData eventData)
	{
		return InputFocusGroupNonGeneric.IsEventDataController(eventData);
	}
}
