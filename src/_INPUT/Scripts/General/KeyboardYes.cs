/*
 * Presses this object's Button on each frame the yes shortcut reports true, while the component is
 * active and enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardYes : MonoBehaviour
{
	private void Update()
	{
        if (isActiveAndEnabled)
        {
            if(StaticInput.ActionShortcutYes)
            {
                GetComponent<Button>().onClick.Invoke();
            }
        }
	}
}
