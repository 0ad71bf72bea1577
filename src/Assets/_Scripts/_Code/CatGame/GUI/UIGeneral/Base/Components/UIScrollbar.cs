/*
 * Keeps a Unity Scrollbar's handle from shrinking below minSize, and routes its optional
 * previous/next arrow buttons, plus the scroll input actions, to the IScrollElementUpDown
 * component on scrollElement. Showing the arrows sets the sliding area's size delta to (0, -40);
 * hiding them sets it to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollbar : MonoBehaviour
{
    public Component scrollElement;

    public float minSize = 0.1f;

    public bool showArrows = true;

    private Scrollbar scrollbar;

    public ActionButton prevBtn;
    public ActionButton nextBtn;

    public RectTransform slidingAreaRectTr;

    private void Awake() {
        if (scrollbar == null) {
            scrollbar = GetComponent<Scrollbar>();
        }

        if (prevBtn != null) {
            prevBtn.action = OnPrevious;
        }
        if (nextBtn != null) {
            nextBtn.action = OnNext;
        }

    }

    private void OnValueChanged(float v) {
        scrollbar.size = Mathf.Max(scrollbar.size, minSize);
    }

    private void OnPrevious() {
        if (scrollElement != null) {
            // Requires scrollElement to carry an IScrollElementUpDown component.
            scrollElement.GetComponent<IScrollElementUpDown>().OnPrevious();
        }
    }

    private void OnNext() {
        if (scrollElement != null) {
            scrollElement.GetComponent<IScrollElementUpDown>().OnNext();
        }
    }

    /// <summary>
    /// Runs in the editor whenever fields change, so toggling showArrows previews the arrow layout
    /// without entering play mode.
    /// </summary>
    private void OnValidate() {
        ShowArrows(showArrows);
    }

    private void OnEnable() {
        if (scrollbar == null) {
            scrollbar = GetComponent<Scrollbar>();
        }
        var show = showArrows;
        ShowArrows(show);
    }

    private void ShowArrows(bool choice) {
        if (prevBtn != null) {
            prevBtn.SetActive(choice);
        }
        if (nextBtn != null) {
            nextBtn.SetActive(choice);
        }
        if (!choice) {
            slidingAreaRectTr.sizeDelta = new Vector2(0,0);
        }
        else {
            slidingAreaRectTr.sizeDelta = new Vector2(0, -40);
        }
    }

    public void LateUpdate() {
        scrollbar.size = Mathf.Max(scrollbar.size, minSize);
    }

    public void Update() {
        scrollbar.size = Mathf.Max(scrollbar.size, minSize);

        // The scroll keys act only when the matching arrow button is assigned, even if the arrows
        // are hidden.
        if (StaticInput.InputDown(GameInput.scrollNext)) {
            if (nextBtn != null) {
                OnNext();
            }
        }
        if (StaticInput.InputDown(GameInput.scrollPrev)) {
            if (prevBtn != null) {
                OnPrevious();
            }
        }
    }
}
