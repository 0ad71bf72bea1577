using UnityEngine;

// Marks the pivot that holds a building's resource pop-ups (its inputs or its outputs): the building's feedback
// finds the pop-ups under it and shows or hides them together.
public class ContainerPopUp : MonoBehaviour
{
}
