/*
 * Shows or hides up and down scroll buttons for the ScrollRect on this object, and passes them the
 * number of viewport-sized pages. Update recomputes pages only when the content height changes,
 * and scroll events also reapply visibility.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ScrollRectButtons : MonoBehaviour
{
    public ScrollButton upButton;
    public ScrollButton downButton;
    private int nPages = 1;

    private ScrollRect _sr;
    private float lastHeight;

    private void Awake()
    {
        _sr = GetComponent<ScrollRect>();
        _sr.onValueChanged.AddListener(HandleValueChanged);
    }

    void HandleValueChanged(Vector2 pos)
    {
        // With a single page neither button shows. With several pages, a button hides within 5% of
        // its end: at y = 1, the top, the up button hides.
        upButton.SetActive(nPages > 1 && pos.y <= 0.95f);
        downButton.SetActive(nPages > 1 && pos.y >= 0.05f);
    }

    private void Update()
    {
        float currentHeight = _sr.content.rect.height;
        if (currentHeight != lastHeight)
        {
            // Example: content 1000 tall in a 400 viewport gives ceil(2.5) = 3 pages.
            nPages = Mathf.CeilToInt(_sr.content.rect.height / _sr.viewport.rect.height);
            upButton.discretePhases = nPages;
            downButton.discretePhases = nPages;

            HandleValueChanged(_sr.normalizedPosition);
        }

        lastHeight = currentHeight;
    }
}
