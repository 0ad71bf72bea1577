/*
 * Shows a list of data items, each through one UI element, and reuses pooled elements rather than
 * creating new ones. The pool is gathered from the children on the first request for a free
 * element, and uiStates marks which elements are in use. Add takes a free element, moves it to the
 * end, shows it and lets the subclass fill it through AssignToUI. Clear hides every assigned
 * element and frees it without destroying it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A list of UI items showing data items: the UIs already placed under the list make its pool, and more are
// cloned from the first one (or from the prefab) when the data outnumbers them. Unused UIs are hidden.
public abstract class GenericListUI<TUI, TData> : GameUIElement where TUI : GameUIElement
{
    public struct Assignment
    {
        public TData data;
        public TUI ui;
    }

    public TUI prefab;

    protected List<Assignment> assignments = new List<Assignment>();
    /// <summary>
    /// Holds true while a UI is assigned, and every pooled UI gets an entry when the pool is built,
    /// which GetFreeUI relies on when it indexes.
    /// </summary>
    protected Dictionary<TUI, bool> uiStates = new Dictionary<TUI, bool>();
    private List<TUI> pool;

    public List<Assignment> Assignments => assignments;
    public int Count => assignments.Count;

    public IEnumerable<TUI> UIItems
    {
        get
        {
            foreach (var assignment in assignments) yield return assignment.ui;
        }
    }

    protected abstract void AssignToUI(TData data, TUI ui);

    public void AssignList(IEnumerable<TData> list)
    {
        Clear();
        foreach (var data in list) Add(data);
    }

    public void Add(TData data, bool noDuplicates = false)
    {
        // Checks for duplicates with TData's default equality by scanning all assignments.
        if (noDuplicates && assignments.Exists(x => EqualityComparer<TData>.Default.Equals(x.data, data))) return;
        var ui = GetFreeUI();
        assignments.Add(new Assignment { data = data, ui = ui });
        uiStates[ui] = true;
        // Moving the element to the last sibling keeps the on-screen order equal to the order of
        // adds, even when a freed UI from earlier in the pool is reused.
        ui.transform.SetAsLastSibling();
        ui.Show();
        AssignToUI(data, ui);
    }

    public TUI GetUI(Func<TUI, bool> predicate)
    {
        foreach (var assignment in assignments)
        {
            if (predicate(assignment.ui)) return assignment.ui;
        }
        return null;
    }

    public void Clear()
    {
        foreach (var assignment in assignments)
        {
            assignment.ui.Hide();
            uiStates[assignment.ui] = false;
        }
        assignments.Clear();
    }

    private TUI GetFreeUI()
    {
        if (pool == null)
        {
            // Passing true also finds inactive children, so hidden placeholder UIs join the pool.
            pool = new List<TUI>(GetComponentsInChildren<TUI>(true));
            foreach (var ui in pool)
            {
                uiStates[ui] = false;
                ui.Hide();
            }
        }
        foreach (var ui in pool)
        {
            if (!uiStates[ui]) return ui;
        }
        // If the pool is empty and there is no prefab, there is nothing to clone, so the list
        // needs at least a child UI or a prefab.
        var model = prefab != null ? prefab : pool[0];
        var clone = Instantiate(model, transform);
        pool.Add(clone);
        uiStates[clone] = false;
        return clone;
    }
}
