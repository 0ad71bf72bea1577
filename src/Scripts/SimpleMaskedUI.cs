/*
 * Each frame, shows this object's children only while its own screen position lies inside
 * targetRectTr. With firstChildOnly set, only child 0 is toggled.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SimpleMaskedUI : MonoBehaviour
{
    public RectTransform targetRectTr;

    private RectTransform rectTr;

    public bool firstChildOnly;

    private void Awake()
    {
        rectTr = GetComponent<RectTransform>();
    }

    private void Update()
    {
        Vector2 myPos = UIUtils.GetRectScreenPosition(rectTr);

        var isInside = targetRectTr.ScreenPointInRectTr(myPos);

        if (firstChildOnly)
        {
            transform.GetChild(0).SetActive(isInside);
            return;
        }
        
        foreach (Transform child in transform)
        {
            child.SetActive(isInside);
        }
    }
}
