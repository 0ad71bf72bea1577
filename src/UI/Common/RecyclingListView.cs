/*
 * Items are kept in a pool that only grows. Each item beyond the rows in view is deactivated and
 * marked row -1. RowCount sizes the content and pins it to the top. Refresh works out the first
 * row in view from the content's y offset, then places and fills enough items to cover the view
 * plus one. Update moves any glide forward and refreshes whenever the first row in view changes.
 * ItemCallback should be set before RowCount, because its setter refreshes at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A vertical list of RowCount rows in the ScrollRect beside it that holds items only for the rows in view: copies of
// ChildPrefab, reused as the list scrolls, each filled for its row by ItemCallback. ScrollToRow brings a row to the
// top of the view, at once or by a short glide that the player's own scrolling stops.
[RequireComponent(typeof(ScrollRect))]
public class RecyclingListView : MonoBehaviour
{
    public RecyclingListViewItem ChildPrefab;
    public float RowPadding;
    public float AutoScrollSpeed = 12f;

    public Action<RecyclingListViewItem, int> ItemCallback;

    private readonly List<RecyclingListViewItem> items = new List<RecyclingListViewItem>();
    private int rowCount;
    /// <summary>
    /// Starts at -1, so the first Update always differs from FirstRowInView and calls Refresh.
    /// </summary>
    private int shownFirstRow = -1;
    private float? autoScrollTarget;
    /// <summary>
    /// The y written by the last glide step. If the next Update finds a different y, something else
    /// moved the content.
    /// </summary>
    private float autoScrollLastY;
    private ScrollRect scrollRect;

    private ScrollRect Scroll => scrollRect != null ? scrollRect : scrollRect = GetComponent<ScrollRect>();
    private RectTransform Content => Scroll.content;
    private float ViewHeight => (Scroll.viewport != null ? Scroll.viewport : (RectTransform)Scroll.transform).rect.height;
    /// <summary>
    /// For example, a prefab 40 high with RowPadding 8 gives a step of 48.
    /// </summary>
    private float RowStep => (ChildPrefab.transform is RectTransform rt ? rt.rect.height : 0f) + RowPadding;
    /// <summary>
    /// For example, with offset 100 and step 48, the first row in view is 2, clamped to the range 0
    /// to rowCount-1.
    /// </summary>
    private int FirstRowInView => RowStep > 0f ? Mathf.Clamp(Mathf.FloorToInt(Content.anchoredPosition.y / RowStep), 0, Mathf.Max(0, rowCount - 1)) : 0;
    /// <summary>
    /// The padding after the last row is not counted. For example, 10 rows with step 48 and padding
    /// 8 make content 472 high, and with a view 300 high the largest offset is 172.
    /// </summary>
    private float MaxOffset => Mathf.Max(0f, rowCount * RowStep - RowPadding - ViewHeight);

    public int RowCount
    {
        get => rowCount;
        set
        {
            rowCount = Mathf.Max(0, value);
            // Pinning the content to the top makes anchoredPosition.y the distance scrolled down
            // from row 0.
            Content.anchorMin = new Vector2(0f, 1f);
            Content.anchorMax = new Vector2(1f, 1f);
            Content.pivot = new Vector2(0.5f, 1f);
            Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(0f, rowCount * RowStep - RowPadding));
            // Shrinking the list pulls the offset back so the view stays inside the content.
            SetOffset(Mathf.Min(Content.anchoredPosition.y, MaxOffset));
            Refresh();
        }
    }

    /// <summary>Fills again every item in view for its row.</summary>
    public void Refresh()
    {
        float step = RowStep;
        int first = FirstRowInView;
        // The number of items is the rows that fit plus one for a row cut at the edge, capped at
        // the rows left. For example, view 300 and step 48 give ceil(6.25)+1 = 8, and with first
        // row 8 of 10 only 2 items are used. With a zero step, every row gets an item.
        int shown = step > 0f ? Mathf.Min(rowCount - first, Mathf.CeilToInt(ViewHeight / step) + 1) : rowCount;
        while (items.Count < shown)
        {
            items.Add(Instantiate(ChildPrefab, Content));
        }
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            bool used = i < shown;
            item.gameObject.SetActive(used);
            // Items not in use get row -1, so GetRowItem never returns them.
            item.CurrentRow = used ? first + i : -1;
            if (!used) continue;
            if (item.transform is RectTransform rt)
            {
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
                // Each row sits step units further down from the content's top.
                rt.anchoredPosition = new Vector2(0f, -item.CurrentRow * step);
            }
            ItemCallback?.Invoke(item, item.CurrentRow);
        }
        shownFirstRow = first;
    }

    public void ScrollToRow(int row, bool immediate)
    {
        // For example, row 9 with step 48 gives 432, which the clamp brings down to the largest
        // offset of 172.
        float target = Mathf.Clamp(Mathf.Max(0, row) * RowStep, 0f, MaxOffset);
        if (immediate)
        {
            autoScrollTarget = null;
            SetOffset(target);
            Refresh();
        }
        else
        {
            // Recorded so that Update can tell whether anything besides the glide moves the
            // content.
            autoScrollLastY = Content.anchoredPosition.y;
            autoScrollTarget = target;
        }
    }

    public void StopAutoScrolling()
    {
        autoScrollTarget = null;
    }

    /// <summary>The item showing the row, or null when the row is out of view.</summary>
    public RecyclingListViewItem GetRowItem(int row)
    {
        foreach (var item in items)
        {
            if (item.gameObject.activeSelf && item.CurrentRow == row) return item;
        }
        return null;
    }

    private void Update()
    {
        // Any change of y the glide did not make, such as the player dragging or the scroll wheel,
        // cancels the glide.
        if (autoScrollTarget.HasValue && !Mathf.Approximately(Content.anchoredPosition.y, autoScrollLastY)) autoScrollTarget = null;
        if (autoScrollTarget.HasValue)
        {
            float y = Content.anchoredPosition.y, target = autoScrollTarget.Value;
            // Each frame covers 1-e^(-speed·dt) of the remaining distance, which keeps the glide's
            // pace independent of frame rate. At speed 12 and 60 frames a second that is about
            // 18%. Within half a unit it snaps to the target, which ends the glide.
            y = Mathf.Abs(target - y) < 0.5f ? target : Mathf.Lerp(y, target, 1f - Mathf.Exp(-AutoScrollSpeed * Time.deltaTime));
            if (y == target) autoScrollTarget = null;
            SetOffset(y);
            autoScrollLastY = Content.anchoredPosition.y;
        }
        // Items are refilled only when the first row in view changes, not every frame.
        if (FirstRowInView != shownFirstRow) Refresh();
    }

    private void SetOffset(float y)
    {
        // Offsets below 0 are raised to 0. The upper limit comes from the callers, which clamp
        // with MaxOffset.
        Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, Mathf.Max(0f, y));
    }
}
