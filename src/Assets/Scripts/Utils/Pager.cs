/*
 * Tracks the current page over a counted list and wraps at both ends, calling onRefresh after each
 * Next or Prev; Init does not call it.
 */
using UnityEngine;

public class Pager
{
    private int page;

    public int NTotal;
    public int NPages;
    public int NPerPage;

    public System.Action onRefresh;

    public int Page => page;

    /// <summary>
    /// From and To form a half-open index range, and To can pass NTotal: 25 items at 10 per page
    /// make 3 pages, and page 2 spans 20 to 30.
    /// </summary>
    public int From => NPerPage * Page;
    public int To => NPerPage * (Page + 1);

    public void Init(int nPerPage, int nTotalElements, int startPage = 0)
    {
        NPerPage = nPerPage;
        // Rounded up, so a partial last page still counts.
        NPages = Mathf.CeilToInt((nTotalElements * 1f) / nPerPage);
        NTotal = nTotalElements;

        page = startPage;
    }

    public void Next()
    {
        page++;
        if (page >= NPages)
        {
            page = 0;
        }
        RefreshPage();
    }

    public void Prev()
    {
        page--;
        if (page < 0)
        {
            page = NPages - 1;
        }
        RefreshPage();
    }

    private void RefreshPage()
    {
        onRefresh.Trigger();
    }
}
