/*
 * On Awake, zeroes the RectTransform offsets so the layer fills its anchors, and turns off the
 * input-stopping image if one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILayer : MonoBehaviour
{
    public InputEnabler.InputLayer layer;
    public Image InputStopper;
    void Awake()
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(0,0);
        rt.offsetMax = new Vector2(0,0);
        if (InputStopper != null)
        {
            InputStopper.enabled = false;
        }
    }
}
