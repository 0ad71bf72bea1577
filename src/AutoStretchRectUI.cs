/*
 * Zeroes the RectTransform offsets every frame so it fills its anchors; Update fetches the
 * transform itself if Awake has not run.
 */
using UnityEngine;

public class AutoStretchRectUI : MonoBehaviour
{
    private RectTransform rectTr;
    
    private void Awake()
    {
        rectTr = GetComponent<RectTransform>();
    }

    public void Trigger()
    {
        rectTr.offsetMin = new Vector2(0, 0);
        rectTr.offsetMax = new Vector2(0, 0);
    }

    void Update()
    {
        if (rectTr == null) Awake();
        
        Trigger();
    }
}
