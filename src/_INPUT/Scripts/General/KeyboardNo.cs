/*
 * Lets the back input press this object's Button while the component is active and enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardNo : MonoBehaviour
{

	private void Update()
	{
        if (isActiveAndEnabled && StaticInput.InputDown(GameInput.back))
        {
            GetComponent<Button>().onClick.Invoke();
        }
	}
}
